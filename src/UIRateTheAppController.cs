/*
 * Runs a rate-the-app popup through a small state machine. Activate stores success and failure
 * callbacks and pushes the popup to PopupManager, whose IPopup callbacks OnShow and OnDismiss
 * scale the panel and toggle the blur. Okay marks the app as rated, opens the store page and
 * enters RATING. When the application regains focus in that state, the popup hides and the success
 * callback runs. Close hides the popup and runs the failure callback.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class UIRateTheAppController : SceneSingleton<UIRateTheAppController>, IPopup
{
	private const float k_hideDuration = 0.6f;
    private const float k_showDuration = 0.6f;

	private enum State
	{
		ACTIVE,
		RATING,
		HIDE,
		HIDDEN
	}
	
	private State m_currentState = State.HIDDEN;

    private Transform m_panelTransform;
	
	private Action m_onComplete;
	private Action m_onFail;

    private BlurImageController m_blurController;

    public override void OnAwake() 
	{
		m_panelTransform = transform.FindChild("Canvas/Panel");

        m_blurController = GetComponentInChildren<BlurImageController>();
        
		// Starts hidden, with the panel scaled to zero and the blur turned off.
		Hide();
	}

	// Use this for initialization
	void Start () 
	{
		RefreshHasCheckedForVersion();
	}

	/// <summary>
	/// Clears the rated flag whenever the stored marketing version differs from the fixed string
	/// compared here.
	/// </summary>
	private void RefreshHasCheckedForVersion()
	{
		if(AppSingleton<MiscellaneousStorage>.GetInstance().GetLastKnownMarketingVersion() != "2.6.2")
		{
			AppSingleton<MiscellaneousStorage>.GetInstance().SetHasRatedApp(false);
		}
	}

	/// <summary>
	/// Entering HIDE asks PopupManager, if present, to dismiss this popup, then moves straight on
	/// to HIDDEN, so HIDE is never a resting state. The other states only record themselves.
	/// </summary>
	private void ChangeState(State in_newState)
	{
		if(m_currentState == in_newState)
			return;

		m_currentState = in_newState;

		switch(m_currentState)
		{
		case State.HIDE:
	        PopupManager popManager = SceneSingleton<PopupManager>.GetInstance();

	        if(popManager != null)
	            popManager.DismissPopup(this);
			ChangeState(State.HIDDEN);
			break;
		}
	}

	public void Activate(Action in_onComplete, Action in_onFail)
	{
		m_onComplete = in_onComplete;
		m_onFail = in_onFail;
		ChangeState(State.ACTIVE);

		SceneSingleton<PopupManager>.GetInstance().Push(this, PopupManager.Priority.MEDIUM);
	}

    public void OnShow()
    {
        m_blurController.ShowBlur(true);

        m_panelTransform.DOScale(1.0f, k_showDuration).SetEase(Ease.OutCubic);
    }

    public void OnDismiss()
    {
        Hide();
    }

    public void OnGainFocus()
    {
    }

    public void OnLoseFocus()
    {
    }

    private void Hide()
    {
        m_blurController.ShowBlur(false);

        m_panelTransform.DOScale(0.0f, k_hideDuration).SetEase(Ease.OutCubic);
    }

    public bool AllowDismissal()
    {
        return true;
    }

    public bool AllowShow()
    {
        return true;
    }

    /// <summary>
    /// Reacts only after OnOkayPressed has set RATING; regaining focus then completes the flow and
    /// runs the success callback.
    /// </summary>
    private void OnApplicationFocus(bool in_focusStatus)
	{
		if(in_focusStatus && m_currentState == State.RATING)
		{
			ChangeState(State.HIDE);

			if(m_onComplete != null)
				m_onComplete();
		}
	}	

	public void OnClosePressed()
	{
		ChangeState(State.HIDE);

		if(m_onFail != null)
			m_onFail();
	}

	public void OnOkayPressed()
	{
		ChangeState(State.RATING);
        
		AppSingleton<MiscellaneousStorage>.GetInstance().SetHasRatedApp(true);
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.cytavik.popcorn");
	}

	public override void OnRelease()
	{
		m_panelTransform.DOKill();
	}
    
    public bool HandleBackButtonPress()
    {
        return false;
    }
}
