// The Map scene's part of the start: its systems, objects, buttons and prefabs, the inspector settings they
// carry, and the player's part on the Map, in the table form that Program.cs reads.
using System.Collections.Generic;
using UnityEngine;

public static class MapScene
{
    /// <summary>The Map's systems, one GameObject a line.</summary>
    public static readonly string[] k_systems =
    {
        "TimeScaleSystem", "InputSystem", "PopupManager", "HighlightingSystem", "CreditsScreenManager",
        "MapStreamingSystem", "LevelMarkersSystem Map", "LevelMarkerAvatarSystem", "PigNemesisController", "TimedRewardSystem", "VillageBuildingSystem",
        "VillageConstructionSystem",
    };

    /// <summary>The Map's objects that the code finds by name (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects =
    {
        "MainCamera#MainCamera Camera", "SegmentContainer",
        "UIMapHudController Canvas UIMapHudController MapCeremonyController", " SocialButtonPanel Image Button", "  SocialTimerText TextMeshProUGUI", " SocialTimerPanel",
        " Settings", "  AudioButton Image Button", "   AudioImage Image UISpriteSetter", " MailButton Image Button", "  NotificationImage Image", " ZapparButton Image Button",
        " IslandSelectGroup", "  IslandSelectButton Image Button", " LastLevelButton Image Button UIButtonInteractionController", " LastLevelButtonLower Image Button",
        " SaleButton Image Button", "  TimerText TextMeshProUGUI", "  TimerBacking", " DigimarcButton Image Button", "  DigimarcOnIndicator", " ToonsTVButton Image Button",
        " GooglePlayButton Image Button", "  GooglePlayImage Image UISpriteSetter", " PremiumHUDBar CanvasGroup", " EnergyHUDBar",
        " TimedChestPanel UITimedRewardPanelController", "  Chest_Main Image UISpriteSetter", "  Chest_Secondary Image UISpriteSetter", "  TimerText TextMeshProUGUI", "  AvailableText TextMeshProUGUI",
        "PowerupCanvas Canvas", " UIPowerupSelectionController UIPowerupSelectionController", "  HorizontalScrollList UIScrollPopulator", "   Content",
        " UIPowerupPurchasePanelController UIPowerupPurchasePanelController", "  MainPanel", "   TitleBacking", "    TitleLabel TextMeshProUGUI UILocalisedTextSetter",
        "   PackImage Image UISpriteSetter", "   GetButton Image Button UIAttentionSeeker", "   DescriptionLabel TextMeshProUGUI UILocalisedTextSetter", "   PackSizeLabel TextMeshProUGUI",
        "   PriceBacking", "    PriceLabel TextMeshProUGUI InlineGraphicManager", "   CloseButton Image Button", "   PriceFlash Image",
        "LevelCard", " LevelCardRig", "  LevelCardCamera Camera",
        " LevelCardController LevelCardController BlurImageController WoFController", "  Blur RawImage", "  LevelCard3DPanel Animator", "   WoodPanel_mesh MeshRenderer",
        "  Panel", "   Canvas", "    LevelCardCanvas Canvas LevelCardUIController", "     LevelTitle TextMeshProUGUI", "     ScoreText TextMeshProUGUI", "     ObjectiveImage Image UISpriteSetter",
        "     GoButton Image Button UIAttentionSeeker", "     CloseButton Image Button",
        "  EnergyHUDBar InventoryItemHUDController EnergyUsedUICeremonyController", "   MainBarBacking", "    Icon Image UISpriteSetter GleamAnimator", "    IconUsage Image", "    Flash Image",
        "    MainBarText TextMeshProUGUI", "   ProgressBarText TextMeshProUGUI", "   ProgressBarBacking", "    Fill Image",
        "  RestockRoot", "   PremiumHUDBar CanvasGroup", "   EnergyRestockPanel EnergyRestockPanelController", "    FreeText", "    MainPanel", "     EnergyIcon Image", "     CloseButton Image Button",
        "     Heading", "      HeadingText TextMeshProUGUI UILocalisedTextSetter", "     UpperBG", "      TextLineTime TextMeshProUGUI", "      TextLine1 TextMeshProUGUI", "      ShadowImage Image",
        "     AskPanel", "      AskButton Image Button", "       Text TextMeshProUGUI", "      EnergyIcon Image", "      EnergyIconStarburst Image", "      AskEnergyAmount TextMeshProUGUI", "      FBAskButton Image Button",
        "     WatchPanel", "      WatchButton Image Button", "       Text TextMeshProUGUI", "      TVIcon Image", "      WatchEnergyAmount TextMeshProUGUI", "      EnergyIcon Image", "      EnergyIconStarburst Image",
        "     LowerBG", "      SpeechImage Image", "       Text TextMeshProUGUI", "      Red Image", "      RefillButton Image Button UIAttentionSeeker", "       Text TextMeshProUGUI",
        "      EnergyIcon Image", "      EnergyIconStarburst Image", "      PremiumCost TextMeshProUGUI", "       Image Image", "      FullText TextMeshProUGUI",
        "    RequestEnergyPanel RequestEnergyPanelController", "     TitleText TextMeshProUGUI", "     ScrollList UIRectScrollController UIScrollPopulator", "      Content",
        "  WheelOfFortune Animator", "   Wheel_Position", "  OutcomeNodeMain", "   Slot1", "    Icon Image UISpriteSetter", "  Bird Animator",
        "  WoFCanvas Canvas", "   WoFContText TextMeshProUGUI", "   WoFRespinButton Image Button", "   WoFGoButton Image Button", "   WoFRespinCostText TextMeshProUGUI",
    };

