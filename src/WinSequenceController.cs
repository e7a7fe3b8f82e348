/*
 * Runs the end-of-level win ceremony as a state machine in which ChangeState starts each step and
 * most steps advance when a tween, coroutine or callback finishes. Start resolves references,
 * frames the world-space panel, runs INIT and pre-creates key objects, then hides the object until
 * Activate begins the flow. That flow is score count, rank and leaderboard, coins and XP, then
 * either a scene change or, when the rank beats the best recorded one, keys flying from each new
 * star and any hatchling to a counter before the mystery box cutscene. Update drives the score
 * count and fills stars as thresholds pass, then runs the stored completion action. Social
 * challenge levels skip stars, the leaderboard step and keys, and OnNextPressed lets the player
 * skip ahead from some steps.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class WinSequenceController : SceneSingleton<WinSequenceController>
{


    /// <summary>
    /// Peak scale the score panel grows to over k_socialScoreScaleTime on social challenge levels,
    /// where InitUI has shrunk it to zero.
    /// </summary>
    private const float k_socialScoreScale = 1.8f;
    private const float k_socialScoreScaleTime = 0.4f;

    /// <summary>
    /// Steps of the ceremony in running order; m_state holds the current one and OnNextPressed
    /// reads it to decide what skipping does. SHOW_GIFTING does no work of its own and forwards
    /// straight to SHOW_COINS.
    /// </summary>
    private enum SequenceState
    {
        INIT,
        ACTIVATE,
        SHOW_SCORE,
        SHOW_RANK,
        SHOW_GIFTING,
        SHOW_COINS,
        SHOW_XP,
        SHOW_KEYS,
        AWARD_KEYS,
        SHOW_MYSTERYBOX,
    }

    [Tooltip("The Gift of Animation")]
    public GameObject m_giftPrefab;
    private SequenceState                   m_state;

    private UIHighScoreTable                m_highScoreTable;
    private Transform                       m_upperGroup;
    private RectTransform                   m_lowerGroup;
    private Transform                       m_continueButton;
    private UIAttentionSeeker               m_continueButtonAttnSeeker;
    private Transform                       m_highScorePanel;
    private RectTransform                   m_leaderBoardTitlePanel;
    private Transform                       m_levelTitlePanel;
    private RectTransform                   m_scorePanel;
    private RectTransform                   m_starPanel;
    private TMP_Text                        m_scoreLabel;
    private TMP_Text                        m_levelLabel;
    private LevelsListSystem.LevelInfo      m_levelInfo;

    // Gifting Gubbers
    private bool m_isGifting = false;
    /// <summary>
    /// Last launched bird and the gift spawned at it in OnShowRank; these stay null unless the
    /// player is a full user on a non-social level with a launched bird, which OnGiftingPressed
    /// checks before sending.
    /// </summary>
    private GameObject m_bird;
    private GameObject m_giftObj;
    private BirdViewController m_birdViewController;

    /// <summary>
    /// Keys shown on the counter this ceremony; reset to zero by ShowKeyCounter and reported in the
    /// level-complete analytics event.
    /// </summary>
    private int m_currentKeyAmount;
    /// <summary>
    /// Next free slots in the hatchling and star key pools; each award coroutine takes a slot and
    /// increments the count when its delay ends, so pooled keys are handed out in the order the
    /// waits finish.
    /// </summary>
    private int m_numHatchlingKeysGiven;
    private int m_numStarKeysGiven;
    /// <summary>
    /// Fixed once in Start by DecideNumHatchlingKeys and used to size m_hatchlingKeysArray; zero
    /// means no hatchling keys this ceremony.
    /// </summary>
    private int m_numHatchlingKeysToGive;
    /// <summary>
    /// Indices 0 to 2 hold the children Star01 to Star03 and StarEmpty01 to StarEmpty03 found in
    /// FindReferences, one per rank.
    /// </summary>
    private Transform[] m_filledStars = new Transform[3];
    private Transform[] m_emptyStars = new Transform[3];
    private Transform[] m_hatchlingKeysArray;
    /// <summary>
    /// One pooled key per star, created in Start and reused by StarAwardKey.
    /// </summary>
    private Transform[] m_starKeysArray = new Transform[3];
    private Transform m_keysRootTransform;
    /// <summary>
    /// Always Vector3.one, since FindReferences forces the root scale to one before recording it;
    /// ShowKeyCounter grows the counter back to this.
    /// </summary>
    private Vector3 m_keysStartScale;
    private TextMeshProUGUI m_keysText;
    private GameObject m_hatchling;
    private Camera m_winCamera;

    private const float k_starScaleUpDuration = 1f;
    private const float k_starScaleDownDuration = 0.25f;
    private const float k_keyMoveDuration = 0.5f;
    private const float k_panelMoveDuration = 0.5f;
    private const float k_starAwardKeyDelay = 0.333f;
    private const float k_keyAwardDelay = 0.5f;
    private const float k_postAwardKeyDelay = 1f;
    private const float k_keyMoveTime = 0.4f;
    private const float k_keyCounterPunchTime = 0.3f;
    private const float k_keyCounterPunchScale = 1.1f;
    private const float k_keyCounterScaleTime = 0.25f;

    /// <summary>
    /// Passed with a .prefab extension to the high score table's Init, only on saga map levels.
    /// </summary>
    private const string k_leaderBoardElementPath
        = "LeaderboardUI/WinLeaderboardItem";

    /// <summary>
    /// Paths that start at WorldCanvas or OverlayCanvas are resolved with transform.Find from this
    /// object in InitUI.
    /// </summary>
    private const string k_levelNameLabel
        = "WorldCanvas/Canvas/UpperMeshGroup/UpperCeremony/LevelTitlePanel/LevelTextUI";
    private const string k_scoreLabel
        = "WorldCanvas/Canvas/UpperMeshGroup/UpperCeremony/ScorePanel/HighScoreText";
    private const string k_continueButton
        = "OverlayCanvas/LowerCeremony/LeaderboardCanvas/NextButton";
    /// <summary>
    /// Relative to the LowerCeremony group, not to this object.
    /// </summary>
    private const string k_rankingRosetteObject
        = "LeaderboardCanvas/FriendsList/TitlePanel";
    /// <summary>
    /// Searched by object name among the children rather than by path.
    /// </summary>
    private const string k_currentScorePanel = "ScorePanel";
    private const string k_currentLevelPanel = "LevelTitlePanel";
    private const string k_scoreBannerObject
        = "WorldCanvas/Canvas/UpperMeshGroup";
    private const string k_lowerPanelObject
        = "OverlayCanvas/LowerCeremony";
    private const string k_starPanelObject
        = "WorldCanvas/Canvas/UpperMeshGroup/UpperCeremony/StarKeysPanel";

    /// <summary>
    /// A digit 1 to 3 is appended to these in FindReferences, giving Star01 to Star03 and
    /// StarEmpty01 to StarEmpty03.
    /// </summary>
    private const string k_filledStarNamePrefix = "Star0";
    private const string k_emptyStarNamePrefix = "StarEmpty0";
    private const string k_shareButton = "ShareButton";
    private const string k_grindCollectedCardName = "GrindCollectedCard";
    private const string k_grindCollectedBackingName = "GrindCollectedBacking";
    private const string k_grindIconName = "GrindIcon";
    private const string k_currencyText = "GrindAmount";

    private const string k_hatchlingObjName = "Hatchling";
    private const string k_hatchlingHappyAnimName = "Happy";
    /// <summary>
    /// Found with GameObject.Find, so the lookup is scene-wide, not limited to this object's
    /// children.
    /// </summary>
    private const string k_keysRootObjName = "UIWinKeysRoot";
    private const string k_keyObjFilePath = "MysteryBox/Key";

    public static readonly string k_levelWinCamera = "WinCamera";
    
    /// <summary>
    /// Multiplier applied to each pooled key's prefab scale when it is created.
    /// </summary>
    private const float k_keyScalar = 1.5f;

    /// <summary>
    /// Star-fill progress for the running score count: m_rankLevels holds the rank thresholds,
    /// m_rankCounter the number of stars already filled, and m_nextRankScore the score that fills
    /// the next one.
    /// </summary>
    private int m_nextRankScore;
    private int[] m_rankLevels;
    private int m_rankCounter;

    private const string k_winCameraName = "WinCamera";

    /// <summary>
    /// Grabs the high score table early because Start uses it on saga map levels and InitUI reads
    /// its transform.
    /// </summary>
    public override void OnAwake()
    {
        m_highScoreTable = GetComponentInChildren<UIHighScoreTable>();
    }

    /// <summary>
    /// Setup order matters: level info and the key count come first, FindReferences must run before
    /// the key root is hidden, and INIT runs InitUI so the labels that Activate writes exist before
    /// Activate is called.
    /// </summary>
    void Start()
    {
        m_levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

        // Decided once here so the key pool can be sized; GetShouldHatchlingShow later reads the
        // same number.
        m_numHatchlingKeysToGive = DecideNumHatchlingKeys();
        m_hatchlingKeysArray = new Transform[m_numHatchlingKeysToGive];

        // Leaderboard rows are prepared only on saga map levels.
        if (m_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
        {
            m_highScoreTable.CalculateItemHeight();
            m_highScoreTable.Init(k_leaderBoardElementPath, ".prefab");
        }

        FindReferences();
        FrameUpperPanel();
        ChangeState(SequenceState.INIT);

        // Every key comes from this one prefab: hatchling keys first, then the three star keys,
        // all placed at the world origin until an award coroutine moves them.
        GameObject keyPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_keyObjFilePath, ".prefab");

        for ( int i = 0; i < m_hatchlingKeysArray.Length; i++)
        {
            m_hatchlingKeysArray[i] = Instantiate(keyPrefab, Vector3.zero, Quaternion.identity).transform;
            m_hatchlingKeysArray[i].localScale *= k_keyScalar;
        }
        for(int i = 0; i < m_starKeysArray.Length; i++)
        {
            m_starKeysArray[i] = Instantiate(keyPrefab, Vector3.zero, Quaternion.identity).transform;
            m_starKeysArray[i].localScale *= k_keyScalar;
        }

        // The key counter stays hidden until ShowKeyCounter.
        m_keysRootTransform.gameObject.SetActive(false);

        OnLoaded();
    }

    /// <summary>
    /// Looks up objects by name: the three filled and three empty stars under this object, the key
    /// counter root and its text anywhere in the scene, and the win camera that StarAwardKey uses
    /// to project stars to the screen.
    /// </summary>
    private void FindReferences()
    {
        for (var i = 0; i < 3; i++)
        {
            string filledStarName = k_filledStarNamePrefix + (i+1).ToString();
            var result = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, filledStarName);
            m_filledStars[i] = result.GetValue();

            string emptyStarName = k_emptyStarNamePrefix + (i+1).ToString();
            result = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, emptyStarName);
            m_emptyStars[i] = result.GetValue();
        }

        // The scale is forced to one here so that m_keysStartScale is a known value for the later
        // grow tweens.
        m_keysRootTransform = GameObject.Find(k_keysRootObjName).transform;
        m_keysRootTransform.localScale = Vector3.one;
        m_keysStartScale = m_keysRootTransform.localScale;

        m_keysText = m_keysRootTransform.GetComponentInChildren<TextMeshProUGUI>();

        m_winCamera = GameObject.Find(k_winCameraName).GetComponent<Camera>();
    }

    /// <summary>
    /// Score count state: StartSmoothCountScoreText sets it, and Update clears
    /// m_isSmoothCountingScore once the timer reaches the duration.
    /// </summary>
    private bool m_isSmoothCountingScore = false;
    private bool m_smoothCountStars = false;
    private int m_currentScore = 0;
    private int m_startScore = 0;
    private int m_targetScore = 0;
    private float m_smoothScoreTimer = 0f;
    private float m_smoothScoreDuration = 0f;
    private const float k_scoreTickTime = 0.7f;
    /// <summary>
    /// Called once when a count ends, then cleared so it cannot fire twice.
    /// </summary>
    private System.Action m_scoreCountCompleteAction = null;
    const float k_offScreenX = 0;
    const float k_showKeyDuration = 1.5f;

    /// <summary>
    /// Advances the score count each frame on the GAME time channel. Nothing happens while
    /// m_isSmoothCountingScore is false, and because OnLoaded deactivates the object, nothing runs
    /// before Activate.
    /// </summary>
    private void Update()
    {
        if(m_isSmoothCountingScore)
        {
            m_smoothScoreTimer += Time.getDeltaTime(Time.Channel.GAME);
            
            // Progress is the timer divided by the duration, eased between the start and target
            // scores and then rounded up with CeilToInt.
            m_currentScore = (int)Mathf.CeilToInt(EasingUtils.SmoothSmoothSmoothStep(m_startScore, m_targetScore, m_smoothScoreTimer / m_smoothScoreDuration));

            //Turn empty stars into filled stars.
            if(m_smoothCountStars)
            { 
                // While stars remain, the threshold is the next rank value. For the first star
                // only, a final score below the first threshold lowers it to that score, so the
                // first star still fills when the count ends. Example: thresholds 1000, 5000 and
                // 9000 with a score of 800 give the first star a threshold of 800, and no other
                // star fills.
                if ( m_rankCounter < m_rankLevels.Length )
                {
                    m_nextRankScore = m_rankLevels[m_rankCounter];
                    if( m_rankCounter == 0 && m_targetScore < m_rankLevels[0] )
                    {
                        m_nextRankScore = m_targetScore;
                    }
                }

                // At most one star fills per frame, and none on social challenge levels. The
                // filled star scales up elastically, its ScrollUVs effect turns on, the empty star
                // snaps to zero 0.2 s later, and a sound named Star plus the new star count plays.
                if (m_rankCounter < m_rankLevels.Length && m_currentScore >= m_nextRankScore && m_levelInfo.LevelType != LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL )
                {
                    // SetUpdate with true makes DOTween run this tween on unscaled time, so a
                    // changed game time scale does not slow it.
                    m_filledStars[m_rankCounter].DOScale(Vector3.one, k_starScaleUpDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutElastic);
                    m_filledStars[m_rankCounter].GetComponentInChildren<ScrollUVs>().enabled = true;
                    m_emptyStars[m_rankCounter].DOScale(Vector3.zero, 0f).SetDelay(0.2f);
                    m_rankCounter++;
                    AppSingleton<AudioSystem>.GetInstance().Play("Star" + m_rankCounter);
                }
            }

            // On the final frame the label snaps to the exact target, the loop sound started by
            // StartSmoothCountScoreText stops, and the completion action runs and is then cleared.
            if ( m_smoothScoreTimer >= m_smoothScoreDuration)
            {
                m_isSmoothCountingScore = false;
                m_smoothCountStars = false;
                m_currentScore = m_targetScore;

                AppSingleton<AudioSystem>.GetInstance().Stop("ScoreCountLoop");

                if (m_scoreCountCompleteAction != null)
                {
                    m_scoreCountCompleteAction();
                    m_scoreCountCompleteAction = null;
                }
            }
            
            // N0 adds group separators for the current culture; for example 12345 shows as 12,345
            // under an English culture.
            m_scoreLabel.text = string.Format("{0:N0}", m_currentScore); 
        }
    }

    void OnLoaded()
    {
        //This prevents the highscore up prompt from flashing up during the loading scene
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the child camera so the world-space canvas fills the screen width. The distance
    /// follows from the panel's half width and half the horizontal field of view, then the camera
    /// drops so that its top view edge lines up with the panel's top.
    /// </summary>
    private void FrameUpperPanel()
    {
        // the panel is carefully designed to be 1280x720 pixels at a depths that allows it to be
        // used with the game camera. Zoom in or out until it frames the screen
        var camera = GetComponentInChildren<Camera>();
        var panel = transform.FindChild("WorldCanvas/Canvas");

        transform.localPosition = Vector3.zero;
        camera.transform.localPosition = Vector3.zero;
        float width = panel.GetComponent<BoxCollider>().bounds.size.x;
        float angle = camera.GetHorizontalFieldOfView() * 0.5f;
        angle *= Mathf.Deg2Rad;
        float halfWidth = 0.5f * width;
        // Example: a panel 12.8 units wide with a 90 degree horizontal field of view gives a half
        // angle of 45 degrees and tan 1, so the camera sits 6.4 units back.
        float cameraD = halfWidth / Mathf.Tan(angle);

        angle = camera.fieldOfView * 0.5f;
        angle *= Mathf.Deg2Rad;

        float height = panel.GetComponent<BoxCollider>().bounds.size.y;
        float h2 = cameraD * Mathf.Tan(angle);
        float hDiff = h2 - height * 0.5f;
        // At that distance the view reaches h2 above and below the camera; moving down by h2 minus
        // half the panel height puts the top view edge at half the panel height above the rig
        // origin. Example: a distance of 6.4 and a 60 degree vertical field of view give h2 of
        // about 3.69, and a 7.2-unit panel then gives hDiff of about 0.09.
        camera.transform.localPosition = new Vector3(0, -hDiff, -cameraD);
    }

    /// <summary>
    /// Entry point once the level is won: shows the object that OnLoaded hid and starts the
    /// ceremony. InitUI must already have run through Start.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
        ChangeState(SequenceState.ACTIVATE);
    }

    /// <summary>
    /// Finds the ceremony widgets and shrinks the continue button, score banner, leaderboard title
    /// and table to zero so that later steps can grow them in.
    /// </summary>
    private void InitUI()
    {
        m_continueButton = this.transform.Find(k_continueButton);
        m_continueButton.localScale = Vector3.zero;
        m_continueButtonAttnSeeker = m_continueButton.GetComponent<UIAttentionSeeker>();

        m_levelLabel = transform.Find(k_levelNameLabel).GetComponent<TMP_Text>();
        m_scoreLabel = transform.Find(k_scoreLabel).GetComponent<TMP_Text>();

        m_upperGroup = transform.Find(k_scoreBannerObject);
        m_upperGroup.localScale = Vector3.zero;

        m_lowerGroup = transform.Find(k_lowerPanelObject).GetComponent<RectTransform>();
        m_leaderBoardTitlePanel
            = m_lowerGroup.FindChild(k_rankingRosetteObject)
            .GetComponent<RectTransform>();
        m_leaderBoardTitlePanel.localScale = Vector3.zero;
        m_highScorePanel = m_highScoreTable.transform;
        m_highScorePanel.localScale = Vector3.zero;

        m_starPanel = transform.Find(k_starPanelObject).GetComponent<RectTransform>();
        m_scorePanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_currentScorePanel).GetValueOrDefault(null);
        m_levelTitlePanel = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, k_currentLevelPanel).GetValueOrDefault(null);

        //Disable stars UI for social challenges
        if( m_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL )
        {
            m_starPanel.gameObject.SetActive(false);
            m_highScorePanel.gameObject.SetActive(false);
            // The score panel is kept but shrunk on social levels, because OnShowScore grows it
            // back during the score count.
            m_scorePanel.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Sends a key from each star earned this time, meaning rank indices from the previous best up
    /// to the current rank minus one, to the counter. The key drawn on each star flies toward the
    /// star panel and shrinks, while a pooled key flies from the star's screen position to the
    /// counter. Only the last star's coroutine carries a completion, which shrinks the star panel
    /// and then hands on to AwardHatchlingKeys.
    /// </summary>
    private void AwardKeys(int in_thisRank, int in_highestRank)
    {
        // Reset so that the coroutines take pool slots starting from the first.
        m_numStarKeysGiven = 0;
        m_numHatchlingKeysGiven = 0;

        // Delays use the absolute index i, not i minus the previous best. Example: a previous best
        // of 1 and a current rank of 3 give stars 1 and 2, with delays of about 0.333 s and 0.666
        // s.
        for (int i = in_highestRank; i < in_thisRank; i++)
        {
            Transform star = m_filledStars[i];
            if ( star != null )
            { 
            Transform key = star.FindChild("Key0" + (i+1));
            Vector3 targetPos = m_starPanel.position + new Vector3(0f, 1f, 0f);

            key.DOMove(targetPos, k_keyMoveDuration);
            key.DOScale(Vector3.zero, k_keyMoveDuration);
            }

            if (i == in_thisRank - 1)
            {
                StartCoroutine(StarAwardKey(star, () => 
                {
                    m_starPanel.DOScale(0f, 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutElastic).OnComplete(() => 
                    {
                        AwardHatchlingKeys();
                    });
                }, i*k_starAwardKeyDelay));
            }
            else
            {
                StartCoroutine(StarAwardKey(star, null, i*k_starAwardKeyDelay));
            }
        }
    }

    /// <summary>
    /// Hatchling keys appear only when the HATCHLINGS reward is unlocked and a random roll from 0
    /// to 1 is at or below the configured probability; a probability of 0.25, for example, passes
    /// roughly one time in four. The count then comes from the economy metadata, and otherwise it
    /// is zero.
    /// </summary>
    private int DecideNumHatchlingKeys()
    {
        if (AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked(DigimarcStateSystem.DigimarcReward.HATCHLINGS)
            && Random.Range(0f, 1f) <= GeneralEconomyMetadata.GetHatchlingAppearanceProbability())
        {
            return GeneralEconomyMetadata.GetNumOfHatchlingKeys();
        }

        return 0;
    }

    /// <summary>
    /// True only when hatchling keys were rolled in Start and the current rank is above the best
    /// rank recorded for the level, meaning at least one new star.
    /// </summary>
    public bool GetShouldHatchlingShow()
    {
        return m_numHatchlingKeysToGive > 0 && (SceneSingleton<LevelScoreSystem>.GetInstance().GetCurrentRank() - AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_levelInfo)) > 0;
    }

    /// <summary>
    /// With hatchling keys, this finds the Hatchling object, plays its happy animation and starts
    /// one coroutine per key, each 0.5 s after the one before. Only the last coroutine moves on to
    /// SHOW_MYSTERYBOX, 1 s after its key lands. Example: three keys start at 0, 0.5 and 1 s, the
    /// last lands at 1.4 s, and the mystery box follows at 2.4 s. Without hatchling keys, the
    /// mystery box follows at once.
    /// </summary>
    private void AwardHatchlingKeys()
    {
        if (GetShouldHatchlingShow())
        {
            GrabHatchlingRefs();
            PlayHatchlingHappyAnim();

            for (int i = 0; i < m_numHatchlingKeysToGive; ++i)
            {
                if (i == m_numHatchlingKeysToGive - 1)
                {
                    StartCoroutine(HatchlingAwardKey(i * k_keyAwardDelay, () => 
                    {
                        ChangeState(SequenceState.SHOW_MYSTERYBOX);
                    }));
                }
                else
                {
                    StartCoroutine(HatchlingAwardKey(i * k_keyAwardDelay, null));
                }
            }
        }
        else
        {
            ChangeState(SequenceState.SHOW_MYSTERYBOX);
        }
    }

    /// <summary>
    /// Shrinks the newly earned stars with an elastic ease and schedules in_onComplete for when the
    /// shrink duration ends.
    /// </summary>
    private void RemoveStars(int in_thisRank, int in_highestRank, System.Action in_onComplete)
    {
        for (int i = in_highestRank; i < in_thisRank; i++)
        {
            Transform star = m_filledStars[i];
            if (star != null)
            {
                star.DOScale(0f, k_starScaleDownDuration).SetEase(Ease.OutElastic);

            }
        }

        StartCoroutine(CoroutineUtils.Schedule(k_starScaleDownDuration, in_onComplete));
    }

    /// <summary>
    /// Starts the key reveal: the star panel returns to full scale and a larger anchor area while
    /// the score panel shrinks away, and each newly earned star turns 180 degrees about its local Y
    /// axis, 0.5 s after the previous one. The lambdas share the count of finished turns, so
    /// AWARD_KEYS starts when that count reaches the number of ranks gained. Example: a previous
    /// best of 1 and a rank of 3 give turns starting at 0 and 0.5 s, each lasting 1.5 s, so
    /// AWARD_KEYS follows at 2 s.
    /// </summary>
    private void ShowKeys(int in_thisRank, int in_highestRank)
    {
        Vector3 targetAngle = new Vector3(0f, 180f, 0f);
        
        float delay = 0f;

        int completedCounter = 0;
        int toBeAwarded = in_thisRank - in_highestRank;

        m_starPanel.DOAnchorMin(new Vector2(0f, 0.2f), 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_starPanel.DOAnchorMax(new Vector2(1f, 0.875f), 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_starPanel.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);

        m_scorePanel.DOScale(0f, 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.InBounce);

        for (int i = in_highestRank; i < in_thisRank; i++)
        {
            Transform star = m_filledStars[i];
            if (star != null)
            {
                // LocalAxisAdd adds 180 degrees to the current local rotation rather than setting
                // an absolute angle.
                star.DOLocalRotate(targetAngle, k_showKeyDuration, RotateMode.LocalAxisAdd)
                    .SetEase(Ease.InOutElastic, 2f)
                    .SetDelay(delay)
                    .OnComplete(()=>
                    {
                        ++completedCounter;
                        if ( completedCounter >= toBeAwarded )
                        {
                            ChangeState(SequenceState.AWARD_KEYS);
                        }
                    })
                    .OnStart(()=>
                    {
                        // OnStart fires once the tween's delay has passed, so each Keys sound
                        // follows its own star's turn.
                        AppSingleton<AudioSystem>.GetInstance().PlayDelayed("Keys", 0.75f);
                    });
                
                delay += 0.5f;
            }
        }

    }

    
    /// <summary>
    /// Clears away the rank step. DOKill stops any grow tween still running on the continue button,
    /// table or leaderboard title before they shrink, so the two tweens do not fight. The level
    /// title then shrinks. Coins collected in the level are shown only if staging storage holds any
    /// grind currency; either way SHOW_XP follows.
    /// </summary>
    private void OnShowCoins()
    {
        m_continueButton.DOKill();
        m_continueButtonAttnSeeker.Stop();
        m_continueButton.DOScale(0f, 0.2f).SetUpdate(UpdateType.Normal, true);

        m_highScorePanel.DOKill();
        m_highScorePanel.DOScale(0f, 0.2f).SetUpdate(UpdateType.Normal, true);

        m_leaderBoardTitlePanel.DOKill();
        m_leaderBoardTitlePanel.DOScale(0f, 0.2f).SetUpdate(UpdateType.Normal, true);

        m_levelTitlePanel.transform.DOScale(0f, 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);

        bool showGrindReward = false;

        

        if (SceneSingleton<StagingInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.GRIND_CURRENCY) > 0)
        {
            showGrindReward = true;
        }

        if (showGrindReward)
        {
            ShowCoinsCollected(()=>
            {
                ChangeState(SequenceState.SHOW_XP);
            });
        }
        else
        {
            ChangeState(SequenceState.SHOW_XP);
        }
    }

    /// <summary>
    /// Reads the best recorded rank before the XP panel runs, then syncs the staging inventory.
    /// When the XP panel reports done, a rank no higher than that best, or a social level, ends the
    /// ceremony with a scene change; otherwise SHOW_KEYS starts.
    /// </summary>
    private void OnShowXp()
    {
        UIBirdXpPanelController uiBirdXpPanelController = SceneSingleton<UIBirdXpPanelController>.GetInstance();
        int highestRank = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_levelInfo);
        SceneSingleton<StagingInventory>.GetInstance().SyncInventory();

        System.Action _nextStateToExecute = () => 
        {
            if (SceneSingleton<LevelScoreSystem>.GetInstance().GetCurrentRank() <= highestRank || (m_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL))
            {
                GoToNextScene();
            }
            else
            {
                ChangeState(SequenceState.SHOW_KEYS);
            }
        };

        // XP layout: the score panel moves into a lower band of anchors, and the star panel moves
        // up and shrinks to 0.6. ShowKeys later restores the star panel to full scale.
        m_scorePanel.DOAnchorMin(new Vector2(0f, 0.25f), k_panelMoveDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_scorePanel.DOAnchorMax(new Vector2(1f, 0.5f), k_panelMoveDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_starPanel.DOAnchorMin(new Vector2(0f, 0.3f), k_panelMoveDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_starPanel.DOAnchorMax(new Vector2(1f, 0.975f), k_panelMoveDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);
        m_starPanel.DOScale(new Vector3(0.6f, 0.6f, 0.6f), k_panelMoveDuration).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBounce);

        uiBirdXpPanelController.ShowXpPanel(SceneSingleton<LevelScoreSystem>.GetInstance().Score, _nextStateToExecute);

    }

    /// <summary>
    /// Hides the continue button and replaces the win cutscene with the mystery box cutscene;
    /// OnNextPressed ignores presses in this state.
    /// </summary>
    private void OnShowMysteryBox()
    {
        m_continueButton.DOScale(0f, 0.2f).SetUpdate(UpdateType.Normal, true);

        SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.WIN_SEQUENCE);
        SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.MYSTERY_BOX_SEQUENCE);
    }

    /// <summary>
    /// Counts the score up from 0 to the level score over 0.7 s, filling stars as it goes, and
    /// queues the next state for when the count ends. That state is SHOW_COINS on social levels,
    /// where the continue button and score banner grow in first, and SHOW_RANK otherwise. The
    /// count, and so the next state, starts only when the level has rank values.
    /// </summary>
    private void OnShowScore()
    {
        System.Action _nextStateToExecute = ()=>{};

        if( m_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
        {
            m_continueButton.DOScale(1f, 0.5f).SetEase(Ease.OutElastic, 1.2f)
                .OnComplete(()=>
                {
                    m_continueButtonAttnSeeker.Play();
                });

            // Scale the banner with score tick
            DOTween.To((x) => m_scorePanel.localScale = Vector3.one * x, 0, k_socialScoreScale, k_socialScoreScaleTime);

            _nextStateToExecute = ()=>
            {
                ChangeState(SequenceState.SHOW_COINS);
            };
        }
        else
        {
            _nextStateToExecute = ()=>
            {
                ChangeState(SequenceState.SHOW_RANK);
            };
        }
        
        int[] rankValues = SceneSingleton<LevelScoreSystem>.GetInstance().GetRankValues();

        if (rankValues.Length > 0)
        {
            StartSmoothCountScoreText(0, SceneSingleton<LevelScoreSystem>.GetInstance().Score, k_scoreTickTime, true, _nextStateToExecute);
        }
    }

    /// <summary>
    /// Submits the score to the leaderboard, fills the table and grows it in, then its title, and
    /// grows the continue button, whose attention effect starts once it is fully shown. Full users
    /// on non-social levels also get a gift spawned at the last launched bird and handed to its
    /// ShowGiftWaiting.
    /// </summary>
    private void OnShowRank()
    {
        AppSingleton<LeaderboardSystem>.GetInstance().Submit(m_levelInfo, SceneSingleton<LevelScoreSystem>.GetInstance().Score);
        m_highScoreTable.SetupLeaderboardDisplay(SceneLoadSystem.GetCurrentSceneName());
        
        m_highScorePanel.DOScale(1f, 0.5f).SetEase(Ease.OutElastic, 1.2f)
            .OnComplete(()=>
            {
                m_leaderBoardTitlePanel.DOScale(1f, 0.5f).SetEase(Ease.OutElastic, 1.2f);
            });
        m_continueButton.DOScale(1f, 0.5f).SetEase(Ease.OutElastic, 1.2f)
            .OnComplete(()=>
            {
                m_continueButtonAttnSeeker.Play();
            });

        if (m_levelInfo.LevelType != LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL
            && AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER )
        {
            //Bird creation for greeting
            Maybe<GameObject> bird = SceneSingleton<LauncherSystem>.GetInstance().GetLastUsedLaunchable();
            if (bird.HasValue())
            {
                m_bird = bird.GetValue();

                m_giftObj = Instantiate(m_giftPrefab, m_bird.transform.position, m_bird.transform.rotation);
                m_birdViewController = m_bird.GetComponent<BirdViewController>();
                m_birdViewController.ShowGiftWaiting(m_giftObj);
            }
        }
    }
    /// <summary>
    /// The single place where steps start: it records the state first so that OnNextPressed sees
    /// it, then runs that step's entry work. Some cases call ChangeState again, so one call can
    /// pass through several states, as SHOW_GIFTING does into SHOW_COINS.
    /// </summary>
    private void ChangeState(SequenceState in_state)
    {
        m_state = in_state;
        switch (m_state)
        {
            case SequenceState.INIT:
                InitUI();
                break;

            case SequenceState.ACTIVATE:
                // The score shows 0 until the count starts, and SHOW_SCORE begins only once the
                // upper group has finished growing in.
                m_scoreLabel.text = "0";
                m_levelLabel.text = AppSingleton<LocalisationSystem>.GetInstance().GetLevelNumText(m_levelInfo.ProgressNumber);
                m_upperGroup.DOScale(1f, 0.5f).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutElastic, 1.2f)
                    .OnComplete(()=>
                    {
                        ChangeState(SequenceState.SHOW_SCORE);
                    });
                SceneSingleton<TurnsIndicatorController>.GetInstance().Hide();
                SceneSingleton<FingerSystem>.GetInstance().HideAimGuide();
                break;

            case SequenceState.SHOW_SCORE:
                OnShowScore();
                break;

            case SequenceState.SHOW_RANK:
                OnShowRank();
                break;

            case SequenceState.SHOW_GIFTING:
                ChangeState(SequenceState.SHOW_COINS);
                break;

            case SequenceState.SHOW_COINS:
                OnShowCoins();
                break;

            case SequenceState.SHOW_XP:
                OnShowXp();
                break;

            case SequenceState.SHOW_KEYS:
                // Both calls compare the current rank with the best recorded rank: ShowKeys
                // reveals the stars between them, and ShowKeyCounter resets the counter to 0.
                var highestRank = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_levelInfo);
                ShowKeys(SceneSingleton<LevelScoreSystem>.GetInstance().GetCurrentRank(), highestRank);
                ShowKeyCounter();
                break;

            case SequenceState.AWARD_KEYS:
                AwardKeys(SceneSingleton<LevelScoreSystem>.GetInstance().GetCurrentRank(), AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_levelInfo));
                break;

            case SequenceState.SHOW_MYSTERYBOX:
                // Level-complete analytics send the level number, name and island, plus the keys
                // counted during this ceremony.
                AppSingleton<AnalyticsEventSystem>.GetInstance()
                    .CreateData(AnalyticMicroEvents.LEVEL_COMPLETE,
                                m_levelInfo.ProgressNumber.ToString(),
                                m_levelInfo.LevelName,
                                m_levelInfo.IslandName,
                                m_currentKeyAmount.ToString());
                
                // The counter shrinks before it is deactivated, so it animates out rather than
                // vanishing.
                m_keysRootTransform.DOScale(Vector3.zero, k_keyCounterScaleTime).OnComplete(()=>
                {
                    m_keysRootTransform.gameObject.SetActive(false);
                });
                OnShowMysteryBox();
                break;
        }
    }

    /// <summary>
    /// Scene-wide lookup by name, made just before the hatchling animation needs it.
    /// </summary>
    private void GrabHatchlingRefs()
    {
        m_hatchling = GameObject.Find(k_hatchlingObjName);
    }

    private void PlayHatchlingHappyAnim()
    {
        Animator hatchlingAnim = m_hatchling.GetComponent<Animator>();
        hatchlingAnim.Play(k_hatchlingHappyAnimName);
        AppSingleton<AudioSystem>.GetInstance().Play("ChickCollected");
    }

    /// <summary>
    /// Grows the key counter from zero scale to its start scale and resets the count to 0 for this
    /// ceremony.
    /// </summary>
    private void ShowKeyCounter()
    {
        m_keysRootTransform.gameObject.SetActive(true);
        m_keysRootTransform.localScale = Vector3.zero;
        m_keysRootTransform.DOScale(m_keysStartScale, k_keyCounterScaleTime);

        m_currentKeyAmount = 0;
        m_keysText.text = m_currentKeyAmount.ToString();
    }

    /// <summary>
    /// Waits for its delay, takes the next hatchling key from the pool, and flies it from the
    /// hatchling's screen position, taken from the main camera, to the counter. On landing, the
    /// counter and the player inventory each go up by one and the key is unparented and hidden. A
    /// completion, given only to the last key, runs k_postAwardKeyDelay later.
    /// </summary>
    private IEnumerator HatchlingAwardKey(float in_delay, System.Action in_onComplete)
    {
        yield return new WaitForSeconds(in_delay);

        Transform keySprite = m_hatchlingKeysArray[m_numHatchlingKeysGiven];
        ++m_numHatchlingKeysGiven;

        keySprite.gameObject.SetActive(true);
        keySprite.SetParent(m_keysRootTransform.parent);
        // The key sits under the counter root's parent and is placed at the hatchling's
        // screen-pixel coordinates before it moves to the counter root.
        keySprite.position = Camera.main.WorldToScreenPoint(m_hatchling.transform.position);

        AppSingleton<AudioSystem>.GetInstance().Play("Star1");

        keySprite.DOMove(m_keysRootTransform.position, k_keyMoveTime).OnComplete(() =>
        {
            IncreaseKeyCounter(1);
            keySprite.SetParent(null);
            keySprite.gameObject.SetActive(false);

            if (in_onComplete != null)
            {
                StartCoroutine(CoroutineUtils.Schedule(k_postAwardKeyDelay, in_onComplete));
            }
        });
    }

    /// <summary>
    /// The same flight as HatchlingAwardKey, but starting from a star projected with the win
    /// camera. The star's position is read before the wait, so if the star moves during the delay,
    /// the start point does not change. The completion runs as soon as the key lands.
    /// </summary>
    private IEnumerator StarAwardKey(Transform in_starTransform, System.Action in_onComplete, float in_delay)
    {
        Vector3 starPos = in_starTransform.position;

        yield return new WaitForSeconds(in_delay);

        Transform keySprite = m_starKeysArray[m_numStarKeysGiven];
        ++m_numStarKeysGiven;

        keySprite.gameObject.SetActive(true);
        keySprite.SetParent(m_keysRootTransform.parent);
        keySprite.position = m_winCamera.WorldToScreenPoint(starPos);

        keySprite.DOMove(m_keysRootTransform.position, k_keyMoveTime).OnComplete(() =>
        {
            IncreaseKeyCounter(1);
            keySprite.SetParent(null);
            keySprite.gameObject.SetActive(false);

            if (in_onComplete != null)
            {
                in_onComplete();
            }
        });
    }



    /// <summary>
    /// Each landed key goes straight into the player inventory as well as the on-screen count. The
    /// punch runs only when no tween is on the counter root, so keys landing close together do not
    /// stack punches or cut into the grow-in; the punch size is 1.1 times the root's current scale.
    /// </summary>
    private void IncreaseKeyCounter(int in_amount)
    {
        m_currentKeyAmount += in_amount;
        m_keysText.text = m_currentKeyAmount.ToString(); 
        AppSingleton<PlayerInventory>.GetInstance().AddItem(InventoryItemType.KEYS, in_amount, true); 

        if(!DOTween.IsTweening(m_keysRootTransform))
        {
            m_keysRootTransform.DOPunchScale(m_keysRootTransform.localScale * k_keyCounterPunchScale, k_keyCounterPunchTime);
        }
    }

    /// <summary>
    /// Rewrites the level number label from localisation.
    /// </summary>
    void RefreshText()
    {
        m_levelLabel.text = AppSingleton<LocalisationSystem>.GetInstance().GetLevelNumText(m_levelInfo.ProgressNumber);
    }

    /// <summary>
    /// Removes all grind currency from staging storage, syncs the staging inventory, and plays the
    /// currency ceremony for that amount without tweens. The two earlier callbacks are empty, and
    /// in_onComplete is passed as the last one.
    /// </summary>
    private void ShowCoinsCollected(System.Action in_onComplete)
    {
        int amountToCollect = 0;
        amountToCollect = SceneSingleton<StagingInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.GRIND_CURRENCY);
        SceneSingleton<StagingInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.GRIND_CURRENCY, amountToCollect);
        SceneSingleton<StagingInventory>.GetInstance().SyncInventory();

        SceneSingleton<CurrencyCeremonyUIController>.GetInstance().InformIncomingGrind(amountToCollect);
        SceneSingleton<CurrencyCeremonyUIController>.GetInstance().PlayAwardGrindNoTweens(amountToCollect, Vector3.zero, ()=>{}, ()=>{}, in_onComplete);
    }

    /// <summary>
    /// Sends the waiting gift once: m_isGifting blocks repeat presses until the bird's send
    /// animation reports back, and nothing happens if no gift was spawned in OnShowRank.
    /// </summary>
    public void OnGiftingPressed()
    {
        if (!m_isGifting && m_giftObj != null && m_birdViewController != null)
        {
            m_isGifting = true;
            m_birdViewController.ShowSendingGift(m_giftObj, () =>
            {
                m_isGifting = false;
            });
        }
    }

    /// <summary>
    /// Continue button handler; it always plays the button sound and then acts by step. SHOW_SCORE
    /// leaves for the next scene, SHOW_COINS skips to SHOW_XP, either key step jumps to the mystery
    /// box, and SHOW_RANK moves on through SHOW_GIFTING. In any other state, a press only plays the
    /// sound.
    /// </summary>
    public void OnNextPressed()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("ContinueButton");
        switch (m_state)
        {
            case SequenceState.SHOW_SCORE:
                GoToNextScene();
                break;

            case SequenceState.SHOW_COINS:
                ChangeState(SequenceState.SHOW_XP);
                break;

            case SequenceState.SHOW_KEYS:
            case SequenceState.AWARD_KEYS:
                ChangeState(SequenceState.SHOW_MYSTERYBOX);
                break;

            case SequenceState.SHOW_RANK:
                ChangeState(SequenceState.SHOW_GIFTING);
                break;
        }
    }

    /// <summary>
    /// Ends the ceremony: stops the win cutscene, then loads the map for ordinary levels, or the
    /// social challenge screen and its music for social levels.
    /// </summary>
    private void GoToNextScene()
    {
        SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.WIN_SEQUENCE);

        if (m_levelInfo.LevelType != LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
        {
            AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
        }
        else
        {
            AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.SOCIAL_CHALLENGE_UI);
            AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack("SocialMusic", 2f, 0.5f);
        }
    }

    /// <summary>
    /// Starts a score count that Update runs. With in_executePrevComplete, a pending completion
    /// from an earlier count runs first, and in_onComplete then replaces it. When counting stars,
    /// rank values are re-read and filling starts again from the first star.
    /// </summary>
    public void StartSmoothCountScoreText(int in_startVal, int in_targetVal, float in_duration, bool in_countStars = false, System.Action in_onComplete = null, bool in_executePrevComplete = false)
    {
        if(in_executePrevComplete && m_scoreCountCompleteAction != null)
        {
            m_scoreCountCompleteAction();
        }

        m_isSmoothCountingScore = true;
        m_startScore = in_startVal;
        m_currentScore = in_startVal;
        m_targetScore = in_targetVal;
        m_smoothScoreTimer = 0f;
        m_smoothScoreDuration = in_duration;
        m_smoothCountStars = in_countStars;

        if (m_smoothCountStars)
        {
            m_nextRankScore = 0; //Important to reset this so we can do multiple ticks.
            m_rankLevels = SceneSingleton<LevelScoreSystem>.GetInstance().GetRankValues();
            m_rankCounter = 0;
        }

        m_scoreCountCompleteAction = in_onComplete;

        // Started here and stopped by Update when the count ends.
        AppSingleton<AudioSystem>.GetInstance().Play("ScoreCountLoop");
    }
}
