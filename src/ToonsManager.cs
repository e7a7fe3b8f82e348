/*
 * Wraps an Rcs.Channel video view as a popup: OnShow stores the group, channel and video ids and
 * opens the view, while a loading panel scales in and screen orientation is managed around it.
 * InitPostSession creates the channel once from the service session. FindLoadingPanelRefs must run
 * before a view opens, so the panel, its animation and the starting orientation are known.
 * OpenChannelCallback turns load results into dismissal and error boxes. OnDismiss undoes the
 * panel, orientation and back-button changes, and focus changes fade music and ambient audio down
 * and back to the volumes recorded at Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Rcs;
using System;
using DG.Tweening;

public class ToonsManager : AppSingleton<ToonsManager>, IMilenorSystem, IPopup<string, string, string>, IPopupInternal {

    private const float k_loadingPanelScaleTime = 0.1f;
    private const string k_loadingPanelName = "LoadingToonsTV";

    private const string k_transition = "toons_transition";
    private const string k_toggleButton = "channel_toggle_button";

    /// <summary>
    /// Used by OnShow whenever no group id is given, as when ToonsTVButton pushes the popup with
    /// nulls.
    /// </summary>
    private const string k_defaultGroupID = "toonstv";

    private Channel m_channel;

    private GameObject m_loadingPanelParent;
    private Vector3 m_startingScale;
    private LoadingAnimController m_loadingAnimController;
    private ScreenOrientation m_startingOrientation;

    private string m_groupID;
    private string m_channelID;
    private string m_videoID;

    private bool m_isZoomedIn;

    //---------------------------------------------------------------------------
    // Methods

    Dictionary<AudioChannel, float> m_originalChannelVolumes = new Dictionary<AudioChannel, float>();

    /// <summary>
    /// Volumes are read once here; OnLoseFocus fades back to these values, so later changes to
    /// these channels are not what gets restored.
    /// </summary>
    void Start()
    {
        //Add original Channel Volume Levels here...
        m_originalChannelVolumes.Add(AudioChannel.AMBIENT, AudioChannelUtils.GetVolume(AudioChannel.AMBIENT));
        m_originalChannelVolumes.Add(AudioChannel.MUSIC, AudioChannelUtils.GetVolume(AudioChannel.MUSIC));
    }

    public void Init(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        //---
        in_completeDelegate();
    }
    
    /// <summary>
    /// InitService reads the service session, so the channel is built here; Init only reports
    /// completion.
    /// </summary>
    public void InitPostSession(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        //---
        InitService(in_serviceManager);
        in_completeDelegate();
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(ServiceManager in_serviceManager)
    {
    }

    private void InitService(ServiceManager in_serviceManager)
    {
        // Only the first call builds the channel; later calls keep its session and client id.
        if(m_channel == null)
        {
            m_channel = new Rcs.Channel(in_serviceManager.GetServiceSession());
            m_channel.SetChannelAudioCallback(ToonsTVAudioCallback);

            string clientID = in_serviceManager.GetServiceIdentity().GetParams().ClientId;
            m_channel.SetClientId(clientID);

        }
    }

    public void OpenToonsTV(string in_groupId, string in_channelId, string in_videoId)
    {
        // Animation start
        if(m_loadingPanelParent != null)
        {
            m_loadingPanelParent.SetActive(true);

            // The loading animation starts only after the 0.1 s scale-up tween completes.
            m_loadingPanelParent.transform.DOScale(Vector3.one, k_loadingPanelScaleTime).OnComplete(() =>
            {
                m_loadingAnimController.Activate();
            });
        }

        //-----

        Rcs.Channel.Params parameters = new Rcs.Channel.Params();

        // Width and height are taken crosswise from the screen: a 1080x1920 screen asks for a
        // 1920-wide, 1080-high view, and a successful load switches to landscape left.
        parameters.Width = Screen.height;
        parameters.Height = Screen.width;

        // Null or empty channel and video ids are left unset; the group id is always passed.
        if (in_channelId != null && in_channelId.Length > 0)
            parameters.ChannelId = in_channelId;

        if (in_videoId != null && in_videoId.Length > 0)
            parameters.VideoId = in_videoId;

        // The back key goes to PressBackButton while the view is up; PressBackButton and OnDismiss
        // remove the subscription.
        SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIPanel, PressBackButton);

        parameters.GroupId = in_groupId;
        // Calling this directly before InitPostSession throws, since m_channel is still null;
        // OpenChannelView checks that for popup opens.
        m_channel.OpenChannelView(parameters, OpenChannelCallback);

    }

    public bool IsToonsTVOpened()
    {
        return m_channel.IsChannelViewOpened();
    }

    public void NavigateBackChannelView()
    {
        m_channel.NavigateBackChannelView();
    }

    private void OpenChannelCallback(Rcs.Channel.LoadResult in_loadResult)
    {
        string button1Text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY");

        switch (in_loadResult)
        {
            case Rcs.Channel.LoadResult.Success:
                // Success hides the loading panel at once by zero scale, relying on
                // FindLoadingPanelRefs having found it.
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                m_loadingPanelParent.transform.localScale = Vector3.zero;
                break;

            // Each failed result dismisses this popup and shows a one-button error box; Closed
            // only dismisses.
            case Rcs.Channel.LoadResult.Cancelled:
                {
                    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
                    AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox("ERROR - Loading ToonsTV cancelled", button1Text, null, false);

                    break;
                }

            case Rcs.Channel.LoadResult.Redirected:
                {
                    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
                    AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox("ERROR - ToonsTV redirected", button1Text, null, false);

                    break;
                }
            case Rcs.Channel.LoadResult.Failed:
                {
                    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
                    AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox("ERROR - ToonsTV load failed", button1Text, null, false);

                    break;
                }
            case Rcs.Channel.LoadResult.Closed:
                {
                    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);

                    break;
                }
        }

    }

    private void ResetScreenOrientation()
    {
        Screen.orientation = m_startingOrientation;
    }

    /// <summary>
    /// Falls back to full volume 1.0 for a channel that Start did not record.
    /// </summary>
    private float GetOriginalChannelVolume(AudioChannel in_channel)
    {
        if (m_originalChannelVolumes.ContainsKey(in_channel))
            return m_originalChannelVolumes[in_channel];
        else
            return 1.0f;
    }

    private void ToonsTVAudioCallback(Rcs.Channel.AudioAction in_action, string in_filename, string in_id)
    {
        switch (in_action)
        {
            case Rcs.Channel.AudioAction.Create:
            {
                break;
            }

            case Rcs.Channel.AudioAction.Play:
            {
                    // Only Play actions with one of the two known ids make a sound, mapped to the
                    // game's own clips; the file name is ignored.
                    switch (in_id)
                    {
                        case k_transition:
                            AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
                            break;
                        case k_toggleButton:
                            AppSingleton<AudioSystem>.GetInstance().Play("ToggleOn");
                            break;
                        default:
                            break;
                    }                    
                    
                    break;
            }

            case Rcs.Channel.AudioAction.Release:
            {
                break;
            }
        }
    }

    private void OpenChannelView()
    {
        // With no channel yet, showing the popup opens nothing.
        if(m_channel != null)
        {
            OpenToonsTV(m_groupID, m_channelID, m_videoID);
        }
    }

    public void FindLoadingPanelRefs()
    {
        // Looks the panel up by the same name as k_loadingPanelName and hides it by zero scale and
        // deactivation; OpenToonsTV reverses both.
        m_loadingPanelParent = GameObject.Find("LoadingToonsTV");
        m_loadingPanelParent.transform.localScale = Vector3.zero;
        m_loadingAnimController = m_loadingPanelParent.GetComponentInChildren<LoadingAnimController>();
        m_loadingPanelParent.SetActive(false);
        // This orientation is what ResetScreenOrientation restores on dismiss.
        m_startingOrientation = Screen.orientation;
    }

    private void CancelChannelViewLoading()
    {
        m_channel.CancelChannelViewLoading();
    }

    private void PressBackButton()
    {
        // A press with no open view does nothing and keeps the subscription; otherwise it
        // navigates back and unsubscribes after that first press.
        if (m_channel.IsChannelViewOpened())
        {
            m_channel.NavigateBackChannelView();

            if (SceneSingleton<InputSystem>.GetInstance() != null)
            {
                SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIPanel);
            }           
        }
    }

    //---------------------------------------------------------------------------
    // IPopup

    public bool AllowDismissal()
    {
        return true;
    }

    public bool AllowShow()
    {
        return true;
    }


    public void OnShow(string in_groupID, string in_channelID, string in_videoID)
    {
        m_groupID = in_groupID;
        m_channelID = in_channelID;
        m_videoID = in_videoID;

        if (string.IsNullOrEmpty(m_groupID)) { m_groupID = k_defaultGroupID; }

        OpenChannelView();
    }

    public void OnGainFocus()
    {
        // Music and ambient fade to silence over 0.25 s; OnLoseFocus fades them back to the
        // recorded levels.
        AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.MUSIC, 0.0f, 0.25f);
        AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.AMBIENT, 0.0f, 0.25f);
    }

    public void OnLoseFocus()
    {
        AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.MUSIC, GetOriginalChannelVolume(AudioChannel.MUSIC), 0.25f);
        AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.AMBIENT, GetOriginalChannelVolume(AudioChannel.AMBIENT), 0.25f);
    }

    public void OnDismiss()
    {
        // The panel and animation controller are used without checks, so FindLoadingPanelRefs must
        // have run.
        m_loadingAnimController.Banish();

        m_loadingPanelParent.transform.DOScale(Vector3.zero, k_loadingPanelScaleTime);

        ResetScreenOrientation();

        if (SceneSingleton<UIMapHudController>.GetInstance() != null)
        {
            // Clears the stun that ToonsTVButton set when opening this popup, so the HUD buttons
            // respond again.
            SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
        }

        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIPanel);
        }

    }

    public bool HandleBackButtonPress()
    {
        return false;
    }

    //---------------------------------------------------------------------------
}