    /// <summary>A map segment's additive scene: "{scene}" is the segment's name; one marker place a level, and the camera's rail.</summary>
    public static readonly string[] k_segment =
    {
        "{scene}_Container", " LevelMarkers", "  Marker1", "  Marker2", "  Marker3", "  Marker4",
        " CameraRail Animator CameraRail", "  CameraNode", "   CameraNodeAxisAdjusted",
    };

    /// <summary>The Map's buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons = { };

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
        { "Map/DustPuff", new[] { "DustPuff ParticleSystem" } },
        { "ParticleEffects/ZapparAwardImpact", new[] { "ZapparAwardImpact ParticleSystem" } },
        { "LevelHudUI/CeremonyIcon", new[] { "CeremonyIcon Image UISpriteSetter PooledGameObject" } },
        { "PowerUps/GodRay", new[] { "GodRay GodRay", " Clockwise Image", " AntiClockwise Image" } },
    };

    /// <summary>The Map's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { };

    static MapScene()
    {
        foreach (string powerup in new[] { "Aimline", "Bounce", "Sticky", "Warp", "IceWand" })
        {
            k_prefabs["Powerups/" + powerup + "PowerUpCollectable"] = new[] { powerup + "PowerUpCollectable" };
            k_prefabs["Powerups/Buffed" + powerup + "PowerUpCollectable"] = new[] { "Buffed" + powerup + "PowerUpCollectable" };
        }
    }

    /// <summary>The settings that the Map's scene or prefabs give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case Transform place when place.name.StartsWith("Marker") && place.parent != null && place.parent.name == "LevelMarkers":
                place.localPosition = new Vector3(0, 0, 4 * (place.name[place.name.Length - 1] - '1'));
                break;
            case Transform node when node.name == "CameraNodeAxisAdjusted":
                // The rail's camera looks down on the segment's markers.
                node.position = new Vector3(0, 12, -6);
                node.rotation = Quaternion.Euler(60, 0, 0);
                break;
            case LevelMarkerData marker:
                marker.gameObject.layer = (int)LayerConstant.SELECTABLE;
                break;
            case UnityEngine.UI.Image fill when fill.name == "Fill" && fill.transform.parent.name == "ProgressBarBacking":
                break;
            case InventoryItemHUDController bar:
                bar.m_itemType = InventoryItemType.ENERGY;
                break;
            case MapCeremonyController ceremony:
                ceremony.m_dustParticlePrefab = Resources.Load<GameObject>("Map/DustPuff");
                break;
            case UIPowerupSelectionController powerups:
                powerups.m_ceremonyPoolManager = new PoolsManagerComponent { m_poolInitialisers = new[] { new PoolsManagerComponent.PoolInitialiser
                    { m_name = "CeremonyPool", m_size = 4, m_population = new[] { Resources.Load<GameObject>("LevelHudUI/CeremonyIcon") } } } };
                break;
        }
    }

    private static LevelMarkersSystem s_shownMarkers;

    /// <summary>The player's part on the Map, once a frame: once the markers are built, reports each level's marker state and energy.</summary>
    public static void Play()
    {
        LevelMarkersSystem markers = LevelMarkersSystem.GetInstance();
        if (markers == null || markers == s_shownMarkers || !markers.GetLevelMarker(0).HasValue() || AppSingleton<TransitionSystem>.GetInstance().IsLoading())
        {
            return;
        }
        s_shownMarkers = markers;
        string states = "";
        for (int i = 0; markers.GetLevelMarker(i).HasValue(); i++)
        {
            LevelMarkerData marker = markers.GetLevelMarker(i).GetValue();
            states += " " + (marker.LevelName == "" ? "(missing)" : marker.LevelName) + ":" + marker.CurrentState;
        }
        Debug.Log("[host] map markers" + states + "; energy " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));
    }
}
