// The level's part of the start: the Level scene's systems and objects, the one room that a level's additive
// room scene holds, the prefabs that the level loads by path, the inspector settings they carry, and the
// player's shot, all in the table form that Program.cs reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LevelScene
{
    /// <summary>The level's systems, one GameObject a line (see Program.k_appObjects).</summary>
    public static readonly string[] k_systems =
    {
        "TimeScaleSystem", "InputSystem", "FingerSystem", "CutsceneManager", "PopupManager", "ObjectiveSystem", "DialogueSystem",
        "RoomStreamingSystem", "RoomSystemManager", "LevelScoreSystem", "LauncherSystem", "PowerUpSystem",
        "PauseSystem", "FootprintVisibilitySystem", "SceneStateSystem", "IntroState", "SelectBirdState",
        "LauncherAimingState", "LaunchedState", "InLaunchableState", "DelayLevelEndState", "RoomTransitionState",
        "ReviewWinState", "ReviewLoseState", "PauseState", "StagingInventory", "UnusedBirdsScoreCeremony", "HighlightingSystem",
    };

    /// <summary>The level's objects that the code finds by name, as a tree table (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects =
    {
        "MainCamera#MainCamera Camera CameraController", " BoxPositionMarker", "SegmentContainer", "LevelPoolsManager LevelPoolsManager", "AimingDragIndicator AimingDragIndicator",
        "AimingSystem AimLine AimLineRenderer AimingSystem", " Guide AimLine AimLineRenderer AimLineVisualStyle",
        "UILevelHUDController UILevelHUDController", " LevelHUDCanvas Canvas", "  PremiumHUDBar", "  ScoreHUD UIScoreHUD", "   MultiplierRoot", "    MultiplierText TextMeshProUGUI", "   Flash Image", "   GodRay GodRay", "    Clockwise Image", "    AntiClockwise Image",
        "  ObjHUDRoot ObjectiveHUDController", "   ObjImage Image UISpriteSetter GleamAnimator", "   Flash Image", "   ObjNumbers TextMeshProUGUI",
        "TurnsIndicatorRoot", " TurnsIndicator TurnsIndicatorController", "  Canvas Canvas CanvasGroup", "   RageBG", "    RageFill Image UISpriteSetter", "     Label TextMeshProUGUI",
        "WinSequenceController WinSequenceController", " WinCamera Camera", " WorldCanvas", "  Canvas Canvas BoxCollider", "   UpperMeshGroup", "    UpperCeremony",
        "     LevelTitlePanel", "      LevelTextUI TextMeshProUGUI", "     ScorePanel", "      HighScoreText TextMeshProUGUI", "     StarKeysPanel",
        "      Star01", "       Key01", "       Shine MeshRenderer ScrollUVs", "      Star02", "       Key02", "       Shine MeshRenderer ScrollUVs", "      Star03", "       Key03", "       Shine MeshRenderer ScrollUVs",
        "      StarEmpty01", "      StarEmpty02", "      StarEmpty03",
        " OverlayCanvas Canvas", "  LowerCeremony", "   LeaderboardCanvas", "    NextButton Image Button UIAttentionSeeker", "    FriendsList", "     TitlePanel",
        "    HighScores UIHighScoreTable", "     FacebookLogin", "     ErrorMessage TextMeshProUGUI", "     Loading LoadingAnimController", "      LoadingAnim",
        "     Scroll UIRectScrollController UIScrollPopulator", "      Content", "  UIWinKeysRoot", "   KeysText TextMeshProUGUI",
        "BirdXpCanvas Canvas", " UIBirdXpPanelController UIBirdXpPanelController", "  NextButton Image Button",
        "WindSystem WindSystem AimLineTransfromInvalidator", " Trigger BoxCollider WindTrigger",
        "FingerCanvas Canvas", " TutorialFinger", "  FingerEffects", "   Circle0 Image", "   Circle1 Image", "  ArrowContainer", "   Arrow Image", "  Finger Image",
        "LevelHudUI Canvas", " UIBirdSelectionController UIBirdSelectionController", "  DisplayArea", "   DisplayLeft", "   DisplayRight", "   DisplayMid",
        "  MagazineCount TextMeshProUGUI", "  MagazineTitle TextMeshProUGUI", "  BirdCeremonyFlash Image", "  ShowButton", "   Button Image Button",
        "  RefreshBacking", "   RefreshIcon Image", "   RefreshExitIcon Image", "  Panel",
        " UIPowerupSelectionController UIPowerupSelectionController", "  HorizontalScrollList UIScrollPopulator", "   Content",
        " UIPowerupPurchasePanelController UIPowerupPurchasePanelController", "  MainPanel", "   TitleBacking", "    TitleLabel TextMeshProUGUI UILocalisedTextSetter",
        "   PackImage Image UISpriteSetter", "   GetButton Image Button UIAttentionSeeker", "   DescriptionLabel TextMeshProUGUI UILocalisedTextSetter", "   PackSizeLabel TextMeshProUGUI",
        "   PriceBacking", "    PriceLabel TextMeshProUGUI InlineGraphicManager", "   CloseButton Image Button", "   PriceFlash Image",
        " PauseButtonBackground", "  PauseButton Image Button",
        " PauseUI PauseUIController BlurImageController", "  Blur RawImage", "  Panel HideableObject", "   LevelText TextMeshProUGUI", "   AudioButton Image Button",
        "    AudioImage Image UISpriteSetter", "   GiveUpButton Image Button", "   CloseButton Image Button", "   NewsPanel", "    LoadingBackingImage Image",
        " RoomCardPanel CanvasGroup TransitionPanel", "  UIRoomCard UIRoomCard", "   Objective", "    Description TextMeshProUGUI InlineGraphicManager", "   BirdAvatar", "   RoomIconContainer",
        "PowerupOverlay PowerupOverlayController", " PowerupScreenOverlay Image",
        "FailSequenceController FailSequenceController", " UIRoot", "  Canvas Canvas", "   PremiumHUDBar CanvasGroup",
        "   EnergyHUDBar InventoryItemHUDController EnergyUsedUICeremonyController", "    MainBarBacking", "     Icon Image GleamAnimator", "     IconUsage Image", "     Flash Image", "     MainBarText TextMeshProUGUI",
        "    ProgressBarBacking", "     ProgressBarText TextMeshProUGUI",
        "   EnergyRestockPanel EnergyRestockPanelController", "    FreeText", "    MainPanel", "     EnergyIcon", "     CloseButton Image Button", "     Heading", "      HeadingText TextMeshProUGUI UILocalisedTextSetter",
        "     UpperBG", "      TextLineTime TextMeshProUGUI", "      TextLine1 TextMeshProUGUI", "      ShadowImage Image",
        "     AskPanel", "      AskButton Image Button", "       Text TextMeshProUGUI", "      EnergyIcon", "      EnergyIconStarburst", "      AskEnergyAmount TextMeshProUGUI", "      FBAskButton Image Button",
        "     WatchPanel", "      WatchButton Image Button", "       Text TextMeshProUGUI", "      TVIcon", "      WatchEnergyAmount TextMeshProUGUI", "      EnergyIcon", "      EnergyIconStarburst",
        "     LowerBG", "      SpeechImage", "       Text TextMeshProUGUI", "      Red", "      RefillButton Image Button UIAttentionSeeker", "       Text TextMeshProUGUI", "      EnergyIcon", "      EnergyIconStarburst",
        "      PremiumCost TextMeshProUGUI", "       Image", "      FullText", "     RequestEnergyPanel RequestEnergyPanelController", "      TitleText TextMeshProUGUI", "      ScrollList UIRectScrollController", "       Content",
        "   RevivePanel RevivePanelController", "    TitleBacking", "    TitleFlash", "    MainPanel", "     BodyLabel", "     CloseButton Image Button", "     ReviveButton", "      RetryButton Image Button UIAttentionSeeker",
        "      Price", "       PriceBacking", "        PriceLabel TextMeshProUGUI InlineGraphicManager", "        PriceFlash", "     AdButton", "      WatchButtonContainer", "       WatchButton Image Button", "        ContentIcon Image",
        "   FailTitlePanel", "    LevelLabel TextMeshProUGUI", "   FailLowerPanel", "    PriceLabel TextMeshProUGUI InlineGraphicManager", "    RetryButton Image Button", "     Free TextMeshProUGUI", "     Price", "    MapButton Image Button",
        "ReviveAnimation", " VignetteCanvas Canvas", "  Vignette", "   Edge Image", " lightningEffect", " FullscreenDarkenCanvas Image",
    };

    /// <summary>The level's buttons: button ("Parent/Name" where two share a name), system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "LeaderboardCanvas/NextButton", "WinSequenceController", "OnNextPressed" },
        new[] { "UIBirdXpPanelController/NextButton", "UIBirdXpPanelController", "OnClickNext" },
        new[] { "FailLowerPanel/RetryButton", "FailSequenceController", "OnReplayClicked" }, new[] { "MapButton", "FailSequenceController", "OnReturnToMap" },
        new[] { "MainPanel/CloseButton", "RevivePanel", "OnClosePressed", "RevivePanelController" }, new[] { "ReviveButton/RetryButton", "RevivePanel", "OnRevivePressed", "RevivePanelController" },
        new[] { "PauseButton", "PauseUI", "Show", "PauseUIController" }, new[] { "Panel/CloseButton", "PauseUI", "OnClickCloseButton", "PauseUIController" },
        new[] { "GiveUpButton", "PauseUI", "OnClickGiveUpButton", "PauseUIController" }, new[] { "AudioButton", "PauseUI", "OnClickAudioButton", "PauseUIController" },
    };

    /// <summary>The level's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { "LeaderboardCanvas/NextButton", "UIBirdXpPanelController/NextButton", "MainPanel/CloseButton", "Panel/CloseButton" };

    /// <summary>A room scene's objects: "{scene}" is the room scene's name.</summary>
    public static readonly string[] k_room =
    {
        "{scene}_Container RoomContainer", " ArenaGround BoxCollider", " Launcher LauncherConfig",
        " RoomSystems", "  RoomPools RoomPoolsManager", "  LauncherMagazine LauncherMagazine", "  BirdEscapeWatchdog BirdEscapeWatchdogSystem",
        " CeilingCollider BoxCollider", " LeftWallCollider BoxCollider", " RightWallCollider BoxCollider", " TopWallCollider BoxCollider", " BottomWallCollider BoxCollider",
        " WoodBlock BoxCollider HealthStorage HealthController CollisionHealthAffector DestroyHealthResponder ScoreGiver DestroyObjectiveProgressEvent",
    };

    /// <summary>The prefabs that the level loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Birds/Red", new[] { "Red#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle VelocityChangedEvent Braking SecondaryLayerObserver WarpDrive RageStorage CollisionRageAffector RedRageController BirdController Launcherball Cannonball Swingball", " Bird_mesh MeshRenderer", " DustTrail SpriteTrailEffect", " WarpMockBird SphereCollider WarpMockBirdTrigger", " Body SkinnedMeshRenderer" } },
        { "UIGleam", new[] { "UIGleam Image" } },
        { "MysteryBox/Key", new[] { "Key Image" } },
        { "LeaderboardUI/WinLeaderboardItem", new[] { "WinLeaderboardItem WinReviewLeaderboardElementController", " NameLabel", "  NameLabel Text", "  ScoreLabel TextMeshProUGUI",
                                                     " Rank", "  NumberText TextMeshProUGUI", " ImageContainer", "  ImageMask", "   PlayerImage Image", " GiftButton Image Button",
                                                     " LoadingBackingImage", "  LoadingStatusImage Image UISpriteSetter GenericRotator", " DividerImage Image" } },
        { "PowerUps/BirdOverlays/IceBlastOverlay", new[] { "IceBlastOverlay" } },
        { "PowerUps/BirdOverlays/BouncyOverlay", new[] { "BouncyOverlay" } },
        { "UI/RoomIcon", new[] { "RoomIcon Image UIRoomCardCircle", " Tick Image GleamAnimator", " Explosion Image", " CircleActive Image", " CircleInactive Image",
                                 " BridgeActive Image", " BridgeInactive Image" } },
        { "Pools/EmptyPool", new[] { "EmptyPool PoolsManagerPool" } },
        { "Pools/PoolItem", new[] { "PoolItem PooledGameObject", " Pip MeshRenderer" } },
        { "Pools/ImpactMarker", new[] { "ImpactMarker PooledGameObject", " RadiusMarker MeshRenderer", " AdditionalAttachments" } },
        { "Pools/HUDIcon", new[] { "HUDIcon Image PooledGameObject" } },
        { "ParticleEffects/AimlinePowerup/CFXM3_MagicAura_C", new[] { "CFXM3_MagicAura_C ParticleSystem" } },
        { "Aimline/AimLineArrow", new[] { "AimLineArrow", " StickyLookAtPos" } },
        { "LevelHudUI/StackableListElement", new[] { "StackableListElement Image Button UIStackableListElementController HighlightController", " Icon Image UISpriteSetter",
            " Backing Image UISpriteSetter HighlightController", " CountBackground Image UISpriteSetter HighlightController", "  CountText TextMeshProUGUI", "  SparkleImage Image",
            " BuyBackground Image UISpriteSetter", "  Plus Image UISpriteSetter", " Glow Image UISpriteSetter", " Highlight GodRay", "  Clockwise Image", "  AntiClockwise Image" } },
        { "PowerUps/GodRay", new[] { "GodRay GodRay", " Clockwise Image", " AntiClockwise Image" } },
        { "ParticleEffects/Rain/CFXM2_RainHeavy", new[] { "CFXM2_RainHeavy ParticleSystem" } },
        // The board's box on PigIsland is laid out as BirdIsland's.
        { "MysteryBox/MysteryBox_PigIsland", MysteryBoxBoard.k_prefabs["MysteryBox/MysteryBox_BirdIsland"].Select(l => l.Replace("BirdIsland", "PigIsland")).ToArray() },
        // The gift that the last bird holds out to a full user on the win's leaderboard (the win sequence's m_giftPrefab).
        { "WinSequence/Gift", new[] { "Gift", " GiftBox Animator" } },
    };

    /// <summary>Where the room's objects stand: name, position, size.</summary>
    private static readonly Dictionary<string, Vector3[]> k_placing = new Dictionary<string, Vector3[]>
    {
        { "ArenaGround", new[] { new Vector3(0, -0.5f, 6), new Vector3(20, 1, 30) } },
        { "WoodBlock", new[] { new Vector3(0, 0.5f, 6), new Vector3(2, 3, 2) } },
        { "CeilingCollider", new[] { new Vector3(0, 11.5f, 6), new Vector3(20, 1, 30) } },
        { "LeftWallCollider", new[] { new Vector3(-10.5f, 5, 6), new Vector3(1, 12, 30) } },
        { "RightWallCollider", new[] { new Vector3(10.5f, 5, 6), new Vector3(1, 12, 30) } },
        { "TopWallCollider", new[] { new Vector3(0, 5, 21.5f), new Vector3(20, 12, 1) } },
        { "BottomWallCollider", new[] { new Vector3(0, 5, -9.5f), new Vector3(20, 12, 1) } },
    };

    /// <summary>The materials, the bird prefab's settings and the aiming drag's icons, which the level tests' launcher scene shares.</summary>
    public static void InspectLauncher(Component in_component)
    {
        switch (in_component)
        {
            case Renderer renderer:
                renderer.sharedMaterial = NewMaterial();
                break;
            case AimLineRenderer line:
                line.m_opaqueMaterials = line.m_transparentMaterials = new[] { NewMaterial(), NewMaterial(), NewMaterial(), NewMaterial() };
                break;
            case BirdController bird:
                bird.gameObject.layer = (int)LayerConstant.CHARACTER;
                break;
            case CollisionDamagePayload payload:
                payload.DefaultDamage = 2;
                break;
            case BirdViewController view:
                view.m_feathersPoolName = "Feathers";
                // The triggers of the win screen's gift that the bird holds.
                view.m_giftDisplayTrigger = "GiftingDisplay";
                view.m_giftSentTrigger = "GiftSent";
                break;
            case AimingDragIndicator drag:
                drag.m_tapStartIconPrefab = drag.m_tapDashPrefab = Prefab("Pools/PoolItem");
                break;
        }
    }

    /// <summary>The settings that the scene or prefab gives these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        InspectLauncher(in_component);
        if (k_placing.TryGetValue(in_component.name, out Vector3[] place) && in_component is Transform)
        {
            in_component.transform.localPosition = place[0];
        }
        switch (in_component)
        {
            case RoomContainer room:
                // Each room scene's container holds its index; the rooms stand apart along the level.
                room.m_index = int.Parse(room.name.Split("_Room")[1].Split('_')[0]) - 1;
                room.transform.position = new Vector3(0, 0, 60 * room.m_index);
                break;
            case Camera camera:
                camera.transform.position = new Vector3(0, 20, 0);
                camera.transform.rotation = Quaternion.Euler(90, 0, 0);
                break;
            case CameraController cameraController:
                // The tilt that frames this arena from above and behind the launcher.
                cameraController.m_roomCameraAngle = 70f;
                break;
            case BoxCollider box when place != null:
                box.size = place[1];
                break;
            case WindTrigger wind:
                // The wind's zone spans the room that the wind system is moved to, within its walls, so a shot stays inside it.
                wind.transform.localPosition = new Vector3(0, 5, 6);
                wind.GetComponent<BoxCollider>().size = new Vector3(20, 12, 30);
                break;
            case LevelPoolsManager level:
                level.m_poolsManagerComponent.m_poolInitialisers = Pools("AimingDragIndicatorDashesPool", "AimLineIndicatorPool", "AimLineGuideIndicatorPool", "AimLineImpactPool:Pools/ImpactMarker");
                break;
            case RoomPoolsManager room:
                room.m_poolsManagerComponent.m_poolInitialisers = Pools("Feathers", "ObjectiveHUDIcons:Pools/HUDIcon");
                break;
            case Braking braking:
                // The bird prefab's braking curve: half the braking power at every speed.
                braking.m_curve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 0.5f));
                break;
            case HealthStorage health:
                health.gameObject.layer = (int)LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE;
                health.m_maxHealth = 3;
                break;
            case InventoryItemHUDController bar:
                bar.m_itemType = InventoryItemType.ENERGY;
                break;
            case UISpriteSetter sprite when sprite.transform.parent?.name == "StackableListElement" || sprite.name == "Plus" || sprite.name == "PackImage" || sprite.name == "CeremonyObject":
                sprite.m_atlasFilePath = "InventoryUI/InventoryUI";
                sprite.m_spriteKey = "HUDIconStandard";
                break;
            case UISpriteSetter sprite when sprite.name == "AudioImage" || sprite.name == "RageFill":
                sprite.m_atlasFilePath = "SharedUI/SharedUI";
                sprite.m_spriteKey = sprite.name == "AudioImage" ? "IconVillageSound" : "RageIconFrontRed";
                break;
            case UISpriteSetter sprite when UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Map":
                sprite.m_atlasFilePath = "ObjectiveUI/ObjectiveUI";
                sprite.m_spriteKey = "HUDObjectiveDestroy2Hit";
                break;
            case UIRoomCard card:
                card.m_roomIconPrefab = Prefab("UI/RoomIcon");
                break;
            case WinSequenceController win:
                win.m_giftPrefab = Prefab("WinSequence/Gift");
                break;
            case TransitionPanel panel:
                panel.m_transitionInTypes = panel.m_transitionOutTypes = new[] { TransitionPanel.ACTION_TYPES.FADE };
                break;
            case UIPowerupSelectionController powerups:
                powerups.m_ceremonyPoolManager = new PoolsManagerComponent { m_poolInitialisers = Pools("CeremonyPool:LevelHudUI/CeremonyIcon") };
                break;
            case ObjectiveProgressNotifier notifier:
                notifier.m_objectiveNotificationType = ObjectiveProgressNotifier.ObjectiveAffectType.NORMAL;
                break;
            case ScoreGiver score:
                score.m_ScoreDataJson = "WoodBlockScores";
                score.m_interactionRestricter = ScriptableObject.CreateInstance<InteractionRestricter>();
                score.m_interactionRestricter.m_interactingTags = new[] { "Bird" };
                break;
        }
    }

    /// <summary>The player's shot, a touch a frame: press on the screen's centre, drag down, release.</summary>
    private static readonly Vector2[] k_shot = { new Vector2(960, 540), new Vector2(960, 440), new Vector2(960, 340), new Vector2(960, 340), new Vector2(960, 340) };

    /// <summary>The shot that misses: dragged down and to the left, so the bird flies off to the right of the block.</summary>
    private static readonly Vector2[] k_miss = { new Vector2(960, 540), new Vector2(860, 440), new Vector2(760, 340), new Vector2(760, 340), new Vector2(760, 340) };

    private static string s_state, s_level;
    private static int s_shotFrame = -1;
    private static int s_waited;
    private static bool s_failed, s_retried, s_failPressed, s_paused, s_reported, s_offered;

    /// <summary>
    /// The player's part, once a frame: reports each change of the level's state and, while the launcher waits for
    /// aiming, drags and releases the bird through the touch input as a player would.
    /// </summary>
    public static void Play()
    {
        // Once the boot has left its scene, the progress that it downloaded: what the level list and the saved results hold.
        if (!s_reported && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "HatchSync")
        {
            s_reported = true;
            LevelsListSystem.LevelInfo level1 = LevelsListSystem.GetInstance().GetLevelInfoForLevelName("Level_1");
            Debug.Log("[host] progress at boot: Level_1 rank " + LevelProgressSystem.GetInstance().GetHighestRankForLevel(level1) + ", high score "
                      + LevelProgressSystem.GetInstance().GetHighestScoreForLevel(level1) + ", BirdIsland levels unlocked " + LevelProgressSystem.GetInstance().GetUnlockedLevelsCount("BirdIsland")
                      + ", highest unlocked " + LevelProgressSystem.GetInstance().GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        }
        ISceneState state = SceneStateSystem.GetInstance() != null ? SceneStateSystem.GetInstance().GetCurrentActiveState() : null;
        string name = state != null ? state.GetType().Name : null;
        if (name != s_state)
        {
            s_state = name;
            if (name != null) Debug.Log("[host] level state " + name + ", room " + RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() + ", score " + LevelScoreSystem.GetInstance().Score);
            s_failed |= name == "ReviewLoseState";
            // Leaving the level: what the progress has recorded of it.
            LevelsListSystem.LevelInfo level = name == null && s_level != null ? LevelsListSystem.GetInstance().GetLevelInfoForLevelName(s_level) : null;
            s_level = name != null ? UnityEngine.SceneManagement.SceneManager.GetActiveScene().name : null;
            if (level != null) Debug.Log("[host] left " + level.LevelName + ": rank " + LevelProgressSystem.GetInstance().GetHighestRankForLevel(level) + ", high score " + LevelProgressSystem.GetInstance().GetHighestScoreForLevel(level)
                + ", highest unlocked " + LevelProgressSystem.GetInstance().GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName + ", tutorial " + TutorialSystem.k_initialTutorialFinalPart + " done " + TutorialSystem.GetInstance().HasTutorialCompleted(TutorialSystem.k_initialTutorialFinalPart));
        }
        // The fail screen: once its lower panel has grown in, the player presses Retry the first time, the map button after.
        GameObject failPanel = GameObject.Find("FailSequenceController/UIRoot/Canvas/FailLowerPanel");
        if (name == "ReviewLoseState" && failPanel != null && failPanel.transform.localScale.x >= 1f && !s_failPressed)
        {
            s_failPressed = true;
            string button = s_retried ? "MapButton" : "RetryButton";
            s_retried = true;
            Debug.Log("[host] fail screen shows " + failPanel.transform.parent.Find("FailTitlePanel/LevelLabel").GetComponent<TMPro.TMP_Text>().text + ", retry costs "
                      + failPanel.transform.Find("PriceLabel").GetComponent<TMPro.TMP_Text>().text + "; pressing " + button + ", energy " + PlayerInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));
            failPanel.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
        s_failPressed &= name == "ReviewLoseState";
        // The revive offer that comes first: its price, once its buttons have come in (the player closes it).
        Transform revive = name == "ReviewLoseState" ? FailSequenceController.GetInstance().transform.Find("UIRoot/Canvas/RevivePanel/MainPanel") : null;
        bool offered = revive != null && revive.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().interactable;
        if (offered && !s_offered) Debug.Log("[host] the revive offer shows its price \"" + revive.Find("ReviveButton/Price/PriceBacking/PriceLabel").GetComponent<TMPro.TMP_Text>().text
                                            + "\", premium " + PlayerInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.PREMIUM_CURRENCY));
        s_offered = offered;
        // The pause: once, where the pause button shows while the bird waits to be aimed.
        Transform pauseButton = PauseUIController.GetInstance() != null ? PauseUIController.GetInstance().transform.parent.Find("PauseButtonBackground") : null;
        if (!s_paused && name == "LauncherAimingState" && pauseButton != null && pauseButton.gameObject.activeInHierarchy && pauseButton.localScale.x >= 1f && PauseUIController.GetInstance().IsButtonVisible())
        {
            s_paused = true;
            pauseButton.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Debug.Log("[host] pressed PauseButton: paused " + PauseSystem.GetInstance().IsPaused() + ", state " + SceneStateSystem.GetInstance().GetCurrentActiveState().GetType().Name);
        }
        if (PauseSystem.GetInstance() != null && PauseSystem.GetInstance().IsPaused()) return;
        // Level_1's and PigIsland's player shoots a drag while the rage is offered too; Level_2's rage and power-up are LevelPowers' part.
        // A bird that a mechanic has launched and that has come to rest in reach is aimed again as well.
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        bool aiming = name == "LauncherAimingState" || name == "LaunchedState" || (name == "RageAvailableState" && (scene == "Level_1" || scene.StartsWith("PI_")));
        Maybe<GameObject> loaded = aiming ? LauncherSystem.GetInstance().GetCurrentLaunchable() : Maybe<GameObject>.None();
        if (s_shotFrame < 0 && loaded.HasValue() && loaded.GetValue().GetComponent<BirdController>().GetCurrentState() == BirdController.State.AIMING) s_shotFrame = 0;
        if (s_shotFrame < 0) return;
        // Once, in Level_2's second room, the player waits before aiming until the aim reminder shows the tutorial finger.
        if (s_shotFrame == 0 && s_waited < 200 && RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() == 2 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Level_2")
        {
            GameObject finger = GameObject.Find("FingerCanvas/TutorialFinger");
            if (++s_waited == 200) Debug.Log("[host] waited " + s_waited + " frames to aim: tutorial finger shown " + (finger != null && finger.activeInHierarchy));
            return;
        }
        // The first attempt misses every shot in the last room.
        Vector2[] shot = !s_failed && RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() == 3 ? k_miss : k_shot;
        if (s_shotFrame == 0) Debug.Log("[host] dragging and releasing the bird" + (shot == k_miss ? " to the side" : ""));
        if (s_shotFrame < shot.Length)
        {
            TouchPhase phase = s_shotFrame == 0 ? TouchPhase.Began : s_shotFrame == shot.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = shot[s_shotFrame] });
            s_shotFrame++;
        }
        else
        {
            Input.SetTouches();
            s_shotFrame = -1;
            Maybe<GameObject> bird = LauncherSystem.GetInstance().GetCurrentLaunchable();
            Debug.Log("[host] released: bird launched " + (bird.HasValue() && bird.GetValue().GetComponent<BirdController>().HasBeenLaunched())
                      + ", state " + (bird.HasValue() ? bird.GetValue().GetComponent<BirdController>().GetCurrentState().ToString() : "-") + ", aiming " + AimingSystem.GetInstance().IsAiming() + ", camera at " + Camera.main.transform.position + (bird.HasValue() ? ", bird at " + bird.GetValue().transform.position : ""));
        }
    }

    private static GameObject Prefab(string in_path)
    {
        return Resources.Load<GameObject>(in_path);
    }

    private static Material NewMaterial()
    {
        return (Material)Activator.CreateInstance(typeof(Material), true);
    }

    /// <summary>Pools by name, each of Pools/PoolItem or of the prefab given as "name:prefab".</summary>
    private static PoolsManagerComponent.PoolInitialiser[] Pools(params string[] in_names)
    {
        return in_names.Select(n => n.Split(':')).Select(n => new PoolsManagerComponent.PoolInitialiser
            { m_name = n[0], m_size = 4, m_population = new[] { Prefab(n.Length > 1 ? n[1] : "Pools/PoolItem") } }).ToArray();
    }
}
