// The social challenge's screen in the start (the UISocialChallenge scene that the Map's social button loads): its
// systems, the objects that the code finds by name, their inspector settings, and the player's part in it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class SocialChallengeScene
{
    /// <summary>The scene's systems, one GameObject a line.</summary>
    public static readonly string[] k_systems = { "TimeScaleSystem", "InputSystem", "PopupManager", "HighlightingSystem" };

    private static readonly string[] k_marker = { " NameText Text", " ScoreText TextMeshProUGUI", " AvatarBacking Image Button", "  AvatarImage Image", " InviteButton Image Button",
                                                  " GiftButton Image Button", " RankText TextMeshProUGUI", " TextPanel", " ScoreParticles ParticleSystem" };

    /// <summary>
    /// The scene's objects that the code finds by name (see Program.k_sceneObjects), under one root so that all are in
    /// place when the first of them wakes; the mystery box system shares its object with the board's UI, which it sets up.
    /// </summary>
    public static readonly string[] k_objects = new[]
    {
        "SocialChallenge", " MainCamera#MainCamera Camera", " InfoPanelExplosion", " MysteryBox_Position_Markers Animator MysteryBoxGridController", "  MysteryBox_PositionMarker_1", "  MysteryBox_PositionMarker_2", "  MysteryBox_PositionMarker_3",
        " SocialCanvas Canvas BlurImageController", "  Blur RawImage",
        "  UISocialChallenge UISocialChallengeController", "   InfoPanel", "    RibbonImage Image UISpriteSetter", "    SocialChallengeTitleText TextMeshProUGUI", "    SocialChallengeCountText TextMeshProUGUI",
        "    TimerPanel", "     TimeRemainingText TextMeshProUGUI", "   PlayButton Image Button", "    PlayText TextMeshProUGUI", "    PremiumImage Image", "    CostText TextMeshProUGUI",
        "   VideoButton Image Button", "   MapButton Image Button", "   DebugOptions", "   PremiumHUDBar CanvasGroup",
        "   InviteList UIInviteListController", "    Scroll UIRectScrollController UIScrollPopulator", "     Content", "    FacebookLogin", "    NoFriendsText TextMeshProUGUI",
        "  ProgressPanel", "   TargetScoreProgressBar UISocialChallengeProgressBar", "    Fill Image", "    FloatingScoreText TextMeshProUGUI", "    TargetScoreText TextMeshProUGUI", "    CurrentScoreText TextMeshProUGUI",
        "    ProgressGodRay GodRay", "     Clockwise Image", "     AntiClockwise Image", "    ProgressBarParticles ParticleSystem", "    CurrentScoreMarker", "   ProgressExplosion",
        "  ChallengeOutcomePanel UIChallengeOutcomePanelController", "   TitleText TextMeshPro", "   OutcomeMessageText TextMeshPro", "   OutcomeImage Image UISpriteSetter", "   NextButton Image Button",
        "  SocialXPPanel UISocialXPPanelController", "   ScoreText TextMeshPro", "   NameText Text", "   LastPlayedText TextMeshPro", "   ChallengeTitleText TextMeshPro", "   AvatarImage Image",
        "   SocialXPProgressBar UISocialRankProgressBar", "    Fill Image", "    XPText TextMeshPro", "    RankText TextMeshPro",
        "   RewardsPanel UIRewardPanelController", "    RewardContentPanel UIScrollPopulator", "     Content", "   CloseButton Image Button",
        " MysteryBox", "  ParticleEffects", "   ShowKeysEffect",
        "  MysteryBoxUI Canvas MysteryBoxUIController SocialChallengeMysteryBoxSystem", "   KeyPool PoolsManagerPool", "   PremiumHUDBar", "   EnergyHUDBar", "   KeysRoot", "    CurrentKeysRoot", "     CurrentKeysPanel", "      CurrentKeysIcon",
        "      CurrentKeyAmount TextMeshProUGUI", "    GodRay", "    BuyKeysRoot", "     BuyKeysMainPanel Image Button", "      BuyCost TextMeshProUGUI", "     BuyKeysSidePanelRoot", "      KeyAwardAmount TextMeshProUGUI",
        "   CollectRewardsRoot", "    CollectRewardsText TextMeshProUGUI",
        // The boxes' power-up prizes fly to the power-up bar, their coins through the coin ceremony, as on the Map.
        " PowerupCanvas Canvas", "  UIPowerupSelectionController UIPowerupSelectionController", "   HorizontalScrollList UIScrollPopulator", "    Content",
        "  UIPowerupPurchasePanelController UIPowerupPurchasePanelController", "   MainPanel", "    TitleBacking", "     TitleLabel TextMeshProUGUI UILocalisedTextSetter",
        "    PackImage Image UISpriteSetter", "    GetButton Image Button UIAttentionSeeker", "    DescriptionLabel TextMeshProUGUI UILocalisedTextSetter", "    PackSizeLabel TextMeshProUGUI",
        "    PriceBacking", "     PriceLabel TextMeshProUGUI InlineGraphicManager", "    CloseButton Image Button", "    PriceFlash Image",
    }.Concat(MysteryBoxBoard.k_currencyCeremony.Select(l => " " + l)).Concat(new[] { " SocialPlayerCanvases" }).Concat(Enumerable.Range(1, 5).SelectMany(i => new[] { "  SocialPlayer" + i + " UISocialPlayerMarkerController" }.Concat(k_marker.Select(l => "  " + l)))).ToArray();

    /// <summary>The prefabs that the scene loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "SocialChallenge/InviteFriendButton", new[] { "InviteFriendButton UISocialInviteController", " RankText TextMeshProUGUI", " NameText Text", " LastPlayedText TextMeshProUGUI",
                                                        " InviteButton Image Button", " AvatarImage Image" } },
        { "SocialChallenge/RewardIcon", new[] { "RewardIcon Image UISpriteSetter UIRewardIconController", " CountImage Image", "  CountText TextMeshProUGUI" } },
        // The challenge's levels' boxes are the board's boxes.
        { "MysteryBox/MysteryBox_SocialChallengeLevels", MysteryBoxBoard.k_prefabs["MysteryBox/MysteryBox_BirdIsland"] },
    };

    /// <summary>The settings that the scene gives these components in the inspector: the buttons' handlers.</summary>
    public static void Inspect(Component in_component)
    {
        // The screen's camera looks at the box grid from in front.
        if (in_component is Camera camera && camera.transform.parent?.name == "SocialChallenge")
        {
            camera.transform.localPosition = new Vector3(0, 0, -10);
            camera.transform.localRotation = Quaternion.identity;
        }
        // The key explosion's name holds spaces, which the table cannot write.
        if (in_component is SocialChallengeMysteryBoxSystem) new GameObject("CFXM4 Sparks Pow");
        if (in_component is UISpriteSetter sprite && sprite.name == "RewardIcon")
        {
            sprite.m_atlasFilePath = "InventoryUI/InventoryUI";
        }
        // The team's score flies to the progress bar's current score.
        if (in_component is TMPro.TMP_Text text && text.name == "CurrentScoreText" && text.transform.parent.GetComponent<UISocialChallengeProgressBar>() != null)
        {
            text.transform.parent.GetComponent<UISocialChallengeProgressBar>().m_text = text;
        }
        // A challenge level's score HUD holds the rank bar that it hides.
        if (in_component is UIScoreHUD && LevelsListSystem.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName())?.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
        {
            new GameObject("RankProgressBar", typeof(UIRankProgressBar)).transform.SetParent(in_component.transform, false);
        }
        if (in_component is Button next && next.name == "NextButton" && next.transform.parent.GetComponent<UIChallengeOutcomePanelController>() != null)
        {
            next.onClick.AddListener(() => next.GetComponentInParent<UIChallengeOutcomePanelController>().OnClickNextButton());
        }
        if (in_component is Button gift && gift.name == "GiftButton")
        {
            gift.onClick.AddListener(() => gift.GetComponentInParent<UISocialPlayerMarkerController>().OnClickGiftButton());
        }
        if (in_component is Button button && button.transform.parent.GetComponent<UISocialChallengeController>() != null)
        {
            switch (button.name)
            {
                case "PlayButton":
                    button.onClick.AddListener(() => button.GetComponentInParent<UISocialChallengeController>().OnClickPlaySocialChallenge());
                    break;
                case "MapButton":
                    button.onClick.AddListener(() => button.GetComponentInParent<UISocialChallengeController>().OnClickMapButton());
                    break;
            }
        }
    }

    private static int s_wait;
    private static bool s_listening, s_gifted, s_collecting;
    private static UISocialChallengeController s_idle;

    /// <summary>
    /// The player's part in the challenge's screen: once the screen has gone idle (its tutorial's score ceremony over), sends a
    /// teammate a gift through their marker's gift button and plays each of the challenge's levels once; back with the rewards waiting,
    /// lets the box board (MysteryBoxBoard.Play) collect them, then leaves through the outcome panel's Next or the Map button.
    /// </summary>
    public static void Play()
    {
        PlayLevel();
        if (!s_listening && AppSingleton<GameEventSystem>.GetInstance() != null)
        {
            s_listening = true;
            AppSingleton<GameEventSystem>.GetInstance().OnEvent += in_event => s_idle = in_event == UISocialChallengeController.k_socialCeremonyCompleteEventKey ? UISocialChallengeController.GetInstance() : s_idle;
        }
        if (SceneManager.GetActiveScene().name != "UISocialChallenge" || s_idle != UISocialChallengeController.GetInstance() || --s_wait > 0) return;
        s_wait = 30;
        SocialChallengeSystem challenge = AppSingleton<SocialChallengeSystem>.GetInstance();
        UIChallengeOutcomePanelController outcome = GameObject.Find("ChallengeOutcomePanel").GetComponent<UIChallengeOutcomePanelController>();
        if (challenge.AreRewardsWaiting() || s_collecting)
        {
            // The screen passes from idle to the box board, which the box player plays; the board's end collects the rewards.
            if (!s_collecting) Debug.Log("[host] social challenge " + challenge.GetChallengeState() + ": the box board comes in, social XP to award " + AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded);
            s_collecting = challenge.AreRewardsWaiting();
            if (!s_collecting) Debug.Log("[host] rewards collected: challenge " + challenge.GetChallengeState() + ", keys " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS)
                                         + ", social XP to award " + AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded);
            return;
        }
        if (outcome.IsShowing())
        {
            Debug.Log("[host] challenge outcome: " + outcome.transform.Find("TitleText").GetComponent<TMPro.TMP_Text>().text + ", " + outcome.transform.Find("OutcomeMessageText").GetComponent<TMPro.TMP_Text>().text + "; pressing NextButton");
            outcome.transform.Find("NextButton").GetComponent<Button>().onClick.Invoke();
            return;
        }
        // A complete challenge is left through its outcome panel's Next (which ends it and spends its ticket), once the board has gone.
        if (challenge.IsChallengeComplete()) return;
        Debug.Log("[host] the challenge screen is idle: tutorials " + string.Join(", ", Enumerable.Range(1, 3).Select(i => "SocialChallengeTutorialOnShown" + i)
                  .Select(t => t + " " + AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted(t))));
        // The first marker is the local player's (the screen's order); a teammate's gift button is shown where it may be sent.
        Button gift = s_gifted ? null : GameObject.Find("SocialPlayerCanvases").GetComponentsInChildren<UISocialPlayerMarkerController>().Skip(1)
                                                  .Select(m => m.transform.Find("GiftButton").GetComponent<Button>()).FirstOrDefault(b => b.gameObject.activeInHierarchy && b.interactable);
        if (gift != null)
        {
            s_gifted = true;
            UISocialPlayerMarkerController marker = gift.GetComponentInParent<UISocialPlayerMarkerController>();
            Debug.Log("[host] pressing " + marker.name + "'s GiftButton (" + marker.transform.Find("NameText").GetComponent<Text>().text + ")");
            gift.onClick.Invoke();
            Debug.Log("[host] gifts recorded as sent to " + string.Join(", ", challenge.GetParticipantsList().Where(challenge.HasGiftBeenSent)) + "; the button interactable " + gift.interactable);
            return;
        }
        GameObject play = GameObject.Find("PlayButton"), map = GameObject.Find("MapButton");
        int myBest = challenge.GetParticipant(AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue()).LevelScores[challenge.GetCurrentLevelIndex()];
        Debug.Log("[host] social challenge " + challenge.GetChallengeId() + ": " + challenge.GetChallengeState() + ", level " + (challenge.GetCurrentLevelIndex() + 1)
                  + " of " + challenge.GetCurrentChallengeLevelCount() + ", team score " + challenge.GetCurrentAccumulativeScore() + " of " + challenge.GetCurrentTargetScore()
                  + ", my best " + myBest
                  + ", time left " + GameObject.Find("TimeRemainingText")?.GetComponent<TMPro.TMP_Text>().text);
        // Each of the challenge's levels is played once: while the current one has no score of the player's.
        GameObject press = myBest == 0 && play != null ? play : map;
        if (press == null) return;
        Debug.Log("[host] pressing " + press.name);
        press.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>The player's drag, a touch a frame: press on the screen's centre, drag down, release.</summary>
    private static readonly Vector2[] k_shot = { new Vector2(960, 540), new Vector2(960, 440), new Vector2(960, 340), new Vector2(960, 340), new Vector2(960, 340) };
    private static int s_shotFrame = -1;

    /// <summary>In a challenge level, the player shoots the bird while its rage is offered as while it waits to be aimed (which the level's player does).</summary>
    private static void PlayLevel()
    {
        ISceneState state = SceneManager.GetActiveScene().name.StartsWith("SC_") && SceneStateSystem.GetInstance() != null ? SceneStateSystem.GetInstance().GetCurrentActiveState() : null;
        Maybe<GameObject> bird = state is RageAvailableState ? LauncherSystem.GetInstance().GetCurrentLaunchable() : Maybe<GameObject>.None();
        if (s_shotFrame < 0 && bird.HasValue() && bird.GetValue().GetComponent<BirdController>().GetCurrentState() == BirdController.State.AIMING)
        {
            s_shotFrame = 0;
            Debug.Log("[host] " + SceneManager.GetActiveScene().name + ": dragging and releasing the bird, score " + LevelScoreSystem.GetInstance().Score);
        }
        if (s_shotFrame < 0) return;
        if (s_shotFrame < k_shot.Length)
        {
            Input.SetTouches(new Touch { fingerId = 0, phase = s_shotFrame == 0 ? TouchPhase.Began : s_shotFrame == k_shot.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved, position = k_shot[s_shotFrame] });
            s_shotFrame++;
            return;
        }
        Input.SetTouches();
        s_shotFrame = -1;
    }
}
