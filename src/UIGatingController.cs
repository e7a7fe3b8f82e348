/*
 * Drives a slide-in panel that either says a bird is needed, with a Go button, or announces levels
 * unlocked for a bird. Start caches child widgets by name, maps each bird type to its avatar
 * object and parks the panel off the left edge. Each public show method sets the localised text,
 * resets the widgets to zero scale and builds a paused entry sequence. Show then slides the panel
 * in and plays that sequence once the slide ends. Hide slides the panel back out, or shrinks it
 * toward the map HUD's island-select position. It then turns the avatars off and runs the dismiss
 * callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UIGatingController : MonoBehaviour
{
    public const string k_canvasName = "GatingCanvas";

    private const string k_goButtonName = "GoButton";
    private const string k_closeButtonName = "CloseButton";
    private const string k_speechBubbleName = "SpeechBubble";
    private const string k_rootUIName = "GatingUI";
    private const string k_birdNeededTitleName = "BirdNeededTitle";

    /// <summary>
    /// The {0} slot takes the bird name in upper case.
    /// </summary>
    private const string k_birdNeededMasterTextKeyTitle = "BIRD_NEEDED_TITLE_{0}";
    private const string k_birdNeededMasterTextKeyBody = "BIRD_NEEDED_BODY_{0}";
    private const string k_levelsUnlockedMasterTextKeyTitle = "LEVELS_UNLOCKED_BIRD_TITLE";
    private const string k_levelsUnlockedMasterTextKeyBody = "LEVELS_UNLOCKED_BIRD_BODY_{0}";

    private const float k_showHideTime = 0.5f;
    private const float k_goEntryLength = 0.6f;
    private const float k_speechEntryLength = 0.3f;
    private const float k_closeEntryLength = 0.3f;
    private UIAttentionSeeker m_goAttentionSeeker;
    private RectTransform m_goButton;
    private RectTransform m_closeButton;
    private RectTransform m_speechBubble;
    private RectTransform m_root;
    private TMP_Text m_titleText;
    private TMP_Text m_bodyText;
    private float m_offscreenXOffset;
    private Dictionary<BirdTypes.Birds, GameObject> m_birdAvatars = new Dictionary<BirdTypes.Birds, GameObject>();
    private bool m_moveToMapButtonOnDismiss;
    private Action m_onGoButtonPressed;
    private Action m_onDismissed;
    private string m_titleKey;
    private string m_bodyKey;

    void Start()
    {
        m_root = (RectTransform)transform;

        // A missing child gives null here rather than stopping Start.
        m_goButton = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_root.gameObject, k_goButtonName).GetValueOrDefault(null);
        m_goAttentionSeeker = m_goButton.GetComponent<UIAttentionSeeker>();
        m_closeButton = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_root.gameObject, k_closeButtonName).GetValueOrDefault(null);
        m_speechBubble = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_root.gameObject, k_speechBubbleName).GetValueOrDefault(null);
        m_bodyText = m_speechBubble.gameObject.GetComponentInChildren<TMP_Text>();
        m_titleText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(m_root.gameObject, k_birdNeededTitleName).GetValueOrDefault(null);

        BirdTypes.Birds[] birds = (BirdTypes.Birds[])Enum.GetValues(typeof(BirdTypes.Birds));
        for (int i = 0; i < birds.Length; ++i)
        {
            // NONE and RED get no avatar, so showing either one activates nothing.
            if (birds[i] != BirdTypes.Birds.NONE && birds[i] != BirdTypes.Birds.RED)
            {
                // Each avatar is the child named after its bird type.
                GameObject birdAvatar = GameObjectUtils.FindChildByName(m_root.gameObject, BirdTypes.GetBirdTypeAsString(birds[i])).GetValueOrDefault(null);
                m_birdAvatars.Add(birds[i], birdAvatar);
            }
        }

        // One panel width to the left, so the panel sits fully outside its anchored position.
        m_offscreenXOffset = -m_root.rect.width;
        m_root.anchoredPosition = new Vector2(m_offscreenXOffset, 0.0f);
        TurnOffAllAvatars();
        ResetForEntrySequence();
    }

    /// <summary>
    /// Entry timing: the Go button grows over 0 to 0.6 s and the bubble over 0 to 0.3 s. The close
    /// button follows over 0.6 to 0.9 s. The attention seeker starts once the Go button has
    /// finished growing.
    /// </summary>
    public void ShowBirdNeeded(BirdTypes.Birds in_bird, Action in_onGobuttonPressed)
    {
        string birdString = BirdTypes.GetBirdTypeAsString(in_bird).ToUpper();
        string titleKey = string.Format(k_birdNeededMasterTextKeyTitle, birdString);
        m_titleText.text = LocalisationSystem.GetInstance().GetLocalisedText(titleKey);
        // The keys are kept so that RefreshText can look them up again.
        m_titleKey = titleKey;

        string bodyKey = string.Format(k_birdNeededMasterTextKeyBody, birdString);
        m_bodyText.text = LocalisationSystem.GetInstance().GetLocalisedText(bodyKey);
        m_bodyKey = bodyKey;

        ResetForEntrySequence();

        Sequence entrySequence = DOTween.Sequence();
        entrySequence.Insert(0.0f, m_goButton.DOScale(1.0f, k_goEntryLength).SetEase(Ease.OutBack).OnComplete(() => 
        {
            m_goAttentionSeeker.Play();
        }));
        entrySequence.Insert(0.0f, m_speechBubble.DOScale(1.0f, k_speechEntryLength));
        entrySequence.Insert(k_goEntryLength, m_closeButton.DOScale(1.0f, k_closeEntryLength).SetEase(Ease.OutBack));
        // Paused so that it plays only when Show's slide-in finishes.
        entrySequence.Pause();

        m_onGoButtonPressed = in_onGobuttonPressed;
        m_onDismissed = null;
        m_goButton.gameObject.SetActive(true);
        m_moveToMapButtonOnDismiss = false;
        Show(in_bird, entrySequence);
    }

    public void RefreshText()
    {
        // Does nothing until a key pair has been stored.
        if (string.IsNullOrEmpty(m_titleKey) || string.IsNullOrEmpty(m_bodyKey))
        {
            return;
        }

        m_titleText.text = LocalisationSystem.GetInstance().GetLocalisedText(m_titleKey);
        m_bodyText.text = LocalisationSystem.GetInstance().GetLocalisedText(m_bodyKey);
    }

    /// <summary>
    /// Shows no Go button; the close button grows over 0.3 to 0.6 s, right after the bubble.
    /// </summary>
    public void ShowLevelsUnlocked(BirdTypes.Birds in_bird, Action in_onDismiss)
    {
        string birdString = BirdTypes.GetBirdTypeAsString(in_bird).ToUpper();

        m_titleText.text = LocalisationSystem.GetInstance().GetLocalisedText(k_levelsUnlockedMasterTextKeyTitle);

        string bodyKey = string.Format(k_levelsUnlockedMasterTextKeyBody, birdString);
        m_bodyText.text = LocalisationSystem.GetInstance().GetLocalisedText(bodyKey);

        ResetForEntrySequence();

        Sequence entrySequence = DOTween.Sequence();
        entrySequence.Insert(0.0f, m_speechBubble.DOScale(1.0f, k_speechEntryLength));
        entrySequence.Insert(k_closeEntryLength, m_closeButton.DOScale(1.0f, k_closeEntryLength).SetEase(Ease.OutBack));
        entrySequence.Pause();

        m_onGoButtonPressed = null;
        m_onDismissed = in_onDismiss;
        m_goButton.gameObject.SetActive(false);
        // Makes Hide shrink the panel toward the island-select position instead of sliding it out.
        m_moveToMapButtonOnDismiss = true;
        Show(in_bird, entrySequence);
    }

    private void Show(BirdTypes.Birds in_bird, Sequence in_entrySequence)
    {
        // SetUpdate with independent update set to true makes the tween ignore Time.timeScale, so
        // it still plays while the game is paused.
        m_root.DOAnchorPosX(0.0f, k_showHideTime).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBack).OnComplete(() => 
        {
            in_entrySequence.Play();
        });

        // NONE and RED have no entry, so nothing is activated for them.
        Maybe<GameObject> avatar = m_birdAvatars.TryGetValue(in_bird);
        if (avatar.HasValue())
        {
            avatar.GetValue().SetActive(true);
        }
    }

    public void Hide()
    {
        // The dismiss callback is cleared after it runs, so it fires at most once for each show.
        Action onComplete = () =>
        {
            TurnOffAllAvatars();
            if (m_onDismissed != null)
            {
                m_onDismissed();
            }
            m_onDismissed = null;
        };

        if (m_moveToMapButtonOnDismiss)
        {
            // The HUD position is treated as a point local to this panel and converted to world
            // space for DOMove.
            Vector3 endPosition = m_root.TransformPoint(SceneSingleton<UIMapHudController>.GetInstance().GetIslandSelectPosition());
            Sequence hideSequence = DOTween.Sequence();
            hideSequence.Insert(0.0f, m_root.DOMove(endPosition, k_showHideTime).SetUpdate(UpdateType.Normal, true));
            hideSequence.Insert(0.0f, m_root.DOScale(0.0f, k_showHideTime).SetUpdate(UpdateType.Normal, true));
            hideSequence.OnComplete(() =>
            {
                onComplete();
            });
        }
        else
        {
            // Slides back to the same offscreen X that Start and ResetForEntrySequence use.
            m_root.DOAnchorPosX(m_offscreenXOffset, k_showHideTime).SetUpdate(UpdateType.Normal, true).SetEase(Ease.InBack).OnComplete(() =>
            {
                onComplete();
            });
        }
    }

    public void OnGoButtonPressed()
    {
        // In levels-unlocked mode the callback is null, so pressing Go does nothing.
        if (m_onGoButtonPressed != null)
        {
            m_onGoButtonPressed();
        }
    }

    /// <summary>
    /// Returns every widget to its pre-entry pose and stops the Go attention loop, so a new entry
    /// sequence starts from zero scale.
    /// </summary>
    private void ResetForEntrySequence()
    {
        m_root.localPosition = new Vector3(m_offscreenXOffset, 0.0f, 0.0f);
        m_root.localScale = Vector3.one;
        m_speechBubble.localScale = Vector3.zero;
        m_goButton.localScale = Vector3.zero;
        m_closeButton.localScale = Vector3.zero;
        m_goAttentionSeeker.Stop();
    }

    private void TurnOffAllAvatars()
    {
        // The avatars are copied to an array and then deactivated one by one.
        GameObject[] avatars = new GameObject[m_birdAvatars.Count];
        m_birdAvatars.Values.CopyTo(avatars, 0);
        for (int i = 0; i < avatars.Length; ++i)
        {
            avatars[i].SetActive(false);
        }
    }
}
