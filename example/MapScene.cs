// The Map scene's part of the start: its systems, objects, buttons and prefabs, the inspector settings they
// carry, and the player's part on the Map, in the table form that Program.cs reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the Map scene's tables and the code that sets up and drives that scene. The tables are the
/// systems, the objects found by name (written as lines whose leading spaces give their depth under
/// the line above, followed by component names), the button wiring, and the prefabs by path. The
/// Digimarc rows are built from UIDigimarcController.ContentPanel's names, and Inspect later looks
/// those pages up by the same names. Inspect receives one component per call and gives it scene
/// values; the first switch case that matches wins. Play runs once a frame as a step machine held
/// in s_step, with s_stepFrame spacing the steps at least 30 frames apart. Tap, TapMarker and Next
/// advance it, while ReportMarkers and ReportCard log what the Map and the level card show.
/// </summary>
public static class MapScene
{
    /// <summary>The Map's systems, one GameObject a line.</summary>
    public static readonly string[] k_systems =
    {
        "TimeScaleSystem", "InputSystem", "PopupManager", "HighlightingSystem", "CreditsScreenManager",
        "MapStreamingSystem", "LevelMarkersSystem Map", "LevelMarkerAvatarSystem", "PigNemesisController", "TimedRewardSystem", "VillageBuildingSystem",
        "StorefrontUISystem", "LightingController",
    };

