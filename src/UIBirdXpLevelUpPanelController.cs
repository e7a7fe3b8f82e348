/*
 * Shows a bird's level-up: it slides in from the right, plays a reward ceremony, then slides out
 * to the left and calls the caller's dismiss callback. ShowPanel sets up the sprites and text and
 * enters TRANSITION_ON. From there, DOTween OnComplete callbacks move ChangeState through ON and
 * then, after HidePanel, through TRANSITION_OFF and OFF. Each state runs its own handler once.
 * While the ceremony is active, Update pulses the shadow and plays a gleam at intervals. Start
 * works out the off-screen positions the slides use, so ShowPanel depends on Start having run
 * first.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class UIBirdXpLevelUpPanelController : MonoBehaviour
{
    public enum DisplayState
    {
        NONE,
        TRANSITION_OFF,
        OFF,
        TRANSITION_ON,
        ON
    }

    private const string k_birdBackingImageName = "BirdBackingImage";
    private const string k_birdImageName = "BirdImage";
    private const string k_unlockDescriptionName = "UnlockDecriptionText";
    private const string k_closeButtonName = "CloseButton";
    private const string k_birdFlasImageName = "LevelUpFlash";
    private const string k_sparkleAnimatorName = "AnimatedSparkle";
    private const string k_godBeamsName = "GodBeams";
    private const string k_gleamAreaName = "LifeSparkles";
    private const string k_gleamName = "Gleam";
    private const string k_shadowName = "BirdBackingShadow";
    private const string k_unlockedTextName = "UnlockText";

    /// <summary>
    /// Extra factor on the panel width, so the panel sits fully past the screen edge when off.
    /// </summary>
    private const float k_panelWidthBloater = 1.2f;

    private const float k_scaleDuration = 0.2f;
    private const float k_transitionTime = 0.25f;

    private const float k_slapScale = 1.6f;
    private const float k_slapScaleDuration = 0.075f;
    /// <summary>
    /// Two Yoyo loops make one scale-up and one return, 2 × 0.075 = 0.15 s in all.
    /// </summary>
    private const int k_slapLoopCount = 2;

    private const float k_pulseMinScale = 0.9f;
    private const float k_pulseMaxScale = 1.065f;
    private const float k_pulseDuration = 1.25f;

    private const float k_fadeDuration = 0.4f;

    private const float k_gleamWaitDuration = 1.2f;
    private const float k_gleamAnimTime = 0.3f;

    private DisplayState m_currState;

    private float m_offLeftXPos;
    private float m_offRightPos;
    private float m_onXPos;

    private int m_birdRank;

    private bool m_pulseActive;
    private float m_pulseTime;
    /// <summary>
    /// Either +1 or -1; flips each time m_pulseTime reaches an end of its 0 to k_pulseDuration
    /// range.
    /// </summary>
    private int m_pulseDirection = 1;
    private float m_gleamTimer;

    private UISpriteSetter m_birdImageSetter;
    private UISpriteSetter m_birdBackingSetter;
    private SpriteAnimator m_sparkleAnimator;
    private TMP_Text m_unlockDescriptionText;
    private TMP_Text m_unlockedText;
    private RectTransform m_rectTransform;
    private RectTransform m_closButtonRect;
    private RectTransform m_gleamAreaRect;
    private RectTransform m_gleamRect;
    private RectTransform m_shadowRect;
    private RectTransform m_particlesRect;
    private RectTransform m_birdFlashRect;
    private RectTransform m_godBeams;

    private Tweener m_transitionTween;
    private Tweener m_gleamTween;

    private Action m_dismissAction;

    /// <summary>
    /// Looks up each child object by its name constant, so the children in the prefab must keep
    /// these exact names.
    /// </summary>
    void Awake()
    {
        m_rectTransform = transform as RectTransform;

        m_birdImageSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_birdImageName);
        m_birdBackingSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_birdBackingImageName);
        m_unlockDescriptionText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_unlockDescriptionName);
        m_unlockedText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_unlockedTextName);
        m_closButtonRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_closeButtonName);
        m_birdFlashRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_birdFlasImageName);

        m_godBeams = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_godBeamsName);
        m_sparkleAnimator = GameObjectUtils.FindComponentFromChildObject<SpriteAnimator>(gameObject, k_sparkleAnimatorName);
        m_gleamRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_gleamName);
        m_gleamAreaRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_gleamAreaName);
        m_shadowRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_shadowName);
    }

	// Use this for initialization
	void Start () 
	{
        m_onXPos = 0.0f;
        var canvas = GetComponentInParent<Canvas>();
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        // Example: with a canvas 1080 wide and a panel 800 wide, off-right is 1080 + 960 = 2040
        // and off-left is -960.
        m_offRightPos = canvasRect.rect.width + (m_rectTransform.rect.width * k_panelWidthBloater);
        m_offLeftXPos = -(m_rectTransform.rect.width * k_panelWidthBloater);

        // m_currState starts as NONE, so this call does run OnTransitionOffComplete. That parks
        // and zero-scales the panel. m_dismissAction is still null at this point.
        ChangeState(DisplayState.OFF);
        ShowCloseButton(false);
    }

    /// <summary>
    /// Kills the stored tweens so they cannot run their callbacks on a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        if (m_transitionTween != null)
            m_transitionTween.Kill();

        if (m_gleamTween != null)
            m_gleamTween.Kill();
    }
	
	// Update is called once per frame
	void Update () 
	{
        if(m_pulseActive)
        {
            // Moves forward or back in time, so the shadow scale ping-pongs. One full swing takes
            // 2 × 1.25 = 2.5 s.
            m_pulseTime += Time.getDeltaTime(Time.Channel.GAME) * m_pulseDirection;
            if(m_pulseTime > k_pulseDuration || m_pulseTime < 0f)
            {
                m_pulseDirection *= -1;
                // Example: a time of 1.24 plus a delta of 0.02 gives 1.26. The direction becomes
                // -1 and the time is clamped to 1.25.
                m_pulseTime = Mathf.Clamp(m_pulseTime, 0f, k_pulseDuration);
            }

            m_shadowRect.localScale = Vector3.one * EasingUtils.QuadEaseInOut(k_pulseMinScale, k_pulseMaxScale, m_pulseTime / k_pulseDuration);

            // A gleam is tried every 1.2 s of GAME-channel time, but only while the ceremony pulse
            // is active.
            m_gleamTimer -= Time.getDeltaTime(Time.Channel.GAME);
            if(m_gleamTimer < 0f)
            {
                m_gleamTimer = k_gleamWaitDuration;
                RepositionAndPlayGleam();
            }
        }
	}

    private void ChangeState(DisplayState in_state)
    {
        // Asking for the current state again does nothing, so a repeated show or hide does not
        // restart the animations.
        if (in_state == m_currState)
            return;

        m_currState = in_state;
        switch (m_currState)
        {
            case DisplayState.TRANSITION_ON:
                OnTransitionOn();
                break;
            case DisplayState.TRANSITION_OFF:
                OnTransitionOff();
                break;
            case DisplayState.ON:
                OnTransitionOnComplete();
                break;
            case DisplayState.OFF:
                OnTransitionOffComplete();
                break;
        }
    }

    /// <summary>
    /// Resets every piece of ceremony state, because a panel can be shown more than once. The
    /// pulse, gleam, text alpha and beams all return to their hidden starting values before the
    /// slide begins.
    /// </summary>
    private void OnTransitionOn()
    {
        m_rectTransform.localPosition = new Vector3(m_offRightPos, m_rectTransform.localPosition.y, m_rectTransform.localPosition.z);
        m_rectTransform.localScale = Vector3.one;

        m_unlockDescriptionText.alpha = 0f;
        m_unlockedText.alpha = 0f;

        m_godBeams.localScale = Vector3.zero;

        m_pulseActive = false;
        m_pulseTime = 0f;
        m_pulseDirection = 1;
        m_gleamTimer = k_gleamWaitDuration;
        m_gleamRect.localScale = Vector3.zero;

        if (m_transitionTween != null)
            m_transitionTween.Kill();

        // Any earlier slide is killed first, so its OnComplete cannot fire later and force a stale
        // state change.
        m_transitionTween = m_rectTransform.DOLocalMoveX(m_onXPos, k_transitionTime).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                ChangeState(DisplayState.ON);
            });
    }

    private void OnTransitionOff()
    {
        m_transitionTween = m_rectTransform.DOLocalMoveX(m_offLeftXPos, k_transitionTime).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            ChangeState(DisplayState.OFF);
        });
    }

    /// <summary>
    /// Snaps the panel to the exact on position, then starts the ceremony.
    /// </summary>
    private void OnTransitionOnComplete()
    {
        m_rectTransform.localPosition = new Vector3(m_onXPos, m_rectTransform.localPosition.y, m_rectTransform.localPosition.z);
        StartLevelUpCeremony();
    }

    private void OnTransitionOffComplete()
    {
        m_rectTransform.localPosition = new Vector3(m_offLeftXPos, m_rectTransform.localPosition.y, m_rectTransform.localPosition.z);
        // Zero scale hides the panel completely while it is parked off to the left.
        m_rectTransform.localScale = Vector3.zero;

        m_sparkleAnimator.Stop();
        m_sparkleAnimator.transform.localScale = Vector3.zero;
        ShowCloseButton(false);

        // Runs after each arrival at OFF, including the one from Start. That one sees a null
        // callback unless ShowPanel was called first.
        if (m_dismissAction != null)
            m_dismissAction();
    }

    private void StartLevelUpCeremony()
    {
        // The backing first swells to 1.6 and returns, which takes 0.15 s. Only then does the
        // ceremony proper start.
        m_birdBackingSetter.transform.DOScale(k_slapScale, k_slapScaleDuration).SetEase(Ease.OutBack).SetLoops(k_slapLoopCount, LoopType.Yoyo).OnComplete(() =>
            {
                AppSingleton<AudioSystem>.GetInstance().Play("BirdCountFinal");

                string nextBackgroundFrame = BirdXpUtils.GetRankFrameSprite(m_birdRank + 1);
                // Init showed the frame for the current rank. Here it is replaced with the frame
                // for rank + 1, so the level-up appears as a frame swap.
                m_birdBackingSetter.SetSprite(nextBackgroundFrame);

                m_birdFlashRect.DOScale(k_slapScale, k_slapScaleDuration).SetEase(Ease.OutBack).OnComplete(() =>
                    {
                        // The flash scales up once and is then hidden at once, rather than yoyoing
                        // back.
                        m_birdFlashRect.localScale = Vector3.zero;
                    });

                // Turns on the shadow pulse and gleam in Update. Only OnTransitionOn turns them
                // off again.
                m_pulseActive = true;

                m_sparkleAnimator.transform.localScale = Vector3.one;
                m_sparkleAnimator.Play(0f, 0f, float.MaxValue, () =>
                    {
                        m_sparkleAnimator.transform.localScale = Vector3.zero;
                    });

                UIUtils.DOFade(m_unlockedText, 1f, k_fadeDuration).SetEase(Ease.OutCubic);
                // The close button appears only after the description has faded in, 0.4 s after
                // the ceremony starts.
                UIUtils.DOFade(m_unlockDescriptionText, 1f, k_fadeDuration).SetEase(Ease.OutCubic).OnComplete(() =>
                    {
                        ShowCloseButton(true);
                    });

                m_godBeams.DOScale(1f, k_fadeDuration).SetEase(Ease.OutCubic);
             });
    }

    /// <summary>
    /// Fills the panel for the current rank. m_birdRank is stored for StartLevelUpCeremony, which
    /// later swaps the frame to the next rank.
    /// </summary>
    private void Init(BirdTypes.Birds in_bird, int in_rank)
    {
        string nextFrame = BirdXpUtils.GetRankFrameSprite(in_rank);
        m_birdBackingSetter.SetSprite(nextFrame);

        string unlockSprite = BirdTypes.GetBirdTypeAsString(in_bird);
        m_birdImageSetter.SetSprite(unlockSprite);

        m_shadowRect.localScale = Vector3.one;
        m_birdFlashRect.transform.localScale = Vector3.zero;

        // The text shown is the localised string for the unlock that metadata lists for this bird
        // and rank.
        string unlockKey = BirdXPEconomyMetadata.GetNextUnlockKey(in_bird, in_rank);
        m_unlockDescriptionText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(unlockKey);

        m_birdRank = in_rank;
    }

    private void ShowCloseButton(bool in_show)
    {
        // Scales to 1 with a bounce when showing, or to 0 when hiding, over 0.2 s.
        float scale = in_show ? 1f : 0f;
        Ease animEase = in_show ? Ease.OutBounce : Ease.OutCubic;
        m_closButtonRect.DOScale(scale, k_scaleDuration).SetEase(animEase);
    }

    private void RepositionAndPlayGleam()
    {
        // A gleam still in progress is left to finish, so the repeating timer never cuts one
        // short.
        if (m_gleamTween != null && m_gleamTween.IsPlaying())
            return;

        float xPos = UnityEngine.Random.Range(m_gleamAreaRect.anchorMin.x, m_gleamAreaRect.anchorMax.x);
        float yPos = UnityEngine.Random.Range(m_gleamAreaRect.anchorMin.y, m_gleamAreaRect.anchorMax.y);
        m_gleamRect.anchorMax = new Vector2(xPos, yPos);
        // Setting both anchors to the same random point, taken within the anchor range of the
        // gleam area, pins the gleam to that point. A zero anchored position puts its pivot
        // exactly there.
        m_gleamRect.anchorMin = new Vector2(xPos, yPos);
        m_gleamRect.anchoredPosition = Vector3.zero;

        // Two Yoyo loops grow the gleam and shrink it back, 0.6 s in all, which fits inside the
        // 1.2 s wait. OnStart zeroes the scale so each gleam grows from nothing.
        m_gleamTween = m_gleamRect.DOScale(k_pulseMaxScale, k_gleamAnimTime).SetEase(Ease.InCubic).SetLoops(2, LoopType.Yoyo).OnStart(() =>
            {
                m_gleamRect.localScale = Vector3.zero;
            });

    }

    /// <summary>
    /// Stores the callback before entering TRANSITION_ON, so the later transition to OFF can call
    /// it.
    /// </summary>
    public void ShowPanel(BirdTypes.Birds in_bird, int in_rank, Action in_dismissAction = null)
    {
        m_dismissAction = in_dismissAction;
        Init(in_bird, in_rank);
        ChangeState(DisplayState.TRANSITION_ON);
    }

    public void HidePanel()
    {
        ChangeState(DisplayState.TRANSITION_OFF);
    }

    public void OnClickClose()
    {
        HidePanel();
        AppSingleton<AudioSystem>.GetInstance().Play("Select");
    }
}
