/*
 * Drives a modal panel that shows one content panel at a time, together with the button panel that
 * content uses. It sets the localised labels on that panel's buttons and forwards every button
 * press to a shared state-system singleton. Per-content settings are held in static arrays indexed
 * by the ContentPanel value, so each array needs one entry per member before COUNT, in enum order.
 * COUNT also marks that nothing is shown. Start hides everything and sets that state, so panel
 * changes are expected after Start.
 */
using UnityEngine;

public class UIDigimarcController : MonoBehaviour
{
    /// <summary>
    /// Members run from 0 to 13 consecutively, and COUNT (14) means no content panel is active.
    /// </summary>
    public enum ContentPanel
    {
        REWARD_INFO_GENERAL = 0,
        REWARD_INFO_HATCHLINGS_LOCKED,
        REWARD_INFO_MIGHTYEAGLE_LOCKED,
        REWARD_INFO_MOVIECLIP_LOCKED,
        HOW_TO_DIGIMARC,
        MIC_PERMISSION_REQUEST,
        MIC_PERMISSION_MORE_INFO,
        MIC_PERMISSION_YES_PREVIOUSLY_ASKED_IOS7,
        MIC_PERMISSION_YES_PREVIOUSLY_ASKED_IOS8,
        REWARD_INFO_HATCHLINGS_UNLOCKED,
        REWARD_INFO_MIGHTYEAGLE_UNLOCKED,
        REWARD_INFO_MOVIECLIP_UNLOCKED,
        REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY,
        DE_LA_SOUL_INFO,
        COUNT,
    }

    /// <summary>
    /// Invoked from OnDestroy with this controller, so a listener can drop its reference to it.
    /// </summary>
    public delegate void DestructionDelegate(UIDigimarcController in_controller);


    public Transform m_mainPanel;
    public Transform m_innerPanel;
    /// <summary>
    /// Needs an entry for each ContentPanel member before COUNT, in enum order, because Start and
    /// SetActiveContentPanel index it by that value.
    /// </summary>
    public Transform[] m_contentPanels;
    /// <summary>
    /// Indexed by ButtonPanel value, and Start deactivates one entry for each member before COUNT.
    /// </summary>
    public Transform[] m_buttonPanels;

    public Transform m_closeButton;

    private const string k_blur = "Blur";
    private const string k_movieClipProgressUIName = "MovieClipProgressBar";
    private BlurImageController m_blur;
    private ContentPanel m_activeContentPanel;
    private ButtonPanel m_activeButtonPanel;
    private UIProgressBar m_movieClipDownloadProgress;

    /// <summary>
    /// Indexes m_buttonPanels; a COUNT entry in the mapping table means the content panel shows no
    /// button panel.
    /// </summary>
    private enum ButtonPanel
    {
        SINGLE_POSITIVE = 0,
        SINGLE_NEGATIVE,
        POSITIVE_NEGATIVE,
        COUNT,
    }

    private static readonly bool[]
    k_useInnerPanelForContentPanel =
    {
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true
    };

    private static readonly bool[]
    k_hasCloseButton =
    {
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true
    };

    /// <summary>
    /// Only MIC_PERMISSION_REQUEST uses the two-button panel, and the last content panel maps to
    /// COUNT, so it is shown with no button panel at all.
    /// </summary>
    private static readonly ButtonPanel[]
    k_buttonPanelForContentPanel =
    {
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.POSITIVE_NEGATIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.SINGLE_POSITIVE,
        ButtonPanel.COUNT
    };

    /// <summary>
    /// Localisation keys for the positive button's text; they are applied only when a button panel
    /// is shown, so the last entry is never read.
    /// </summary>
    private static readonly string[]
    k_positiveButtonStringForContentPanel =
    {
        "HOW_TEXT",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_NEXT",
        "BUTTON_YES",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_OK",
        "BUTTON_WATCH",
        "BUTTON_OK",
        "BUTTON_OK"
    };

    /// <summary>
    /// Only MIC_PERMISSION_REQUEST has a negative label, and null entries leave the negative
    /// button's text as it was.
    /// </summary>
    private static readonly string[]
    k_negativeButtonStringForContentPanel =
    {
        null,
        null,
        null,
        null,
        null,
        "BUTTON_NO",
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null
    };

    public UIDigimarcController.DestructionDelegate OnDestruction;

    private UIDigimarcRewardsController m_uiRewardsController;

    void Start()
    {
        m_uiRewardsController = FindObjectOfType<UIDigimarcRewardsController>();

        m_movieClipDownloadProgress = GameObjectUtils.FindComponentFromChildObject<UIProgressBar>(this.gameObject, k_movieClipProgressUIName).GetValueOrDefault(null);

        // With COUNT marking that nothing is shown, the first SetActiveContentPanel call has no
        // previous panel to hide.
        m_activeContentPanel = ContentPanel.COUNT;

        for(int i = 0; i < (int)ContentPanel.COUNT; i++)
        {
            m_contentPanels[i].gameObject.SetActive(false);
        }

        for(int i = 0; i < (int)ButtonPanel.COUNT; i++)
        {
            m_buttonPanels[i].gameObject.SetActive(false);
        }

        m_innerPanel.gameObject.SetActive(false);
        m_mainPanel.gameObject.SetActive(false);

        // GetValueOrDefault(null) leaves the field null when no child with that name exists.
        m_blur = GameObjectUtils.FindComponentFromChildObject<BlurImageController>(this.gameObject, k_blur).GetValueOrDefault(null);
    }