    /// <summary>The Map's objects that the code finds by name (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects = new[]
    {
        "MainCamera#MainCamera Camera", "SegmentContainer", "MapSegmentTriggerDetector MapSegmentTriggerDetector SphereCollider Rigidbody",
        "UIMapHudController Canvas UIMapHudController MapCeremonyController", " SocialButtonPanel Image Button", "  SocialTimerText TextMeshProUGUI", " SocialTimerPanel",
        " Settings", "  AudioButton Image Button", "   AudioImage Image UISpriteSetter", " MailButton Image Button", "  NotificationImage Image", " ZapparButton Image Button",
        " IslandSelectGroup", "  IslandSelectButton Image Button UIIslandSwapButton", "   IslandSelectIcon Image UISpriteSetter", "  IslandAvailablePig", "  AnimatedPig SpriteAnimator", "  Speechbubble",
        " VillageButton Image Button", " LastLevelButton Image Button UIButtonInteractionController", " LastLevelButtonLower Image Button",
        " SaleButton Image Button", "  TimerText TextMeshProUGUI", "  TimerBacking", " DigimarcButton Image Button", "  DigimarcOnIndicator", " ToonsTVButton Image Button",
        " GooglePlayButton Image Button", "  GooglePlayImage Image UISpriteSetter", " PremiumHUDBar CanvasGroup", " EnergyHUDBar",
        " TimedChestPanel Image Button UITimedRewardPanelController PunchAnimator", "  Chest_Main Image UISpriteSetter", "  Chest_Secondary Image UISpriteSetter", "  TimerText TextMeshProUGUI", "  AvailableText TextMeshProUGUI",
        "  GodRay Image PunchAnimator",
        "PowerupCanvas Canvas", " UIPowerupSelectionController UIPowerupSelectionController", "  HorizontalScrollList UIScrollPopulator", "   Content",
        " UIPowerupPurchasePanelController UIPowerupPurchasePanelController", "  MainPanel", "   TitleBacking", "    TitleLabel TextMeshProUGUI UILocalisedTextSetter",
        "   PackImage Image UISpriteSetter", "   GetButton Image Button UIAttentionSeeker", "   DescriptionLabel TextMeshProUGUI UILocalisedTextSetter", "   PackSizeLabel TextMeshProUGUI",
        "   PriceBacking", "    PriceLabel TextMeshProUGUI InlineGraphicManager", "   CloseButton Image Button", "   PriceFlash Image",
        "LevelCard", " LevelCardRig", "  LevelCardCamera Camera",
        " LevelCardController LevelCardController BlurImageController WoFController", "  Blur RawImage", "  LevelCard3DPanel Animator", "   WoodPanel_mesh MeshRenderer",
        "   Star01 Animator LevelCardStarController MeshRenderer", "    Shadow Image", "    Shine MeshRenderer ScrollUVs", "   Star02 Animator LevelCardStarController MeshRenderer", "    Shadow Image", "    Shine MeshRenderer ScrollUVs",
        "   Star03 Animator LevelCardStarController MeshRenderer", "    Shadow Image", "    Shine MeshRenderer ScrollUVs", "   StarGrey01 MeshRenderer ScrollUVs", "   StarGrey02 MeshRenderer ScrollUVs", "   StarGrey03 MeshRenderer ScrollUVs",
        "  Panel", "   Canvas", "    LevelCardCanvas Canvas LevelCardUIController", "     LevelTitle TextMeshProUGUI", "     ScoreText TextMeshProUGUI", "     ObjectiveImage Image UISpriteSetter",
        "     GoButton Image Button UIAttentionSeeker", "     CloseButton Image Button", "     HighScores UIHighScoreTable", "      FacebookLogin", "      ErrorMessage TextMeshProUGUI",
        "      Loading LoadingAnimController", "       LoadingAnim", "      Scroll UIRectScrollController UIScrollPopulator", "       Content",
        "  RestockRoot", "   PremiumHUDBar CanvasGroup",
        "   EnergyHUDBar InventoryItemHUDController EnergyUsedUICeremonyController", "    MainBarBacking", "     Icon Image UISpriteSetter GleamAnimator", "     IconUsage Image", "     Flash Image",
        "     MainBarText TextMeshProUGUI", "    ProgressBarText TextMeshProUGUI", "    ProgressBarBacking", "     Fill Image",
        "   EnergyRestockPanel EnergyRestockPanelController", "    FreeText", "    MainPanel", "     EnergyIcon Image", "     CloseButton Image Button",
        "     Heading", "      HeadingText TextMeshProUGUI UILocalisedTextSetter", "     UpperBG", "      TextLineTime TextMeshProUGUI", "      TextLine1 TextMeshProUGUI", "      ShadowImage Image",
        "     AskPanel", "      AskButton Image Button", "       Text TextMeshProUGUI", "      EnergyIcon Image", "      EnergyIconStarburst Image", "      AskEnergyAmount TextMeshProUGUI", "      FBAskButton Image Button",
        "     WatchPanel", "      WatchButton Image Button", "       Text TextMeshProUGUI", "      TVIcon Image", "      WatchEnergyAmount TextMeshProUGUI", "      EnergyIcon Image", "      EnergyIconStarburst Image",
        "     LowerBG", "      SpeechImage Image", "       Text TextMeshProUGUI", "      Red Image", "      RefillButton Image Button UIAttentionSeeker", "       Text TextMeshProUGUI",
        "      EnergyIcon Image", "      EnergyIconStarburst Image", "      PremiumCost TextMeshProUGUI", "       Image Image", "      FullText TextMeshProUGUI",
        "    RequestEnergyPanel RequestEnergyPanelController", "     TitleText TextMeshProUGUI", "     ScrollList UIRectScrollController UIScrollPopulator", "      Content",
        // The wheel's eight slots (45 degrees apart, as WoFController turns it), the outcome types repeating round them.
        "  WheelOfFortune Animator", "   Wheel_Position", "  OutcomeNodeMain",
        "   Slot1", "    Icon Image UISpriteSetter", "   Slot2", "    Icon Image UISpriteSetter", "   Slot3", "    Icon Image UISpriteSetter", "   Slot4", "    Icon Image UISpriteSetter",
        "   Slot5", "    Icon Image UISpriteSetter", "   Slot6", "    Icon Image UISpriteSetter", "   Slot7", "    Icon Image UISpriteSetter", "   Slot8", "    Icon Image UISpriteSetter", "  Bird Animator",
        "  WoFCanvas Canvas", "   WoFContText TextMeshProUGUI", "   WoFRespinButton Image Button", "   WoFGoButton Image Button", "   WoFRespinCostText TextMeshProUGUI",
        "ZapparController ZapparController", "AndroidPermissionsZappar AndroidPermissionsControllerZappar", "AndroidPermissionsDigimarc AndroidPermissionsControllerDigimarc",
    }.Concat(MysteryBoxBoard.k_currencyCeremony).Concat(k_digimarc).ToArray();

