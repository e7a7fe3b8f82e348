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
        "ReviewWinState", "ReviewLoseState", "PauseState", "StagingInventory", "UnusedBirdsScoreCeremony",
    };

    /// <summary>The level's objects that the code finds by name, as a tree table (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects =
    {
        "MainCamera#MainCamera Camera CameraController", "SegmentContainer", "LevelPoolsManager LevelPoolsManager", "AimingDragIndicator AimingDragIndicator",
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
    };

    /// <summary>The level's buttons: button ("Parent/Name" where two share a name), system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "LeaderboardCanvas/NextButton", "WinSequenceController", "OnNextPressed" },
        new[] { "UIBirdXpPanelController/NextButton", "UIBirdXpPanelController", "OnClickNext" },
    };

    /// <summary>The level's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { "LeaderboardCanvas/NextButton", "UIBirdXpPanelController/NextButton" };

    /// <summary>A room scene's objects: "{scene}" is the room scene's name.</summary>
    public static readonly string[] k_room =
    {
        "{scene}_Container RoomContainer", " ArenaGround BoxCollider", " Launcher LauncherConfig",
        " RoomSystems", "  RoomPools RoomPoolsManager", "  LauncherMagazine LauncherMagazine",
        " WoodBlock BoxCollider HealthStorage HealthController CollisionHealthAffector DestroyHealthResponder ScoreGiver DestroyObjectiveProgressEvent",
    };

    /// <summary>The prefabs that the level loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Birds/Red", new[] { "Red#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle VelocityChangedEvent Braking BirdController Launcherball Cannonball Swingball", " Bird_mesh MeshRenderer", " Body SkinnedMeshRenderer" } },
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
    };

    /// <summary>Where the room's objects stand: name, position, size.</summary>
    private static readonly Dictionary<string, Vector3[]> k_placing = new Dictionary<string, Vector3[]>
    {
        { "ArenaGround", new[] { new Vector3(0, -0.5f, 6), new Vector3(20, 1, 30) } },
        { "WoodBlock", new[] { new Vector3(0, 0.5f, 6), new Vector3(2, 3, 2) } },
    };

    /// <summary>The settings that the scene or prefab gives these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        if (k_placing.TryGetValue(in_component.name, out Vector3[] place) && in_component is Transform)
        {
            in_component.transform.position = place[0];
        }
        switch (in_component)
        {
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
            case Renderer renderer:
                renderer.sharedMaterial = NewMaterial();
                break;
            case AimLineRenderer line:
                line.m_opaqueMaterials = line.m_transparentMaterials = new[] { NewMaterial(), NewMaterial(), NewMaterial(), NewMaterial() };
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
            case BirdController bird:
                bird.gameObject.layer = (int)LayerConstant.CHARACTER;
                break;
            case CollisionDamagePayload payload:
                payload.DefaultDamage = 2;
                break;
            case BirdViewController view:
                view.m_feathersPoolName = "Feathers";
                break;
            case AimingDragIndicator drag:
                drag.m_tapStartIconPrefab = drag.m_tapDashPrefab = Prefab("Pools/PoolItem");
                break;
            case HealthStorage health:
                health.gameObject.layer = (int)LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE;
                health.m_maxHealth = 3;
                break;
            case UISpriteSetter sprite:
                sprite.m_atlasFilePath = "ObjectiveUI/ObjectiveUI";
                sprite.m_spriteKey = "HUDObjectiveDestroy2Hit";
                break;
            case UIRoomCard card:
                card.m_roomIconPrefab = Prefab("UI/RoomIcon");
                break;
            case TransitionPanel panel:
                panel.m_transitionInTypes = panel.m_transitionOutTypes = new[] { TransitionPanel.ACTION_TYPES.FADE };
                break;
            case UIPowerupSelectionController powerups:
                powerups.m_ceremonyPoolManager = new PoolsManagerComponent { m_poolInitialisers = Pools("CeremonyPool") };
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

    private static string s_state;
    private static int s_shotFrame = -1;

    /// <summary>
    /// The player's part, once a frame: reports each change of the level's state and, while the launcher waits for
    /// aiming, drags and releases the bird through the touch input as a player would.
    /// </summary>
    public static void Play()
    {
        ISceneState state = SceneStateSystem.GetInstance() != null ? SceneStateSystem.GetInstance().GetCurrentActiveState() : null;
        string name = state != null ? state.GetType().Name : null;
        if (name != s_state)
        {
            s_state = name;
            if (name != null) Debug.Log("[host] level state " + name + ", score " + LevelScoreSystem.GetInstance().Score);
        }
        Maybe<GameObject> loaded = name == "LauncherAimingState" ? LauncherSystem.GetInstance().GetCurrentLaunchable() : Maybe<GameObject>.None();
        if (s_shotFrame < 0 && loaded.HasValue() && loaded.GetValue().GetComponent<BirdController>().GetCurrentState() == BirdController.State.AIMING) s_shotFrame = 0;
        if (s_shotFrame < 0) return;
        if (s_shotFrame == 0) Debug.Log("[host] dragging and releasing the bird");
        if (s_shotFrame < k_shot.Length)
        {
            TouchPhase phase = s_shotFrame == 0 ? TouchPhase.Began : s_shotFrame == k_shot.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = k_shot[s_shotFrame] });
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
