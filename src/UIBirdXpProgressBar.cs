/*
 * Animates one bird's XP bar, drawn as two stacked bars (a backing bar and a fill bar), each sized
 * by anchor fractions. A small state machine drives the award. UpdateProgress enters AWARDING_XP,
 * which tweens both bars toward the pending points. A full bar moves to UNLOCKING_LEVEL, which
 * raises the displayed rank, plays flashes and a level-up panel, then loops back to AWARDING_XP
 * until the points run out or the rank is capped, ending in COMPLETE. Display rank, display delta
 * and pending points live in the bird's entry in the shared BirdXPSystem data and are read and
 * written at each step.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using TMPro;

public class UIBirdXpProgressBar : MonoBehaviour
{
    #region inspector
    [Tooltip("Which Bird's Xp will be represented in this progress bar")]
    public BirdTypes.Birds m_bird;
    #endregion

    /// <summary>
    /// Awake finds its children by these exact names, so renaming a child in the hierarchy breaks
    /// the matching lookup.
    /// </summary>
    private const string k_birdBackingImageName = "BirdBackingImage";
    private const string k_birdImageName = "BirdImage";
    private const string k_progressBarBackingRightName = "ProgressFillBackingRight";
    private const string k_progressBarBackingMidName = "ProgressFillBackingMiddle";
    private const string k_progressBarFillRightName = "ProgressFillRight";
    private const string k_progressBarFillMidName = "ProgressFillMiddle";
    private const string k_rankPadlockImageName = "PadlockImage";
    private const string k_rankDescriptionTextName = "UnlockDecriptionText";
    private const string k_birdPadlockName = "BirdLockImage";
    private const string k_levelUpTextName = "LevelUpText";
    private const string k_levelUpFlashName = "LevelUpFlash";
    private const string k_particlesName = "ParticlesContainer";

    /// <summary>
    /// Delay before the fill tween starts. The backing tween has no delay, so the backing bar leads
    /// and the fill catches up behind it.
    /// </summary>
    private const float k_fillWaitTime = 0.25f;
    /// <summary>
    /// The mid segment's anchor fraction is multiplied by this, so the mid piece reaches 1.5% past
    /// its exact width and overlaps the right cap, leaving no gap between them.
    /// </summary>
    private const float k_midWidthInflator = 1.015f;
    /// <summary>
    /// Length in seconds of one bar tween. It is public, so it can be read outside this class.
    /// </summary>
    public const float k_barFillTime = 1f;
    private const float k_alphaFadeTime = 1f;

    /// <summary>
    /// The flash scales to 1.75 over 0.175 s and loops twice as a yoyo, so it grows and shrinks
    /// back in 0.35 s.
    /// </summary>
    private const float k_flashTime = 0.175f;
    private const float k_flashMaxScale = 1.75f;
    private const int k_flashLoops = 2;

    private const float k_sparkleScaleTime = 0.1f;

    /// <summary>
    /// Starting at NONE lets the first ChangeState call get past the same-state guard.
    /// </summary>
    private ProgressState m_currState = ProgressState.NONE;

    private UISpriteSetter m_birdBackingSetter;
    private UISpriteSetter m_birdImageSetter;
    private UISpriteSetter m_birdPadlockSetter;
    private UISpriteSetter m_progressBarBackingSetterMid;
    private UISpriteSetter m_progressBarBackingSetterRight;
    private UISpriteSetter m_progressBarFillSetterMid;
    private UISpriteSetter m_progressBarFillSetterRight;
    private UISpriteSetter m_rankPadlockImage;
    private TMP_Text m_unlockDescription;

    private TMP_Text m_levelUpText;

    private RectTransform m_fillMidRect;
    private RectTransform m_backingFillMidRect;
    private RectTransform m_fillParentRect;
    private RectTransform m_backingFillParentRect;

    private RectTransform m_levelUpFlash;

    private RectTransform m_particlesRect;

    /// <summary>
    /// Current fractions (0..1) of the fill and backing bars. The tweens drive them, and Init,
    /// COMPLETE and each level-up reset them.
    /// </summary>
    private float m_currFillProgress;
    private float m_currBackingFillProgress;
    Tweener m_fillTween;
    Tweener m_backingFillTween;

    /// <summary>
    /// Callback passed to UpdateProgress. It runs each time COMPLETE is entered and is not cleared
    /// after use.
    /// </summary>
    private System.Action m_completeAction = null;

    private void Awake()
    {
        // All child lookups happen here, before Start calls Init, which uses the flash, text,
        // particles and bar rects cached below.
        m_birdBackingSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_birdBackingImageName).GetValueOrDefault();
        m_birdImageSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_birdImageName).GetValueOrDefault();
        m_birdPadlockSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_birdPadlockName).GetValueOrDefault();

        m_progressBarBackingSetterRight = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_progressBarBackingRightName).GetValueOrDefault();
        m_progressBarBackingSetterMid = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_progressBarBackingMidName).GetValueOrDefault();
        // The parent rect's width tracks progress, and the mid piece is then sized inside that
        // parent.
        m_backingFillMidRect = m_progressBarBackingSetterMid.GetComponent<RectTransform>();
        m_backingFillParentRect = m_backingFillMidRect.parent.GetComponent<RectTransform>();

        m_progressBarFillSetterRight = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_progressBarFillRightName).GetValueOrDefault();
        m_progressBarFillSetterMid = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_progressBarFillMidName).GetValueOrDefault();
        m_fillMidRect = m_progressBarFillSetterMid.GetComponent<RectTransform>();
        m_fillParentRect = m_fillMidRect.parent.GetComponent<RectTransform>();

        m_rankPadlockImage = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_rankPadlockImageName).GetValueOrDefault();
        m_unlockDescription = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_rankDescriptionTextName).GetValueOrDefault();
        // The description holds a single space until SetStaticObjects writes the real text.
        m_unlockDescription.text = " ";

        m_levelUpText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_levelUpTextName).GetValueOrDefault();

        m_levelUpFlash = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_levelUpFlashName).GetValueOrDefault();

        m_particlesRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_particlesName).GetValueOrDefault();
    }

    void Start()
    {
        // Runs after Awake, so every reference cached there is ready.
        Init();
    }

    public enum ProgressState
    {
        NONE,
        AWARDING_XP,
        UNLOCKING_LEVEL,
        COMPLETE
    }

    /// <summary>
    /// Enters a state and runs its work at once. Entering the state already held returns
    /// immediately, so UpdateProgress during AWARDING_XP, or SkipUpdate after COMPLETE, does
    /// nothing. States re-enter one another from tween callbacks; for example, UNLOCKING_LEVEL ends
    /// by entering AWARDING_XP.
    /// </summary>
    private void ChangeState(ProgressState in_state)
    {
        if (m_currState == in_state)
        {
            return;
        }

        m_currState = in_state;

        switch (m_currState)
        {
            case ProgressState.COMPLETE:
            {
                // Killing the running tweens keeps their OnComplete from switching state again
                // after a skip.
                if (m_fillTween != null)
                {
                    m_fillTween.Kill();
                }
                if (m_backingFillTween != null)
                {
                    m_backingFillTween.Kill();
                }

                // COMPLETE snaps both bars to the bird's true XP instead of the animated display
                // values, then syncs the display fields to match.
                string birdType = BirdTypes.GetBirdTypeAsString(m_bird);
                if (AppSingleton<BirdXPSystem>.GetInstance().BirdXpData.ContainsKey(birdType))
                {
                    int currRank = AppSingleton<BirdXPSystem>.GetInstance().GetBirdCurrentRank(m_bird);

                    float currDelta = AppSingleton<BirdXPSystem>.GetInstance().GetBirdCurrentDelta(m_bird);
                    float deltaToNext = AppSingleton<BirdXPSystem>.GetInstance().GetDeltaXPToNextBirdRank(m_bird, currRank);

                    // Example: currDelta 30 and deltaToNext 100 give a fill of 1 - 0.3 = 0.7.
                    // Below max rank, displayDelta then becomes 100 - 30 = 70, which matches the
                    // 70% fill.
                    m_currFillProgress = 1f - Mathf.Clamp01(currDelta / deltaToNext);
                    m_currBackingFillProgress = m_currFillProgress;

                    int displayDelta = 0;
                    if (currRank >= BirdXPEconomyMetadata.GetMaxRank(m_bird))
                    {
                        // Max rank, no more growth from bird, use 100% progress
                        m_currFillProgress = m_currBackingFillProgress = 1f;
                        
                        // At max rank the display delta is set to the whole span of the rank,
                        // matching the full bar.
                        displayDelta = (int)deltaToNext;

                        AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayRank = currRank;
                        AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayRank = 0;
                    }
                    else
                    {
                        displayDelta = (int)(deltaToNext - currDelta);
                    }

                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayDelta = displayDelta;
                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayRank = currRank;
                    // Pending points are zeroed, so a later AWARDING_XP has nothing to award and
                    // goes straight back to COMPLETE.
                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded = 0;
                }
                else
                {
                    // A bird with no XP entry shows empty bars.
                    m_currFillProgress = m_currBackingFillProgress = 0f;
                }

                SetFillProgress(m_currFillProgress);
                SetBackingFillProgress(m_currBackingFillProgress);

                // The callback runs after the bars are set, whether COMPLETE came from finishing,
                // skipping or having nothing to award.
                if (m_completeAction != null)
                {
                    m_completeAction();
                }
            }
            break;

            case ProgressState.AWARDING_XP:
            {
                string birdType = BirdTypes.GetBirdTypeAsString(m_bird);
                // There is nothing to animate when the bird has no XP entry, is locked, has no
                // pending points or already shows max rank, so it completes at once.
                if (!AppSingleton<BirdXPSystem>.GetInstance().BirdXpData.ContainsKey(birdType) ||
                    !UnlockEconomyMetadata.IsBirdUnlocked(m_bird) ||
                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded <= 0 ||
                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayRank >= BirdXPEconomyMetadata.GetMaxRank(m_bird))
                {
                    ChangeState(ProgressState.COMPLETE);
                }
                else
                {
                    int deltaToNext = AppSingleton<BirdXPSystem>.GetInstance().GetDeltaXPToNextBirdRank(m_bird, AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayRank);
                    // Points still needed to finish the displayed rank.
                    int deltaToNextMinusCurrDelta = (deltaToNext - AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayDelta);

                    float finalProgress = m_currFillProgress;
                    // Example: deltaToNext 100, displayDelta 70 and 50 pending leave 30 to finish
                    // the rank. Since 50 > 30, the bar goes to 1, displayDelta to 100, and 20
                    // points remain for the next pass. With 20 pending instead, displayDelta
                    // becomes 90, the bar goes to 0.9 and pending drops to max(0, 20 - 30) = 0.
                    if (AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded > deltaToNextMinusCurrDelta)
                    {
                        finalProgress = 1f;
                        AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayDelta = deltaToNext;
                    }
                    else
                    {
                        AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayDelta += AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded;
                        finalProgress = Mathf.Clamp01((float)AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_displayDelta / (float)deltaToNext);
                    }

                    // Only what this rank could absorb is spent. The remainder carries over to the
                    // next AWARDING_XP after the level-up.
                    AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded = Mathf.Max(0, AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdType].m_pointToBeAwarded - deltaToNextMinusCurrDelta);

                    // Replacing the previous tweens keeps two tweens from driving the same bar
                    // value.
                    m_fillTween.Kill();
                    m_backingFillTween.Kill();
                    // The fill tween runs from the current fraction to finalProgress over 1 s with
                    // OutCubic, after the 0.25 s delay. Each update redraws the fill bar and plays
                    // the collect sound.
                    m_fillTween = DOTween.To(delegate (float x)
                    {
                        m_currFillProgress = x;
                    }, m_currFillProgress, finalProgress, k_barFillTime).
                        OnUpdate(delegate ()
                        {
                            SetFillProgress(m_currFillProgress);

                            AppSingleton<AudioSystem>.GetInstance().Play("CollectGrindCurrency");
                        }).
                        OnComplete(delegate ()
                        {
                            // The sparkle particles, scaled up when the tween starts, are hidden
                            // again when it ends.
                            m_particlesRect.localScale = Vector3.zero;

                            // A full bar means the rank was finished; otherwise the points ran out
                            // partway through the rank.
                            if (m_currFillProgress >= 1f)
                            {
                                ChangeState(ProgressState.UNLOCKING_LEVEL);
                            }
                            else
                            {
                                ChangeState(ProgressState.COMPLETE);
                            }

                        }).
                        OnStart(delegate ()
                        {
                            m_particlesRect.DOScale(Vector3.one, k_sparkleScaleTime).SetEase(Ease.OutCubic);
                        }).SetDelay(k_fillWaitTime).SetEase(Ease.OutCubic);

                    // The backing tween covers the same range with no delay and redraws only the
                    // backing bar.
                    m_backingFillTween = DOTween.To(delegate (float x)
                    {
                        m_currBackingFillProgress = x;
                    }, m_currBackingFillProgress, finalProgress, k_barFillTime).
                        OnUpdate(delegate ()
                        {
                            SetBackingFillProgress(m_currBackingFillProgress);
                        }).SetEase(Ease.OutCubic);
                }
            }
            break;

            case ProgressState.UNLOCKING_LEVEL:
            {
                // level up!
                String key = BirdTypes.GetBirdTypeAsString(m_bird);
                // Display rank goes up and display delta resets before the flash, so every later
                // callback reads the new rank.
                ++AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank;
                AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayDelta = 0;
                AppSingleton<AudioSystem>.GetInstance().Play("Star1");

                // The level-up text is shown only below max rank. At max rank, SetStaticObjects
                // switches it to the max-level text and keeps it visible.
                if (AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank < BirdXPEconomyMetadata.GetMaxRank(m_bird))
                {
                    m_levelUpText.alpha = 1f;
                }

                // After the flash, the level-up panel is shown for displayRank - 1, the rank
                // before this increment. Its callback continues the sequence.
                m_levelUpFlash.DOScale(Vector3.one * k_flashMaxScale, k_flashTime).
                    SetLoops(k_flashLoops, LoopType.Yoyo).
                    SetEase(Ease.InOutBounce).
                    OnComplete(() =>
                    {
                        // show level up overview
                        SceneSingleton<UIBirdXpPanelController>.GetInstance().ShowLevelUpPanel(m_bird, AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank - 1, () =>
                        {
                            // stop growing?
                            if (AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank <= BirdXPEconomyMetadata.GetMaxRank(m_bird))
                            {
                                // fade out text jingle
                                if (AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank < BirdXPEconomyMetadata.GetMaxRank(m_bird))
                                {
                                    // Below max rank the text fades and both bars restart empty
                                    // for the next rank. At exactly max rank they stay full.
                                    UIUtils.DOFade(m_levelUpText, 0f, k_alphaFadeTime).SetEase(Ease.OutCubic);

                                    m_currFillProgress = m_currBackingFillProgress = 0f;

                                    SetFillProgress(m_currFillProgress);
                                    SetBackingFillProgress(m_currBackingFillProgress);
                                }

                                // flash!
                                m_birdBackingSetter.transform.DOScale(Vector3.one * k_flashMaxScale, k_flashTime).
                                    SetLoops(k_flashLoops, LoopType.Yoyo).
                                    SetEase(Ease.InOutBounce).
                                    OnComplete(() =>
                                    {
                                        // The new rank's sprites and texts are applied after the
                                        // bird-frame flash. AWARDING_XP then resumes with any
                                        // leftover points; at max rank it completes at once.
                                        SetStaticObjects(AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[key].m_displayRank);
                                        AppSingleton<AudioSystem>.GetInstance().Play("Star1");

                                        ChangeState(ProgressState.AWARDING_XP);
                                    });
                            }
                        });
                    });
            }
            break;
        }
    }

    /// <summary>
    /// The fill parent spans the first in_progress of its container through anchorMax, and a zero
    /// sizeDelta makes it match the anchors exactly. The mid piece then covers all but the right
    /// cap: a 200-wide parent with a 20-wide cap gives 180/200 = 0.9, times 1.015 = 0.9135. When
    /// the parent is no wider than the cap, the mid piece collapses to zero width and only the cap
    /// shows.
    /// </summary>
    private void SetFillProgress(float in_progress)
    {
        in_progress = Mathf.Clamp01(in_progress);
        m_fillParentRect.anchorMax = new Vector2(in_progress, 1f);
        m_fillParentRect.sizeDelta = Vector2.zero;

        float fillRightWidth = m_progressBarFillSetterRight.GetComponent<RectTransform>().rect.width;
        float fillParentWidth = m_fillParentRect.rect.width;
        float fillParentOffset = 0f;
        if (fillParentWidth > fillRightWidth)
        {
            float fillMidWidth = fillParentWidth - fillRightWidth;
            fillParentOffset = fillMidWidth / fillParentWidth;
        }

        m_fillMidRect.anchorMax = new Vector2(fillParentOffset * k_midWidthInflator, 1f);
        m_fillMidRect.sizeDelta = Vector2.zero;
    }

    /// <summary>
    /// Same layout as SetFillProgress, applied to the backing bar's pieces.
    /// </summary>
    private void SetBackingFillProgress(float in_progress)
    {
        in_progress = Mathf.Clamp01(in_progress);
        m_backingFillParentRect.anchorMax = new Vector2(in_progress, 1f);
        m_backingFillParentRect.sizeDelta = Vector2.zero;

        float fillRightWidth = m_progressBarBackingSetterRight.GetComponent<RectTransform>().rect.width;
        float fillParentWidth = m_backingFillParentRect.rect.width;
        float fillParentOffset = 0f;
        if (fillParentWidth > fillRightWidth)
        {
            float fillMidWidth = fillParentWidth - fillRightWidth;
            fillParentOffset = fillMidWidth / fillParentWidth;
        }

        m_backingFillMidRect.anchorMax = new Vector2(fillParentOffset * k_midWidthInflator, 1f);
        m_backingFillMidRect.sizeDelta = Vector2.zero;
    }

    /// <summary>
    /// Draws the bar from the display values, which can lag behind true XP until COMPLETE syncs
    /// them. Example: a display rank below max, display delta 45 and 90 XP to the next rank give
    /// 0.5.
    /// </summary>
    private void Init()
    {
        int currRank = AppSingleton<BirdXPSystem>.GetInstance().GetBirdDisplayRank(m_bird);
        float currFillProgress = 0f;
        if (currRank < BirdXPEconomyMetadata.GetMaxRank(m_bird))
        {
            float displayDelta = AppSingleton<BirdXPSystem>.GetInstance().GetBirdDisplayDelta(m_bird);
            float deltaToNext = AppSingleton<BirdXPSystem>.GetInstance().GetDeltaXPToNextBirdRank(m_bird, currRank);
            // No clamp is applied here. SetFillProgress clamps when drawing, but the stored
            // fraction keeps the raw ratio and becomes the tween's start value in AWARDING_XP.
            currFillProgress = displayDelta / deltaToNext;
        }
        else if (currRank >= BirdXPEconomyMetadata.GetMaxRank(m_bird))
        {
            // Max rank, no more growth from bird, use 100% progress
            currFillProgress = 1f;
        }

        m_currFillProgress = currFillProgress;
        m_currBackingFillProgress = currFillProgress;

        SetFillProgress(m_currFillProgress);
        SetBackingFillProgress(m_currBackingFillProgress);

        String key = BirdTypes.GetBirdTypeAsString(m_bird);
        m_birdImageSetter.SetSprite(key);

        // Flash, level-up text and particles start hidden. UNLOCKING_LEVEL and the fill tween
        // reveal them.
        m_levelUpFlash.localScale = Vector3.zero;

        m_levelUpText.alpha = 0f;

        m_particlesRect.localScale = Vector3.zero;
    }

    /// <summary>
    /// Applies the frame and bar sprites for in_rank plus the description texts. Refresh calls it,
    /// and so does each level-up after its flash.
    /// </summary>
    private void SetStaticObjects(int in_rank)
    {
        m_birdBackingSetter.SetSprite(BirdXpUtils.GetRankFrameSprite(in_rank));
        m_progressBarFillSetterMid.SetSprite(BirdXpUtils.GetRankProgressFillMidSprite(in_rank));
        m_progressBarFillSetterRight.SetSprite(BirdXpUtils.GetRankProgressFillRightSprite(in_rank));
        m_progressBarBackingSetterMid.SetSprite(BirdXpUtils.GetRankProgressBackingFillMidSprite(in_rank));
        m_progressBarBackingSetterRight.SetSprite(BirdXpUtils.GetRankProgressBackingFillRightSprite(in_rank));

        string displayText = string.Empty;
        bool isUnlocked = UnlockEconomyMetadata.IsBirdUnlocked(m_bird);
        // The bird padlock is shown only while the bird is locked.
        m_birdPadlockSetter.ShowSprite(!isUnlocked);
        if (isUnlocked)
        {
            if (in_rank < BirdXPEconomyMetadata.GetMaxRank(m_bird))
            {
                string unlockString = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NEXT_UNLOCK");
                // The text joins the "next unlock" label with the localised name of the next
                // ability after in_rank.
                string nextAbilityKey = BirdXPEconomyMetadata.GetNextUnlockKey(m_bird, in_rank);
                displayText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(nextAbilityKey);
                displayText = unlockString + displayText;

                string nextRankLockSpriteName = BirdXpUtils.GetRankLock(in_rank + 1);           // since in_rank is at time of "level up" need +1 to get the next
                // An empty lock sprite name hides the rank padlock.
                if(string.IsNullOrEmpty(nextRankLockSpriteName))
                {
                    m_rankPadlockImage.ShowSprite(false);
                }
                else
                {
                    m_rankPadlockImage.ShowSprite(true);
                    m_rankPadlockImage.SetSprite(nextRankLockSpriteName);
                }
            }
            else
            {
                displayText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("ALL_UPGRADES_UNLOCKED");
                m_rankPadlockImage.ShowSprite(false);
            }
        }
        else
        {
            // show what level it unlocks at
            int unlockLevel = 0;
            // Red skips the per-island lookup and shows level 0. Other birds need an unlock
            // entry for the current island, or the indexer throws.
            if (m_bird != BirdTypes.Birds.RED)
            {
                // A locked bird shows the level it unlocks at on the current island, taken from
                // the loaded scene's level info.
                string currentIsland = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName()).IslandName;
                unlockLevel = UnlockEconomyMetadata.GetUnlockInfo(UnlockEconomyMetadata.TryConvertBirdToUnlockable(m_bird).GetValue())[currentIsland];
            }

            displayText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("UNLOCKS_AT_LEVEL");
            // The unlock level replaces the "level" placeholder in the localised text.
            displayText = NamedFormatter.Inject(displayText, "level", unlockLevel);
            m_rankPadlockImage.ShowSprite(false);
        }
        m_unlockDescription.text = displayText;
        m_unlockDescription.SetAllDirty();

        // At max rank, any running fade on the level-up text is killed and its alpha forced to 1,
        // so the max-level text stays visible.
        if (in_rank < BirdXPEconomyMetadata.GetMaxRank(m_bird))
        {
            m_levelUpText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("LEVEL_UP");
        }
        else
        {
            m_levelUpText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MAX_LEVEL");
            m_levelUpText.DOKill();
            m_levelUpText.alpha = 1f;
        }
    }

    /// <summary>
    /// Stores the callback and starts awarding. If the state is already AWARDING_XP, the guard
    /// ignores the call, but the callback is still replaced.
    /// </summary>
    public void UpdateProgress(System.Action in_completeAction = null)
    {
        m_completeAction = in_completeAction;
        ChangeState(ProgressState.AWARDING_XP);
    }

    /// <summary>
    /// Kills the tweens and jumps straight to the final values.
    /// </summary>
    public void SkipUpdate()
    {
        ChangeState(ProgressState.COMPLETE);
    }

    public ProgressState GetCurrentProgressState()
    {
        return m_currState;
    }

    /// <summary>
    /// Reapplies the rank sprites and texts for the display rank without touching the bar fill.
    /// </summary>
    public void Refresh()
    {
        int currRank = AppSingleton<BirdXPSystem>.GetInstance().GetBirdDisplayRank(m_bird);
        SetStaticObjects(currRank);
    }
}