    void OnDestroy()
    {
        if(OnDestruction != null)
        {
            OnDestruction(this);
        }
    }

    public void SetActiveContentPanel( ContentPanel in_panel )
    {
        // Requesting the panel that is already active does nothing, so its labels are not
        // refreshed again.
        if(m_activeContentPanel != in_panel)
        {
            // Hides the previous content panel and its button panel first; the main and inner
            // panels are set by the branch below.
            if (m_activeContentPanel != ContentPanel.COUNT)
            {
                m_contentPanels[(int)m_activeContentPanel].gameObject.SetActive(false);

                if (k_buttonPanelForContentPanel[(int)m_activeContentPanel] != ButtonPanel.COUNT)
                {
                    m_buttonPanels[(int)k_buttonPanelForContentPanel[(int)m_activeContentPanel]].gameObject.SetActive(false);
                }
            }

            m_activeContentPanel = in_panel;

            if (m_activeContentPanel != ContentPanel.COUNT)
            {
                m_mainPanel.gameObject.SetActive(true);

                // Every entry of k_useInnerPanelForContentPanel is true, so the inner panel is
                // shown alongside each content panel.
                m_innerPanel.gameObject.SetActive(k_useInnerPanelForContentPanel[(int)m_activeContentPanel]);

                m_contentPanels[(int)m_activeContentPanel].gameObject.SetActive(true);

                if (k_buttonPanelForContentPanel[(int)m_activeContentPanel] != ButtonPanel.COUNT)
                {
                    var buttonPanelTransform = m_buttonPanels[(int)k_buttonPanelForContentPanel[(int)m_activeContentPanel]];
                    buttonPanelTransform.gameObject.SetActive(true);

                    if (k_positiveButtonStringForContentPanel[(int)m_activeContentPanel] != null)
                    {
                        // Finds the label by a child path under the button panel, so each button
                        // panel needs a PositiveButton/Text child carrying a localised-text
                        // setter; Refresh applies the new key.
                        var buttonTransform = buttonPanelTransform.Find("PositiveButton/Text");
                        var localizedText = buttonTransform.GetComponent<UILocalisedTextSetter>();
                        localizedText.m_localisedTextKey = k_positiveButtonStringForContentPanel[(int)m_activeContentPanel];
                        localizedText.Refresh();
                    }

                    if (k_negativeButtonStringForContentPanel[(int)m_activeContentPanel] != null)
                    {
                        var buttonTransform = buttonPanelTransform.Find("NegativeButton/Text");
                        var localizedText = buttonTransform.GetComponent<UILocalisedTextSetter>();
                        localizedText.m_localisedTextKey = k_negativeButtonStringForContentPanel[(int)m_activeContentPanel];
                        localizedText.Refresh();
                    }
                }

                // Every entry of k_hasCloseButton is true, so with the current table this branch
                // is not taken.
                if(k_hasCloseButton[(int)m_activeContentPanel] == false)
                {
                    HideCloseButton();
                }
            }
            else
            {
                // Passing COUNT clears the old panel above and then hides the whole modal.
                m_mainPanel.gameObject.SetActive(false);
            }
        }
    }

    public void SetBlur(bool in_blur)
    {
        m_blur.ShowBlur(in_blur);
    }

    private void HideCloseButton()
    {
        if (m_closeButton != null)
        {
            m_closeButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each handler below only forwards to the state-system singleton, and this controller holds no
    /// flow state of its own.
    /// </summary>
    public void OnPositivePressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnPositivePressed();
    }

    public void OnNegativePressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnNegativePressed();
    }

    public void OnInfoPressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnInfoPressed();
    }

    public void OnSettingsPressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnSettingsPressed();
    }

    public void OnClosePressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnClosePressed();
    }

    public void OnHatchlingsPressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnHatchlingsPressed();
    }

    public void OnDeLaSoulPressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnDeLaSoulPressed();
    }
    
    public void OnMightyEaglePressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnMightyEaglePressed();
    }

    public void OnMoviePressed()
    {
        AppSingleton<DigimarcStateSystem>.GetInstance().OnMoviePressed();
    }

    /// <summary>
    /// Uses the progress bar located by child name in Start.
    /// </summary>
    public void SetMovieClipDownloadProgress(float in_progress)
    {
        m_movieClipDownloadProgress.SetProgress(in_progress);
    }

    public void UpdateRewardButtonStatus()
    {
        // Delegates to the rewards controller found with FindObjectOfType in Start, which returns
        // a single instance from the scene.
        m_uiRewardsController.UpdateRewardButtonStatus();
    }
}