    /// <summary>The Digimarc screen: its content pages (one for each of UIDigimarcController.ContentPanel's, by its name), its three button rows, the rewards it dims while locked.</summary>
    private static string[] k_digimarc => new[] { "UIDigimarc Canvas UIDigimarcController UIDigimarcRewardsController", " Blur BlurImageController", "  Backing RawImage", " DigimarcPanel", "  InnerPanel" }
        .Concat(k_digimarcPages.SelectMany(n => n == "REWARD_INFO_GENERAL" ? new[] { "  " + n, "   Rewards", "    Hatchlings Image", "    MightyEagle Image", "    ExtraMovieClip Image" } : new[] { "  " + n }))
        .Concat(new[] { "  SinglePositive", "   PositiveButton Image Button", "    Text TextMeshProUGUI UILocalisedTextSetter", "  SingleNegative", "   NegativeButton Image Button", "    Text TextMeshProUGUI UILocalisedTextSetter",
                        "  PositiveNegative", "   PositiveButton Image Button", "    Text TextMeshProUGUI UILocalisedTextSetter", "   NegativeButton Image Button", "    Text TextMeshProUGUI UILocalisedTextSetter",
                        "  CloseButton Image Button" }).ToArray();

    /// <summary>
    /// The names come in the order of their values, and Take keeps as many as COUNT's numeric
    /// value. Being a property, it is evaluated again on each read, so k_digimarc and Inspect both
    /// see the same names in the same order.
    /// </summary>
    private static IEnumerable<string> k_digimarcPages => System.Enum.GetNames(typeof(UIDigimarcController.ContentPanel)).Take((int)UIDigimarcController.ContentPanel.COUNT);

    /// <summary>A map segment's additive scene: "{scene}" is the segment's name; one marker place a level, and the camera's rail.</summary>
    public static readonly string[] k_segment =
    {
        "{scene}_Container", " LevelMarkers", "  Marker1", "  Marker2", "  Marker3", "  Marker4",
        " CameraRail Animator CameraRail", "  CameraNode", "   CameraNodeAxisAdjusted", " MusicZone MapSegmentTrigger BoxCollider",
    };

