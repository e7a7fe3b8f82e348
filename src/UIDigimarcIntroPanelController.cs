/*
 * A scene singleton that switches between three views by scaling two RectTransforms: BUTTON shows
 * the show button, PANEL shows the intro panel and NONE hides both. Start moves to BUTTON almost
 * at once. The tutorial button opens PANEL. The How button starts the tutorial flow, logs an
 * analytics event and hides everything. While in PANEL, Update rebuilds the release date and
 * countdown each frame and hides everything once Digimarc content is unlocked.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;

public class UIDigimarcIntroPanelController : SceneSingleton<UIDigimarcIntroPanelController>
{
  public enum PanelState
  {   
    NONE,
    PANEL,
    BUTTON
  }

  private const string k_showButtonName = "TutorialButton";
  private const string k_howButtonName    = "HowButton";
  private const string k_introPanelName = "IntroPanel";
  private const string k_timerTextName  = "TimerText";
  private const string k_releaseDateTextName = "ReleaseDateText";

  private const float k_scaleDuration   = 0.3f;

  /// <summary>
  /// Starts at the default NONE, the first enum value, so the switch to BUTTON in Start passes the
  /// equal-state check in ChangeState.
  /// </summary>
  private PanelState m_panelState;
  private RectTransform m_showButton;
  private RectTransform m_introPanel;
  private GameObject m_timerPanel;
  private UIAttentionSeeker m_attentionSeeker;
  private TMP_Text m_timerText;
  private TMP_Text m_releaseDateText;

  private DateTime m_movieTime;
  /// <summary>
  /// Despite the name, this holds the time from the current server time to the start of the release
  /// day, because Date drops the time of day.
  /// </summary>
  private TimeSpan m_timeUntilMidnight;

  public override void OnAwake()
  {
    m_showButton              = gameObject.FindComponentFromChildObject<RectTransform>(k_showButtonName).GetValueOrDefault(null);
    m_attentionSeeker         = gameObject.FindComponentFromChildObject<UIAttentionSeeker>(k_howButtonName).GetValueOrDefault(null);
    m_introPanel              = gameObject.FindComponentFromChildObject<RectTransform>(k_introPanelName).GetValueOrDefault(null);
    m_timerText               = gameObject.FindComponentFromChildObject<TMP_Text>(k_timerTextName).GetValueOrDefault(null);
    // The timer text's parent object is shown and hidden as a whole.
    m_timerPanel              = m_timerText.transform.parent.gameObject;
    m_releaseDateText         = gameObject.FindComponentFromChildObject<TMP_Text>(k_releaseDateTextName).GetValueOrDefault(null);
  }

  private void Start()
  {
    m_movieTime = MovieReleaseMetadata.GetMovieTime();
    // The very short duration makes the button appear almost at once.
    ChangeState(PanelState.BUTTON, 0.001f);
  }

  private void Update()
  {
    if(m_panelState == PanelState.PANEL)
    {
      UpdateTimerText();

      // After the switch to NONE this block stops running, because the state is no longer PANEL.
      if(AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked())
      {
        ShowPanel(PanelState.NONE);
      }
    }
  }

  private void UpdateTimerText()
  {        
    // A localised template whose year, day and month placeholders are filled below by
    // NamedFormatter.Inject.
    string movieDate = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("DAY_MONTH_YEAR");
    string movieMonth = "UNKNOWN";

    // Only May to August have localised names. Any other month falls back to the enum name and
    // logs a warning.
    switch((DateTimeUtils.Months)m_movieTime.Month)
    {
      case DateTimeUtils.Months.MAY:
        movieMonth = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MONTH_MAY");
        break;
      
      case DateTimeUtils.Months.JUNE:
        movieMonth = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MONTH_JUNE");
        break;

      case DateTimeUtils.Months.JULY:
        movieMonth = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MONTH_JULY");
        break;

      case DateTimeUtils.Months.AUGUST:
        movieMonth = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MONTH_AUGUST");
        break;

      default:
        movieMonth = ((DateTimeUtils.Months)m_movieTime.Month).ToString();
        LogUtils.WarningLog(GetType() + " :: no month found for " + ((DateTimeUtils.Months)m_movieTime.Month));
        break;
    }

    movieDate = NamedFormatter.Inject(movieDate, "year", m_movieTime.Year);
    movieDate = NamedFormatter.Inject(movieDate, "day", m_movieTime.Day);    
    movieDate = NamedFormatter.Inject(movieDate, "month", movieMonth);

    m_releaseDateText.text = movieDate;

    // For example, if the server time is 36 hours before the release day starts, TotalSeconds is
    // 129600, so the timer is shown. At zero or below, the timer panel is hidden.
    m_timeUntilMidnight = m_movieTime.Date - AppSingleton<ServerTime>.GetInstance().GetServerDateTime();

    if(m_timeUntilMidnight.TotalSeconds > 0)
    {
      // The activeSelf check means SetActive is only called when the visibility actually changes.
      if(m_timerPanel.activeSelf == false)
      {
        m_timerPanel.gameObject.SetActive(true);
      }
      
      m_timerText.text = StringUtils.GetTimeStringInDays(m_timeUntilMidnight.TotalSeconds);
    }
    else
    {
      if(m_timerPanel.gameObject.activeSelf)
      {
        m_timerPanel.gameObject.SetActive(false);
      }
    }
  }

  private void ChangeState(PanelState in_newState, float in_scaleDuration  = k_scaleDuration)
  { 
    // An early return when the state is unchanged stops repeated requests from restarting tweens
    // or replaying the attention seeker.
    if(in_newState == m_panelState)
    {
      return;
    }

    m_panelState = in_newState;

    // Running scale tweens are killed first so that a half-finished tween from the previous state
    // cannot fight the new one.
    m_showButton.DOKill();
    m_introPanel.DOKill();

    switch(m_panelState)
    {
      case PanelState.NONE:
      {
        m_showButton.DOScale(0.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
        m_introPanel.DOScale(0.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
      }
      break;

      case PanelState.BUTTON:
      {        
        m_showButton.DOScale(1.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
        m_introPanel.DOScale(0.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
      }
      break;

      case PanelState.PANEL:
      {
        // The How button only pulses for attention until the user has entered the tutorial flow.
        if(AppSingleton<DigimarcStateSystem>.GetInstance().HasUserEnteredTutorialFlow() == false)
        {
          m_attentionSeeker.Play();
        }
        else 
        {
          m_attentionSeeker.Stop();
        }
        m_showButton.DOScale(0.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
        m_introPanel.DOScale(1.0f,  in_scaleDuration).SetEase(Ease.OutCubic);
      }
      break;  
    }     
  }

  public void ShowPanel(PanelState in_panelState = PanelState.BUTTON)
  {
    ChangeState(in_panelState, k_scaleDuration);
  }

  public void OnClickTutorialButton()
  {
    AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    ChangeState(PanelState.PANEL, k_scaleDuration);
  }

  public void OnClickHowButton()
  {
    AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    AppSingleton<DigimarcStateSystem>.GetInstance().StartTutorialFlow();
    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(
        AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
        new string []
        {
            DigimarcTutorialProgressEvent.k_buttonStart
        }
      );
    
    ChangeState(PanelState.NONE, k_scaleDuration);
  }

  /// <summary>
  /// The null checks are needed because each lookup in OnAwake falls back to null when its child is
  /// not found.
  /// </summary>
  public override void OnRelease()
  {
    if(m_showButton != null)
    {
      m_showButton.DOKill();
    }
    
    if(m_introPanel != null)
    {
      m_introPanel.DOKill();
    }
  }
}
