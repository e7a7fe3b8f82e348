/*
 * Runs the revive popup: the panel slides in from the left while its parts scale up in a timed
 * sequence, then the player picks revive, watches a reward ad or closes. OnShow stores the
 * caller's callbacks, resets every part to hidden, builds fresh assemble and disassemble sequences
 * and plays the first. Each button reports its choice to m_onChoiceMade as an int and, depending
 * on the result, asks PopupManager to dismiss. OnDismiss then plays the disassembly and passes the
 * chosen Result as an int to m_onDismissed. Buttons stay non-interactable while the panel animates
 * in.
 */
using System;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RevivePanelController : MonoBehaviour, IPopupInternal, IPopup<int, TMP_SpriteAsset, System.Func<int, bool>, System.Action<int>>
{
    #region transforms
    private Transform m_titlePanel;
    private RectTransform m_mainPanel;

    private Button m_reviveButton;
    private AdButton m_watchAdButton;
    private Transform m_bodyText;
    private Button m_closeButton;
    private Transform m_pricePanel;
    private Transform m_titleFlash;
    private Transform m_priceFlash;
    #endregion

    #region UI refs
    private TMP_Text m_priceText;
    private InlineGraphicManager m_priceInlineGraphicManager;
    private UIAttentionSeeker m_reviveButtonAttnSeeker;
    #endregion

    #region animations
    private Sequence m_assembleSequence;
    private Sequence m_disassembleSequence;
    #endregion

    #region callbacks
    private Action<int> m_onDismissed;
    private Func<int, bool> m_onChoiceMade;
    #endregion

    /// <summary>
    /// The int values are 0, 1 and 2 in declaration order, matching the numbers each button handler
    /// passes to m_onChoiceMade.
    /// </summary>
    public enum Result
    {
        REVIVE_PRESSED,
        AD_WATCHED,
        CLOSE_PRESSED
    }

    #region internal structs
    /// <summary>
    /// Pairs the ad button with its icon so that changing interactability also sets the icon to
    /// full or half alpha.
    /// </summary>
    private struct AdButton
    {
        private Button m_watchAdButton;

        private Image m_watchAdIcon;

        public Transform m_containerTransform;

        public AdButton(Button in_watchAdButton, Image in_watchAdIcon, Transform in_containerTransform)
        {
            m_watchAdButton = in_watchAdButton;
            m_watchAdIcon = in_watchAdIcon;
            m_containerTransform = in_containerTransform;
        }

        public void SetInteractibility(bool in_newInteractibility)
        {
            m_watchAdButton.interactable = in_newInteractibility;
            Color newColor = m_watchAdIcon.color;
            newColor.a = (in_newInteractibility == true) ? 1.0f : 0.5f;
            m_watchAdIcon.color = newColor;
        }
    }
    #endregion

    /// <summary>
    /// Horizontal distance from the canvas centre at which the main panel sits fully off screen; it
    /// is set in Start.
    /// </summary>
    private float m_offscreenX;

    /// <summary>
    /// Last choice made; its int value is what OnHidden hands to m_onDismissed.
    /// </summary>
    private Result m_buttonPressed;

    private void Awake()
    {
        m_titlePanel = this.transform.FindChild("TitleBacking");
        m_titleFlash = this.transform.FindChild("TitleFlash");
        m_mainPanel = this.transform.FindChild("MainPanel").GetComponent<RectTransform>();
        m_reviveButton = this.transform.FindChild("MainPanel/ReviveButton/RetryButton").GetComponent<Button>();
        m_bodyText = this.transform.FindChild("MainPanel/BodyLabel");
        m_closeButton = this.transform.FindChild("MainPanel/CloseButton").GetComponent<Button>();
        m_pricePanel = this.transform.FindChild("MainPanel/ReviveButton/Price/PriceBacking");
        m_priceFlash = this.transform.FindChild("MainPanel/ReviveButton/Price/PriceBacking/PriceFlash");

        Button watchAdButton = this.transform.FindChild("MainPanel/AdButton/WatchButtonContainer/WatchButton").GetComponent<Button>();
        Image watchAdIcon = this.transform.FindChild("MainPanel/AdButton/WatchButtonContainer/WatchButton/ContentIcon").GetComponent<Image>();
        m_watchAdButton = new AdButton(watchAdButton, watchAdIcon, watchAdButton.transform.parent);

        m_priceText = m_pricePanel.GetComponentInChildren<TMP_Text>();
        m_priceInlineGraphicManager = m_pricePanel.GetComponentInChildren<TMPro.InlineGraphicManager>();
        m_reviveButtonAttnSeeker = m_reviveButton.GetComponent<UIAttentionSeeker>();
    }

    private void Start()
    {
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        RectTransform parentCanvasRect = parentCanvas.GetComponent<RectTransform>();
        // Half the canvas width plus 1.2 panel widths. For a 1080-wide canvas and a 600-wide panel
        // this gives 540 + 720 = 1260.
        m_offscreenX = (parentCanvasRect.rect.width * 0.5f) + (this.GetComponent<RectTransform>().rect.width * 1.2f);

        ResetToHidden();
    }

    /// <summary>
    /// Puts every animated part at zero scale, disables the buttons, parks the main panel at
    /// -m_offscreenX and stops the revive button's attention effect, so the assembly always starts
    /// from the same state.
    /// </summary>
    private void ResetToHidden()
    {
        m_titlePanel.localScale = Vector3.zero;
        m_titleFlash.localScale = Vector3.zero;
        m_priceFlash.localScale = Vector3.zero;
        m_bodyText.localScale = Vector3.zero;
        m_pricePanel.localScale = Vector3.zero;
        m_closeButton.transform.localScale = Vector3.zero;
        m_reviveButton.transform.localScale = Vector3.zero;
        m_watchAdButton.m_containerTransform.localScale = Vector3.zero;

        DisableAllButtons();
        m_mainPanel.anchoredPosition = new Vector2(-m_offscreenX, 0);

        m_reviveButtonAttnSeeker.Stop();
    }

    private Sequence BuildAssemblySequence()
    {
        Sequence seq = DOTween.Sequence();
        // The sequence is built paused so OnShow can attach its completion callback before playing
        // it.
        seq.Pause();

        // Insert places each tween at an absolute time in seconds. The flashes scale to 2 and back
        // over two yoyo loops, about 0.23 s in total.
        seq.Insert(0.1f, m_titleFlash.DOScale(2.0f, 0.115f).SetLoops(2, LoopType.Yoyo));
        seq.Insert(0.166f, m_titlePanel.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack));
        seq.Insert(0.166f, m_mainPanel.DOAnchorPos(Vector2.zero, 0.35f).SetEase(Ease.OutBounce));

        seq.Insert(0.333f, m_bodyText.DOScale(1.0f, 0.65f).SetEase(Ease.OutBack));
        seq.Insert(0.4f, m_reviveButton.transform.DOScale(1.0f, 0.65f).SetEase(Ease.OutBack));
        seq.Insert(0.4f, m_watchAdButton.m_containerTransform.DOScale(1.0f, 0.65f).SetEase(Ease.OutBack));

        seq.Insert(0.66f, m_priceFlash.transform.DOScale(2.0f, 0.115f).SetLoops(2, LoopType.Yoyo));

        // Insert returns the sequence, so this OnUpdate belongs to the whole sequence and the
        // price text is marked dirty on every step of the assembly.
        seq.Insert(0.69f, m_pricePanel.DOScale(1.0f, 0.24f).SetEase(Ease.OutBack)).OnUpdate(() =>
            {
                m_priceText.SetAllDirty();
            });

        seq.Insert(0.90f, m_closeButton.transform.DOScale(1.0f, 0.24f).SetEase(Ease.OutBack));

        return seq;
    }
    
    private Sequence BuildDisassemblySequence()
    {
        // Each step runs at 40 percent of its base duration; for example, the 0.35 s panel slide
        // becomes 0.14 s.
        float timeMultiplier = 0.40f;

        Sequence seq = DOTween.Sequence();
        seq.Pause();

        seq.Append(m_titlePanel.DOScale(0.0f, 0.25f * timeMultiplier).SetEase(Ease.OutExpo));
        seq.Insert(0.1f, m_mainPanel.DOAnchorPos(new Vector3(-m_offscreenX, 0), 0.35f * timeMultiplier).SetEase(Ease.InQuart)).OnComplete(() =>
            {
                m_pricePanel.localScale = Vector3.zero;
                m_reviveButton.transform.localScale = Vector3.zero;
                m_watchAdButton.m_containerTransform.localScale = Vector3.zero;
                m_bodyText.localScale = Vector3.zero;
                m_closeButton.transform.localScale = Vector3.zero;
            });

        return seq;
    }

    public void OnShow(int in_premiumPrice, TMP_SpriteAsset in_inlineGraphicAsset, Func<int, bool> in_onChoiceMade, Action<int> in_onDismissed)
    {
        m_onChoiceMade = in_onChoiceMade;
        m_onDismissed = in_onDismissed;

        ResetToHidden();

        // New sequences are built on every show because OnHidden drops both references after each
        // dismissal.
        m_assembleSequence = BuildAssemblySequence();
        m_disassembleSequence = BuildDisassemblySequence();

        // A positive price shows the amount followed by an inline sprite tag that uses the first
        // inventory sprite key. Zero or less shows the localised free label instead.
        if (in_premiumPrice > 0)
        {
            if (in_inlineGraphicAsset != null)
            {
                m_priceInlineGraphicManager.enabled = false;
                m_priceInlineGraphicManager.spriteAsset = in_inlineGraphicAsset;
                m_priceInlineGraphicManager.enabled = true;
            }

            m_priceText.SetText(string.Format("{0} <sprite={1}>", in_premiumPrice, InventoryItemTypeUtils.k_inventorySpriteKeys[0]));
        }
        else
        {
            m_priceText.SetText(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PANEL_FREE"));
        }

        m_assembleSequence.OnComplete(() =>
        {
            m_closeButton.interactable = true;
            m_reviveButton.interactable = true;

            bool isAdReady = AppSingleton<AdsSystem>.GetInstance().IsRewardAdReady(AdsSystem.RewardAdPlacements.REVIVE);

            // The ad button becomes interactable only when a reward ad is ready and the revive is
            // not free.
            if (isAdReady && in_premiumPrice > 0)
            {
                m_watchAdButton.SetInteractibility(true);
            }

            m_reviveButtonAttnSeeker.Play();
        });

        m_assembleSequence.Play();
    }

    private void Hide(TweenCallback in_onHidden)
    {
        DisableAllButtons();
        m_reviveButtonAttnSeeker.Stop();

        m_disassembleSequence.OnComplete(in_onHidden);
        m_disassembleSequence.Play();
    }

    private void DisableAllButtons()
    {
        m_closeButton.interactable = false;
        m_reviveButton.interactable = false;
        m_watchAdButton.SetInteractibility(false);
    }

    private void OnDestroy()
    {
        if (m_disassembleSequence != null)
        {
            m_disassembleSequence.Kill();
        }

        if (m_assembleSequence != null)
        {
            m_assembleSequence.Kill();
        }
    }

    public void OnRevivePressed()
    {
        // The choice is reported before any dismissal. When the callback returns false the popup
        // stays open, though m_buttonPressed is still updated.
        bool onChoiceRes = m_onChoiceMade(0);

        m_buttonPressed = Result.REVIVE_PRESSED;

        if (onChoiceRes == true)
        {
            PopupManager popups = PopupManager.GetInstance();
            popups.DismissPopup(this);
        }
    }

    public void OnWatchAdPressed()
    {
        AppSingleton<AdsSystem>.GetInstance().ShowRewardAd(AdsSystem.RewardAdPlacements.REVIVE, /*OnAdPlaying*/ null, OnAddWatchSuccessful,
            /*COULD NOT PLAY AT THIS TIME*/ () =>
            {
                LogUtils.WarningLog("RevivePanelController : OnWatchAdPressed - REVIVE reward ad filed to succeed");
            });
    }

    private void OnAddWatchSuccessful()
    {
        DisableAllButtons();

        // After a successful ad, the buttons lock. One second later in unscaled time, choice 1 is
        // reported and the popup is dismissed whatever the callback returns.
        StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, 1.0f,
            () =>
            {
                m_onChoiceMade(1);
                m_buttonPressed = Result.AD_WATCHED;
                PopupManager popups = PopupManager.GetInstance();
                popups.DismissPopup(this);
            }));
    }

    public void OnClosePressed()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("CloseUI");

        // Same flow as revive, with choice 2, after the close sound plays.
        bool onChoiceRes = m_onChoiceMade(2);

        m_buttonPressed = Result.CLOSE_PRESSED;

        if (onChoiceRes == true)
        {
            PopupManager popups = PopupManager.GetInstance();
            popups.DismissPopup(this);
        }
    }

    /// <summary>
    /// Runs at the end of the disassembly: it resets to hidden, drops the spent sequences so the
    /// next OnShow builds new ones, then reports the result.
    /// </summary>
    private void OnHidden(int in_result)
    {
        ResetToHidden();
        m_assembleSequence = null;
        m_disassembleSequence = null;

        m_onDismissed(in_result);
    }

    #region IPopupInternal
    public bool AllowShow()
    {
        return true;
    }

    public void OnGainFocus()
    {
        // Focus changes toggle only the revive and close buttons; the ad button keeps its current
        // state.
        m_reviveButton.interactable = true;
        m_closeButton.interactable = true;
    }

    public void OnLoseFocus()
    {
        m_reviveButton.interactable = false;
        m_closeButton.interactable = false;
    }

    public void OnDismiss()
    {
        m_closeButton.interactable = false;
        m_reviveButton.interactable = false;
        m_reviveButtonAttnSeeker.Stop();

        // Sets the disassembly's completion so that its end calls OnHidden with the stored choice.
        // m_disassembleSequence is set from OnShow until OnHidden clears it.
        m_disassembleSequence.OnComplete(() =>
            {
                OnHidden((int)m_buttonPressed);
            });
        m_disassembleSequence.Play();
    }

    public bool AllowDismissal()
    {
        return true;
    }

    public bool HandleBackButtonPress()
    {
        return false;
    }
    #endregion
}
