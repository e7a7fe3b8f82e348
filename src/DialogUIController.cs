/*
 * Runs a speech bubble for one dialogue at a time and drives it from a DialogueInstance's events.
 * StartInstance slides the bubble in, sets up the blur and subscribes to the instance's line,
 * position and completion events. Two state machines work together: the main state gates Update,
 * which stays idle until the slide-in tween sets ACTIVE. The part state fades each line's text
 * alpha in and out, and swaps in the newest line whenever a fade-out reaches zero. When the
 * instance completes, the last fade-out moves the main state to FINISHED, which slides the bubble
 * out and raises OnDialogueFinished.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogUIController : MonoBehaviour
{
    /// <summary>
    /// Only READY, ACTIVATE, ACTIVE and FINISHED are assigned in this class: READY after Awake,
    /// ACTIVATE while the bubble slides in, ACTIVE while lines play, and FINISHED while it slides
    /// out.
    /// </summary>
    public enum State
    {
        UNINITIALIZED,
        READY,
        ACTIVATE,
        ACTIVE,
        FINISHED,
        TOTAL
    }

    /// <summary>
    /// Per-line fade cycle: SETTING_UP until the first line, APPEARING while alpha rises,
    /// DISPLAYING at full alpha, DISAPPEARING once another line or the end arrives, and OFF after
    /// the final fade-out.
    /// </summary>
    public enum PartState
    {
        OFF,
        SETTING_UP,
        APPEARING,
        DISPLAYING,
        DISAPPEARING,
        TOTAL
    }

    private const string k_dialogueBackingName = "BlackBacking";

    private const string k_blurCanvasName = "DialogueCamera/BlurCanvas";

    private const float k_distanceToBlur = 10f;

    private const float k_activateTweenOverShoot = 0.5f;

    private const float k_activateTweenDuration = 0.5f;

    private const float k_banishTweenDuration = 0.5f;

    [Tooltip("Reference to the neutral bubble speech"), Header("-- UI references")]
    public Sprite m_neutralBubbleSprite;

    [Tooltip("Reference to the image component for the bubble speech")]
    public Image m_speechBubble;

    [Tooltip("Reference to the text component for the dialogue text")]
    public TMP_Text m_text;

    private DialogUIController.State m_state;

    private DialogUIController.PartState m_partState;

    private DialogueInstance m_instance;

    /// <summary>
    /// Alpha units per second, so a full fade in or out takes 1/20 = 0.05 s of APP-channel time.
    /// </summary>
    private static readonly float k_textAppearanceRate = 20f;

    /// <summary>
    /// Alpha is 0 so each new line starts invisible; UpdateGraphics later replaces only the alpha
    /// and keeps this RGB.
    /// </summary>
    private static readonly Color k_neutralTextColor = new Color(0.23529412f, 0.43137255f, 0.6666667f, 0f);

    /// <summary>
    /// Position used for the next line's anchors and for the slide-in and slide-out direction; it
    /// stays BOTTOM until the instance reports another.
    /// </summary>
    private DialogueData.DialoguePositionEnum m_nextSpeechPos = DialogueData.DialoguePositionEnum.BOTTOM;

    /// <summary>
    /// Current text alpha, clamped to the range 0 to 1 by Update.
    /// </summary>
    private float m_textAppearanceTween;

    private string m_presentedString = string.Empty;

    /// <summary>
    /// Latest line received; it is copied to m_presentedString only when a fade-in starts, so lines
    /// that arrive during a fade-out overwrite each other and only the last one is shown.
    /// </summary>
    private string m_nextString = string.Empty;

    /// <summary>
    /// Kept so that RefreshText can look up the same line again.
    /// </summary>
    private string m_dialogueTextKey;

    /// <summary>
    /// Decides whether a finished fade-out ends the dialogue or shows the pending line.
    /// </summary>
    private bool m_dialogueFinished;

    private BlurImageController m_blurController;

    private Canvas m_blurCanvas;

    private RectTransform m_blurCanvasRect;

    /// <summary>
    /// The empty default handler lets OnUIFinished raise the event without a null check.
    /// </summary>
    public event Action OnDialogueFinished = delegate ()
    {
    };

    private void Awake()
    {
        Transform blurCanvasNode = base.transform.FindChild("DialogueCamera/BlurCanvas");
        this.m_blurCanvasRect = blurCanvasNode.GetComponent<RectTransform>();
        this.m_blurCanvas = blurCanvasNode.GetComponent<Canvas>();
        // Sizes the blur canvas to the camera view at distance 10 (20 = 2 × k_distanceToBlur):
        // height = 20 × tan(fov / 2) and width = height × aspect. For example, fov 60° and aspect
        // 1.5 give a height of about 11.55 and a width of about 17.3.
        Vector2 sizeDelta = this.m_blurCanvasRect.sizeDelta;
        sizeDelta.y = 20f * Mathf.Tan(this.m_blurCanvas.worldCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        sizeDelta.x = sizeDelta.y * this.m_blurCanvas.worldCamera.aspect;
        this.m_blurCanvasRect.sizeDelta = sizeDelta;
        this.ChangeMainState(DialogUIController.State.READY);
        this.m_blurController = base.GetComponent<BlurImageController>();
    }

    public void StartInstance(DialogueInstance in_instance)
    {
        // The main state moves to ACTIVATE before subscribing. Lines that arrive during the
        // slide-in still advance the part state, but Update holds the fade until the state becomes
        // ACTIVE.
        this.m_instance = in_instance;
        this.ChangeMainState(DialogUIController.State.ACTIVATE);
        this.m_partState = DialogUIController.PartState.SETTING_UP;
        this.m_dialogueFinished = false;
        // With a backing, the blur is shown. Without a backing but with interaction, the blur is
        // made active but invisible. Otherwise the blur is left unchanged.
        if (in_instance.ShouldBackingBeEnabled())
        {
            this.m_blurController.ShowBlur(true);
        }
        else if (in_instance.ShouldInteractionBeEnabled())
        {
            this.m_blurController.SetActiveButInvisible();
        }
        // The buttons on the blur canvas and on the bubble both follow ShouldInteractionBeEnabled.
        this.m_blurCanvas.GetComponent<Button>().interactable = in_instance.ShouldInteractionBeEnabled();
        this.m_speechBubble.GetComponent<Button>().interactable = in_instance.ShouldInteractionBeEnabled();
        this.ListenToInstance();
    }

    /// <summary>
    /// Stores the state, then runs that state's entry action. The callback from the ACTIVATE tween
    /// calls back here with ACTIVE, which has no entry action, so ACTIVE begins exactly when the
    /// slide-in ends.
    /// </summary>
    private void ChangeMainState(DialogUIController.State in_mainState)
    {
        this.m_state = in_mainState;
        switch (in_mainState)
        {
            case DialogUIController.State.ACTIVATE:
                this.ActivateSpeechBubble(delegate
                {
                    this.ChangeMainState(DialogUIController.State.ACTIVE);
                });
                break;
            case DialogUIController.State.FINISHED:
                this.BanishSpeechBubble(new Action(this.OnUIFinished));
                break;
        }
    }

    private void OnUIFinished()
    {
        // Listeners are raised before the blur is hidden.
        this.OnDialogueFinished();
        this.m_blurController.ShowBlur(false);
    }

    private void ListenToInstance()
    {
        this.m_instance.OnNewDialogPart += new DialogueInstance.NewDialogPartDelegate(this.OnNewLine);
        this.m_instance.OnDialoguePosChanged += new DialogueInstance.DialoguePosChangedDelegate(this.OnNewDialoguePos);
        this.m_instance.OnDialogComplete += new DialogueInstance.DialogCompleteDelegate(this.OnEndOfDialogue);
    }

    private void UnlistenFromInstance()
    {
        // Delegates built from the same method and target compare equal, so these lines remove the
        // handlers that ListenToInstance added.
        this.m_instance.OnNewDialogPart -= new DialogueInstance.NewDialogPartDelegate(this.OnNewLine);
        this.m_instance.OnDialoguePosChanged -= new DialogueInstance.DialoguePosChangedDelegate(this.OnNewDialoguePos);
        this.m_instance.OnDialogComplete -= new DialogueInstance.DialogCompleteDelegate(this.OnEndOfDialogue);
    }

    private void OnNewDialoguePos(DialogueData.DialoguePositionEnum in_dialoguePos)
    {
        this.m_nextSpeechPos = in_dialoguePos;
    }

    private void OnNewLine(string in_stringID)
    {
        // The text is resolved when the line is received. The part state then advances, for
        // example from DISPLAYING to DISAPPEARING.
        this.m_nextString = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText(in_stringID);
        this.m_dialogueTextKey = in_stringID;
        this.ChangeToNextPartState();
    }

    public void RefreshText()
    {
        // Writes straight to the text component, bypassing m_presentedString and the fade, so the
        // current alpha is kept.
        this.m_text.text = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText(this.m_dialogueTextKey);
    }

    private void OnEndOfDialogue()
    {
        // Unsubscribing first stops later line events. The flag is set before the part-state
        // change, so the coming fade-out ends the dialogue.
        this.UnlistenFromInstance();
        this.m_dialogueFinished = true;
        this.ChangeToNextPartState();
    }

    private void ChangeToNextPartState()
    {
        // SETTING_UP goes to APPEARING for the first line, and APPEARING or DISPLAYING go to
        // DISAPPEARING. During DISAPPEARING or OFF nothing changes, so the pending string or end
        // flag is picked up when the fade-out reaches zero.
        switch (this.m_partState)
        {
            case DialogUIController.PartState.SETTING_UP:
                this.ChangePartState(DialogUIController.PartState.APPEARING);
                break;
            case DialogUIController.PartState.APPEARING:
            case DialogUIController.PartState.DISPLAYING:
                this.ChangePartState(DialogUIController.PartState.DISAPPEARING);
                break;
        }
    }

    private void ChangePartState(DialogUIController.PartState in_state)
    {
        // A repeat of the current state is ignored. Only APPEARING has an entry action: it
        // installs m_nextString, resets alpha to 0 and applies the anchors for m_nextSpeechPos.
        if (in_state == this.m_partState)
        {
            return;
        }
        this.m_partState = in_state;
        switch (this.m_partState)
        {
            case DialogUIController.PartState.APPEARING:
                this.m_presentedString = this.m_nextString;
                this.m_text.color = DialogUIController.k_neutralTextColor;
                this.m_textAppearanceTween = 0f;
                this.m_text.text = this.m_presentedString;
                // Marks the bubble's layout dirty so its size is recomputed for the new text.
                LayoutRebuilder.MarkLayoutForRebuild(this.m_speechBubble.rectTransform);
                this.SetAnchors(this.m_nextSpeechPos);
                break;
        }
    }

    private void Update()
    {
        // Fades and alpha writes wait until the slide-in has finished.
        if (this.m_state != DialogUIController.State.ACTIVE)
        {
            return;
        }
        switch (this.m_partState)
        {
            case DialogUIController.PartState.APPEARING:
                // At 60 fps the delta is about 0.0167, so each step is about 0.33. Alpha reaches 1
                // on the third frame and the state switches to DISPLAYING.
                this.m_textAppearanceTween += Time.getDeltaTime(Time.Channel.APP) * DialogUIController.k_textAppearanceRate;
                if (this.m_textAppearanceTween >= 1f)
                {
                    this.m_textAppearanceTween = 1f;
                    this.ChangePartState(DialogUIController.PartState.DISPLAYING);
                }
                break;
            case DialogUIController.PartState.DISAPPEARING:
                this.m_textAppearanceTween -= Time.getDeltaTime(Time.Channel.APP) * DialogUIController.k_textAppearanceRate;
                if (this.m_textAppearanceTween <= 0f)
                {
                    this.m_textAppearanceTween = 0f;
                    // Once the fade-out completes, either the dialogue ends or the pending line
                    // starts fading in.
                    if (this.m_dialogueFinished)
                    {
                        this.ChangePartState(DialogUIController.PartState.OFF);
                        this.ChangeMainState(DialogUIController.State.FINISHED);
                    }
                    else
                    {
                        this.ChangePartState(DialogUIController.PartState.APPEARING);
                    }
                }
                break;
        }
        // Runs on every ACTIVE frame, including DISPLAYING, where alpha stays at 1.
        this.UpdateGraphics();
    }

    public void OnAdvanceInput()
    {
        if (this.m_instance != null)
        {
            this.m_instance.Advance();
        }
    }

    private void UpdateGraphics()
    {
        Color color = this.m_text.color;
        color.a = this.m_textAppearanceTween;
        this.m_text.color = color;
    }

    private void ActivateSpeechBubble(Action in_onComplete)
    {
        this.m_speechBubble.rectTransform.anchoredPosition = this.GetOffScreenAnchorPosition(this.m_nextSpeechPos);
        // Moves the bubble off-screen, then tweens it to its resting spot over 0.5 s with an
        // OutBack overshoot of 0.5. SetUpdate(true) makes the DOTween tween ignore Time.timeScale.
        this.m_speechBubble.rectTransform.DOAnchorPos(this.GetAnchorPosition(this.m_nextSpeechPos), 0.5f, false).SetEase(Ease.OutBack, 0.5f).SetUpdate(true).OnComplete(delegate
        {
            in_onComplete();
        });
    }

    private void BanishSpeechBubble(Action in_onComplete)
    {
        // Tweens toward the off-screen point for the current position. Its completion leads to
        // OnUIFinished.
        this.m_speechBubble.rectTransform.DOAnchorPos(this.GetOffScreenAnchorPosition(this.m_nextSpeechPos), 0.5f, false).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(delegate
        {
            in_onComplete();
        });
    }

    /// <summary>
    /// Besides returning the point, this method moves the bubble there at once. TOP gives (0,
    /// 1000); MIDDLE and BOTTOM give (0, −1000).
    /// </summary>
    private Vector2 GetOffScreenAnchorPosition(DialogueData.DialoguePositionEnum in_dialoguePos)
    {
        Vector2 offScreenPosition;
        switch (in_dialoguePos)
        {
            case DialogueData.DialoguePositionEnum.TOP:
                offScreenPosition = Vector2.up * 1000f;
                this.m_speechBubble.rectTransform.anchoredPosition = offScreenPosition;
                return offScreenPosition;
            default:
                offScreenPosition = Vector2.down * 1000f;
                this.m_speechBubble.rectTransform.anchoredPosition = offScreenPosition;
                return offScreenPosition;
        }
    }

    /// <summary>
    /// Offsets are relative to the anchors set by SetAnchors: TOP rests 20 units below the top
    /// edge, MIDDLE is centered, and BOTTOM rests 20 units above the bottom edge.
    /// </summary>
    private Vector2 GetAnchorPosition(DialogueData.DialoguePositionEnum in_dialoguePos)
    {
        switch (in_dialoguePos)
        {
            case DialogueData.DialoguePositionEnum.TOP:
                return Vector2.up * -20f;
            case DialogueData.DialoguePositionEnum.MIDDLE:
                return Vector2.zero;
            default:
                return Vector2.up * 20f;
        }
    }

    /// <summary>
    /// Stretches the bubble horizontally along the top edge, the middle or the bottom edge. For
    /// BOTTOM, anchorMax is Vector2.left × −1 = (1, 0), so the anchors span the bottom edge and the
    /// pivot sits at bottom center.
    /// </summary>
    private void SetAnchors(DialogueData.DialoguePositionEnum in_dialoguePos)
    {
        switch (in_dialoguePos)
        {
            case DialogueData.DialoguePositionEnum.TOP:
                this.m_speechBubble.rectTransform.anchorMin = Vector2.up;
                this.m_speechBubble.rectTransform.anchorMax = Vector2.one;
                this.m_speechBubble.rectTransform.pivot = new Vector2(0.5f, 1f);
                break;
            case DialogueData.DialoguePositionEnum.MIDDLE:
                this.m_speechBubble.rectTransform.anchorMin = new Vector2(0f, 0.5f);
                this.m_speechBubble.rectTransform.anchorMax = new Vector2(1f, 0.5f);
                this.m_speechBubble.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                break;
            default:
                this.m_speechBubble.rectTransform.anchorMin = Vector2.zero;
                this.m_speechBubble.rectTransform.anchorMax = Vector2.left * -1f;
                this.m_speechBubble.rectTransform.pivot = new Vector2(0.5f, 0f);
                break;
        }
    }
}