    /// <summary>The Map's buttons: button ("Parent/Name" where two share a name), system, method, and the component where it is not named as its object.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "ZapparButton", "UIMapHudController", "OnClickZapparButton" }, new[] { "DigimarcButton", "UIMapHudController", "OnClickDigimarc" },
        new[] { "GooglePlayButton", "UIMapHudController", "OnClickedGooglePlay" }, new[] { "TimedChestPanel", "TimedChestPanel", "OnPress", "UITimedRewardPanelController" },
        new[] { "GoButton", "LevelCardCanvas", "OnClickGo", "LevelCardUIController" }, new[] { "LevelCardCanvas/CloseButton", "LevelCardCanvas", "OnClickClose", "LevelCardUIController" },
        new[] { "AskButton", "EnergyRestockPanel", "OnAskPressed", "EnergyRestockPanelController" }, new[] { "WatchButton", "EnergyRestockPanel", "OnWatchPressed", "EnergyRestockPanelController" },
        new[] { "RefillButton", "EnergyRestockPanel", "OnRefillPressed", "EnergyRestockPanelController" }, new[] { "IslandSelectGroup/IslandSelectButton", "UIMapHudController", "OnClickIslandSwitch" },
        new[] { "SinglePositive/PositiveButton", "UIDigimarc", "OnPositivePressed", "UIDigimarcController" }, new[] { "PositiveNegative/PositiveButton", "UIDigimarc", "OnPositivePressed", "UIDigimarcController" },
        new[] { "SingleNegative/NegativeButton", "UIDigimarc", "OnNegativePressed", "UIDigimarcController" }, new[] { "PositiveNegative/NegativeButton", "UIDigimarc", "OnNegativePressed", "UIDigimarcController" },
        new[] { "DigimarcPanel/CloseButton", "UIDigimarc", "OnClosePressed", "UIDigimarcController" },
        new[] { "WoFRespinButton", "LevelCardController", "OnRespinPressed", "WoFController" }, new[] { "WoFGoButton", "LevelCardController", "OnProceedPressed", "WoFController" },
    };

    /// <summary>A level marker as the LevelMarker prefab holds it: tapped through its collider, on the SELECTABLE layer.</summary>
    private static readonly string[] k_marker =
    {
        "LevelMarker#LevelMarker LevelMarkerData LevelMarkerController BoxCollider", " FBBillboard", " Icon02Position", " BirdPosition", " BouncyArrow",
        " LevelMarker Animator", " LevelButtonTop MeshFilter", " LevelButtonBase MeshFilter", " LevelNumber TextMeshPro",
        " Star01 Animator", " Star02 Animator", " Star03 Animator", " StarGrey01 Animator", " StarGrey02 Animator", " StarGrey03 Animator",
        " Star001Billboard", "  StarsParticleSystem", "  StarsAwardParticles", " Star002Billboard", "  StarsParticleSystem", "  StarsAwardParticles",
        " Star003Billboard", "  StarsParticleSystem", "  StarsAwardParticles", " StarShine01 MeshRenderer ScrollUVs", " StarShine02 MeshRenderer ScrollUVs", " StarShine03 MeshRenderer ScrollUVs",
    };

    /// <summary>The prefabs that the Map loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "LevelHudUI/StackableListElement", new[] { "StackableListElement Image Button UIStackableListElementController HighlightController", " Icon Image UISpriteSetter",
            " Backing Image UISpriteSetter HighlightController", " CountBackground Image UISpriteSetter HighlightController", "  CountText TextMeshProUGUI", "  SparkleImage Image",
            " BuyBackground Image UISpriteSetter", "  Plus Image UISpriteSetter", " Glow Image UISpriteSetter", " Highlight GodRay", "  Clockwise Image", "  AntiClockwise Image" } },
        { "Map/LevelMarker/LevelMarker", k_marker },
        { "Map/LevelMarker/LevelMarkerBoss", k_marker },
        { "Map/LevelMarker/MissingLevelMarker", new[] { "MissingLevelMarker#LevelMarker LevelMarkerData BoxCollider" } },
        { "Map/LevelMarker/LevelMarkerPip", new[] { "LevelMarkerPip MeshRenderer" } },
        { "Map/LevelMarker/LevelMarkerPipLocked", new[] { "LevelMarkerPipLocked MeshRenderer" } },
        { "Map/LevelMarker/MarkerAvatar", new[] { "MarkerAvatar UILevelMarkerAvatar", " Canvas", "  Image", "   AvatarMask", "    Avatar Image UISpriteSetter", "  Rank",
                                                  "   Star1 Image", "    Star1 Image", "   Star2 Image", "    Star2 Image", "   Star3 Image", "    Star3 Image" } },
        { "Map/LevelMarker/PigNemesis", new[] { "PigNemesis Animator", " MediumPig MeshRenderer", " PrevParticles ParticleSystem", " CurrentParticles ParticleSystem" } },
        { "Map/LevelMarker/CurrentLevelIndicator", new[] { "CurrentLevelIndicator Animator", " Red_Map SkinnedMeshRenderer", " Feathers ParticleSystem" } },
        { "Map/LevelMarker/ChuckIndicator", new[] { "ChuckIndicator" } },
        { "Map/LevelMarker/BombIndicator", new[] { "BombIndicator" } },
        { "Map/LevelMarker/TerenceIndicator", new[] { "TerenceIndicator" } },
        { "LeaderboardUI/LevelCardLeaderboardItem", new[] { "LevelCardLeaderboardItem LeaderboardElementController", " NameLabel", "  NameLabel Text", "  ScoreLabel TextMeshProUGUI",
                                                           " Rank", "  NumberText TextMeshProUGUI", " ImageContainer", "  ImageMask", "   PlayerImage Image" } },
        { "OutOfEnergy/EnergyRequestElement", new[] { "EnergyRequestElement EnergyRequestElementController", " AvatarImage Image", " NameText Text", " LastPlayedText TextMeshProUGUI",
                                                     " AskButton Image Button", " TimerImage", "  TimerText TextMeshProUGUI", " LoadingImage", " DividerImage" } },
        { "Map/DustPuff", new[] { "DustPuff ParticleSystem" } },
        { "ParticleEffects/ZapparAwardImpact", new[] { "ZapparAwardImpact ParticleSystem" } },
        { "LevelHudUI/CeremonyIcon", new[] { "CeremonyIcon Image UISpriteSetter PooledGameObject" } },
        { "PowerUps/GodRay", new[] { "GodRay GodRay", " Clockwise Image", " AntiClockwise Image" } },
    };

    /// <summary>The Map's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { };

    /// <summary>
    /// Runs after the field initializers, so k_prefabs already exists and only gains entries here.
    /// </summary>
    static MapScene()
    {
        // Adds two entries per powerup, ten in all. For "Warp" they are
        // "Powerups/WarpPowerUpCollectable", holding one line "WarpPowerUpCollectable", and
        // "Powerups/BuffedWarpPowerUpCollectable".
        foreach (string powerup in new[] { "Aimline", "Bounce", "Sticky", "Warp", "IceWand" })
        {
            // The indexer assigns, so a key already in the table is replaced rather than causing a
            // throw.
            k_prefabs["Powerups/" + powerup + "PowerUpCollectable"] = new[] { powerup + "PowerUpCollectable" };
            k_prefabs["Powerups/Buffed" + powerup + "PowerUpCollectable"] = new[] { "Buffed" + powerup + "PowerUpCollectable" };
        }
    }

    /// <summary>The settings that the Map's scene or prefabs give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        // A component takes only the first case it matches, so order matters. For example, a
        // Transform named "Marker2" under LevelMarkers never reaches the CameraNodeAxisAdjusted
        // case, and a Transform named CameraNodeAxisAdjusted passes the first case only because
        // its name does not start with "Marker".
        switch (in_component)
        {
            // Only the name's last character counts. "Marker1" gives 10 + 15 * 0 = 10, "Marker3"
            // gives 10 + 15 * 2 = 40, and "Marker4" gives 55.
            case Transform place when place.name.StartsWith("Marker") && place.parent != null && place.parent.name == "LevelMarkers":
                // The markers lie along the segment's length (60 units), 15 apart, from 10 units past its start.
                place.localPosition = new Vector3(0, 0, 10 + 15 * (place.name[place.name.Length - 1] - '1'));
                break;
            // Matches the Animator on the CameraRail object of the segment table, which sits on
            // the parent of CameraNode.
            case Animator rail when rail.name == "CameraRail":
                // The rail's animation carries its camera node along the segment's length.
                AnimationClip clip = new AnimationClip { name = "Rail", length = 1 };
                // Both keys have a tangent of 60, which equals the rise of 60 over the one-second
                // clip. So the z position grows in a straight line: 0 at time 0, 30 at 0.5, and 60
                // at 1.
                clip.SetCurve("CameraNode", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0, 0, 60, 60), new Keyframe(1, 60, 60, 60)));
                // The rail's controller holds this single clip and nothing else.
                rail.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip } };
                break;
            // Only the MusicZone object has both a BoxCollider and a MapSegmentTrigger. The
            // detector's collider is a SphereCollider, so it never matches here.
            case BoxCollider music when music.GetComponent<MapSegmentTrigger>() != null:
                // The segment's music zone covers its length; the detector enters it where the camera looks.
                music.isTrigger = true;
                // With its centre at z 30 and a length of 80, the box runs from z -10 to 70. That
                // covers the markers at 10 to 55 and the camera node's travel from 0 to 60.
                music.center = new Vector3(0, 0, 30);
                // The box spans 100 units across (x -50 to 50) and 40 units high (y -20 to 20).
                music.size = new Vector3(100, 40, 80);
                // The segment's music track name is what ReportMarkers later logs as the current
                // music.
                music.GetComponent<MapSegmentTrigger>().m_musicTrackName = "BeachMusic";
                break;

            // Sets the world position and rotation here, unlike the local positions set for the
            // markers.
            case Transform node when node.name == "CameraNodeAxisAdjusted":
                // The rail's camera looks down on the segment's markers.
                node.position = new Vector3(0, 12, -6);
                // A 60 degree pitch about x tilts the view down from its height of 12 units toward
                // positive z, where the markers lie.
                node.rotation = Quaternion.Euler(60, 0, 0);
                break;
            // Picks the Digimarc close button, whose parent is DigimarcPanel and whose grandparent
            // is UIDigimarc. The other CloseButtons in the tables have grandparents that carry no
            // UIDigimarcController.
            case UnityEngine.UI.Button close when close.name == "CloseButton" && close.transform.parent.parent.GetComponent<UIDigimarcController>() != null:
                // The screen's last row: its pages and rows are in place for the controller's references.
                UIDigimarcController digimarc = close.transform.parent.parent.GetComponent<UIDigimarcController>();
                // DigimarcPanel becomes the main panel, and each Find below looks for a direct
                // child of it by name.
                digimarc.m_mainPanel = close.transform.parent;
                digimarc.m_innerPanel = digimarc.m_mainPanel.Find("InnerPanel");
                // The pages come in the same order as ContentPanel's names, so entry i is the page
                // named by the enum value at position i.
                digimarc.m_contentPanels = k_digimarcPages.Select(n => digimarc.m_mainPanel.Find(n)).ToArray();
                // The rows are listed in this fixed order, which is the order the controller's
                // array receives.
                digimarc.m_buttonPanels = new[] { "SinglePositive", "SingleNegative", "PositiveNegative" }.Select(n => digimarc.m_mainPanel.Find(n)).ToArray();
                digimarc.m_closeButton = close.transform;
                break;
            // This also matches MissingLevelMarker, which carries LevelMarkerData, so missing
            // markers go on the same layer as real ones.
            case LevelMarkerData marker:
                // Puts the marker's own GameObject, which holds its BoxCollider, on the SELECTABLE
                // layer.
                marker.gameObject.layer = (int)LayerConstant.SELECTABLE;
                break;
            case UnityEngine.UI.Image fill when fill.name == "Fill" && fill.transform.parent.name == "ProgressBarBacking":
                break;
            // In the tables, only the level card's EnergyHUDBar carries this controller, so it is
            // the bar that shows energy.
            case InventoryItemHUDController bar:
                bar.m_itemType = InventoryItemType.ENERGY;
                break;
            case MapCeremonyController ceremony:
                // Loads from the same path as the "Map/DustPuff" entry in k_prefabs.
                ceremony.m_dustParticlePrefab = Resources.Load<GameObject>("Map/DustPuff");
                break;
            case UIPowerupSelectionController powerups:
                // Builds a single pool named CeremonyPool of size 4, filled from the CeremonyIcon
                // prefab, whose table entry carries PooledGameObject.
                powerups.m_ceremonyPoolManager = new PoolsManagerComponent { m_poolInitialisers = new[] { new PoolsManagerComponent.PoolInitialiser
                    { m_name = "CeremonyPool", m_size = 4, m_population = new[] { Resources.Load<GameObject>("LevelHudUI/CeremonyIcon") } } } };
                break;
        }
    }

    /// <summary>Whether the player is back on the Map after Level_2, its markers reported.</summary>
    public static bool Done => s_step > 6 && !s_secondRun;

    /// <summary>
    /// Holds the markers system last reported. A different instance means the Map was built again,
    /// for example after coming back from a level.
    /// </summary>
    private static LevelMarkersSystem s_shownMarkers;
    /// <summary>
    /// Holds the last sale popup that was closed, so its title is logged once for each popup
    /// instance.
    /// </summary>
    private static SalesUIController s_saleClosed;
    /// <summary>
    /// Once set, this flag stays true for the rest of the run, so Done stays false from then on.
    /// </summary>
    private static bool s_secondRun;
    /// <summary>
    /// s_step is Play's stage from 0 to 7. s_stepFrame is the frame of the last stage change and
    /// measures the 30-frame waits. s_energy is the energy count just before Go is pressed.
    /// </summary>
    private static int s_step, s_stepFrame, s_energy;

    /// <summary>
    /// The player's part on the Map, once a frame: once the markers are built, reports each level's marker state, the
    /// energy and the timed chest. On the first visit after a win, closes the level card that the ceremony brings
    /// up, taps Level_2's marker at its screen point, reports the card and presses Go, then reports the energy spent;
    /// on a later visit, reports the markers once the map's ceremony is over.
    /// </summary>
    public static void Play()
    {
        LevelMarkersSystem markers = LevelMarkersSystem.GetInstance();
        // Waits until the markers system exists, marker 0 is built, and no scene transition is
        // loading; until then Play does nothing.
        if (markers == null || !markers.GetLevelMarker(0).HasValue() || AppSingleton<TransitionSystem>.GetInstance().IsLoading())
        {
            return;
        }
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        // Runs once for each build of the Map: it resets the stage, then reports the markers and
        // the timed chest.
        if (markers != s_shownMarkers)
        {
            s_shownMarkers = markers;
            // A later run of the start on the same saved data finds Level_2 unlocked already, or PigIsland's Map: the player only reports the Map.
            s_secondRun |= s_step == 0 && (!markers.GetLevelMarker("Level_2").HasValue() || markers.GetLevelMarker("Level_2").GetValue().CurrentState != LevelMarkerData.State.LOCKED);
            // The || is evaluated before the ?:. On the first visit the stage is 0 and the run is
            // not a second one, so the stage becomes 0. On the return from Level_2 the stage is
            // above 0, so it becomes 6, and only the after-ceremony report and the final step
            // remain.
            s_step = s_step > 0 || s_secondRun ? 6 : 0;
            // Starts the 30-frame wait from the moment the Map is built.
            s_stepFrame = Time.frameCount;
            ReportMarkers("built");
            // AvailableText and TimerText are direct children of TimedChestPanel, so Find by name
            // reaches them.
            Transform chest = Object.FindObjectOfType<UITimedRewardPanelController>().transform;
            // Logs, for both texts, whether each is active in the hierarchy and what it says.
            Debug.Log("[host] timed chest: available " + chest.Find("AvailableText").gameObject.activeInHierarchy + " \"" + chest.Find("AvailableText").GetComponent<TMPro.TMP_Text>().text
                      + "\", timer " + chest.Find("TimerText").gameObject.activeInHierarchy + " \"" + chest.Find("TimerText").GetComponent<TMPro.TMP_Text>().text + "\"");
        }
        // The new sale that the level-unlock event lists shows itself on arrival: the player reads it and closes it once its exit button has faded in.
        if (SceneSingleton<PopupManager>.GetInstance().GetDisplayedPopup() is SalesUIController sale && !Done)
        {
            // Returning early keeps every later step from running while the sale is up. The sale
            // is closed only once it allows dismissal and more than 30 frames have passed since
            // the last step.
            if (!sale.AllowDismissal() || Time.frameCount - s_stepFrame <= 30) return;
            if (sale != s_saleClosed) Debug.Log("[host] the new sale shows on arrival: " + sale.gameObject.FindChildByName("SaleTitle").GetValue().GetComponent<TMPro.TMP_Text>().text + "; pressing its ExitButton");
            s_saleClosed = sale;
            // Invoke runs the button's listeners directly, with no pointer event.
            sale.gameObject.FindChildByName("ExitButton").GetValue().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // Restarts the wait, so the next step comes at least 30 frames after the sale closes.
            s_stepFrame = Time.frameCount;
            return;
        }
        // Looks the card and its buttons up every frame, because the card is read whether or not
        // it is showing.
        LevelCardController card = Object.FindObjectOfType<LevelCardController>();
        UnityEngine.UI.Button go = card.gameObject.FindChildByName("GoButton").GetValue().GetComponent<UnityEngine.UI.Button>();
        UnityEngine.UI.Button close = card.gameObject.FindChildByName("CloseButton").GetValue().GetComponent<UnityEngine.UI.Button>();
        // The card counts as ready when it is visible, Go is interactable, Go's x scale has
        // reached 1, and more than 30 frames have passed since the last step.
        bool cardReady = card.IsVisible() && go.interactable && go.transform.localScale.x >= 1f && Time.frameCount - s_stepFrame > 30;
        // The Map counts as ready when the card is hidden, no map ceremony or popup is showing,
        // and the same 30-frame wait has passed.
        bool mapReady = !card.IsVisible() && !MapCeremonyController.GetInstance().IsCeremonyActive() && !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying() && Time.frameCount - s_stepFrame > 30;
        // Stage 0 is the first visit, where the ceremony after a win brings the card up before
        // anything is tapped.
        if (s_step == 0 && cardReady)
        {
            ReportCard(card, "the map's ceremony shows");
            Debug.Log("[host] pressing the card's CloseButton");
            // Closing this card is what lets mapReady become true for stage 1.
            close.onClick.Invoke();
            Next();
        }
        else if ((s_step == 1 || s_step == 6) && mapReady)
        {
            // Stage 1 is the first visit with the card closed. Stage 6 is the return from Level_2,
            // or any visit on a second run.
            ReportMarkers("after the ceremony");
            if (s_secondRun)
            {
                // The participant's score is read only while a challenge is active; otherwise "-"
                // is logged.
                SocialChallengeSystem challenge = AppSingleton<SocialChallengeSystem>.GetInstance();
                Debug.Log("[host] second run on the Map: tutorial BasicGameplayTutorialLevel1Room3 done " + AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("BasicGameplayTutorialLevel1Room3")
                          + ", challenge " + challenge.GetChallengeId() + " " + challenge.GetChallengeState() + ", my first level's score "
                          + (challenge.IsChallengeActive() ? challenge.GetParticipant(AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue()).LevelScores[0].ToString() : "-"));
            }
            // At stage 6 the report is the last step: the stage moves to 7 without tapping, and
            // Done becomes true unless this is a second run.
            if (s_step == 6)
            {
                Next();
                return;
            }
            Debug.Log("[host] tapping Level_2's marker");
            // Puts the finger down on Level_2's marker and moves to stage 2, which lifts it on the
            // next frame.
            Tap(TouchPhase.Began);
        }
        else if (s_step == 2)
        {
            // Down one frame, up the next, where the marker shows on the screen.
            Tap(TouchPhase.Ended);
        }
        else if (s_step == 3)
        {
            // Called with no touch, the frame after the finger is lifted, before the stage moves
            // on to wait for the card.
            Input.SetTouches();
            Next();
        }
        else if (s_step == 4 && cardReady)
        {
            ReportCard(card, "the tap shows");
            // Saves the energy before Go so that stage 5 can detect the change.
            s_energy = storage.GetAmount(InventoryItemType.ENERGY);
            // Logs whether the wheel of fortune will spin for Level_2 before Go is pressed.
            Debug.Log("[host] pressing GoButton: the wheel spins " + AppSingleton<WoFDataSystem>.GetInstance().ShouldSpinOnLevel(LevelsListSystem.GetInstance().GetLevelInfoForLevelName("Level_2")));
            go.onClick.Invoke();
            // Stage 5 has no wait of its own; it checks every frame until the energy differs.
            Next();
        }
        else if (s_step == 5 && storage.GetAmount(InventoryItemType.ENERGY) != s_energy)
        {
            // Logs the count before and after. The step advances on any change, whether the count
            // went up or down.
            Debug.Log("[host] Go spent energy: " + s_energy + " -> " + storage.GetAmount(InventoryItemType.ENERGY));
            Next();
        }
    }

    /// <summary>
    /// Each call sets one touch phase on Level_2's marker and moves the stage forward by one.
    /// </summary>
    private static void Tap(TouchPhase in_phase)
    {
        TapMarker("Level_2", in_phase);
        Next();
    }

    /// <summary>A finger down or up where the level's marker shows on the screen.</summary>
    public static void TapMarker(string in_level, TouchPhase in_phase)
    {
        // The level must have a marker, because GetValue is read with no check; the marker's world
        // position is used.
        Vector3 marker = LevelMarkersSystem.GetInstance().GetLevelMarker(in_level).GetValue().transform.position;
        // Camera.main projects the marker to pixels. Touch.position is a Vector2, so the depth in
        // z is dropped.
        Input.SetTouches(new Touch { fingerId = 0, phase = in_phase, position = Camera.main.WorldToScreenPoint(marker) });
    }

    /// <summary>
    /// Every stage change also restarts the frame count that the 30-frame waits measure from.
    /// </summary>
    private static void Next()
    {
        s_step++;
        s_stepFrame = Time.frameCount;
    }

    private static void ReportMarkers(string in_when)
    {
        LevelMarkersSystem markers = LevelMarkersSystem.GetInstance();
        string states = "";
        // Walks the markers from index 0 and stops at the first index with no marker.
        for (int i = 0; markers.GetLevelMarker(i).HasValue(); i++)
        {
            LevelMarkerData marker = markers.GetLevelMarker(i).GetValue();
            LevelsListSystem.LevelInfo level = LevelsListSystem.GetInstance().GetLevelInfoForLevelName(marker.LevelName);
            // A marker with an empty level name logs as "(missing)". A rank is added only when the
            // level is known and its highest rank is above 0, so a locked, unplayed level logs as
            // " Level_2:LOCKED".
            states += " " + (marker.LevelName == "" ? "(missing)" : marker.LevelName) + ":" + marker.CurrentState + (level != null && LevelProgressSystem.GetInstance().GetHighestRankForLevel(level) > 0 ? " rank " + LevelProgressSystem.GetInstance().GetHighestRankForLevel(level) : "");
        }
        // The line also logs the energy count and the current music track at that moment.
        Debug.Log("[host] map markers " + in_when + ":" + states + "; energy " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY)
                  + "; music \"" + AppSingleton<AudioSystem>.GetInstance().GetCurrentMusicTrack() + "\"");
    }

    /// <summary>
    /// Logs the card's title, its best-score text, the energy bar's text and the stored energy,
    /// labelled by how the card came up.
    /// </summary>
    public static void ReportCard(LevelCardController in_card, string in_how)
    {
        // LevelCardUIController sits on LevelCardCanvas, whose direct children include LevelTitle
        // and ScoreText.
        Transform canvas = in_card.GetComponentInChildren<LevelCardUIController>().transform;
        // MainBarText is found by name anywhere under the card; in the tables it belongs to the
        // EnergyHUDBar under RestockRoot.
        Debug.Log("[host] " + in_how + " the level card: \"" + canvas.Find("LevelTitle").GetComponent<TMPro.TMP_Text>().text + "\", best score " + canvas.Find("ScoreText").GetComponent<TMPro.TMP_Text>().text
                  + ", energy bar \"" + in_card.gameObject.FindChildByName("MainBarText").GetValue().GetComponent<TMPro.TMP_Text>().text + "\", energy " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));
    }
}
