// The boot scene's part of the start (HatchSync): the app-wide systems, the scene's own systems and objects, its
// buttons, and the app-wide prefabs, in the table form that Program.cs reads.
using System.Collections.Generic;

public static class BootScene
{
    /// <summary>
    /// The app-wide systems that the boot scene holds, one GameObject a line, InitialiseSystem first. The online
    /// systems share one GameObject with MilenorInitSystem, which finds them there.
    /// </summary>
    public static readonly string[] k_appObjects =
    {
        "InitialiseSystem", "GameEventSystem", "TimedEventSystem", "SceneLoadSystem", "TransitionSystem", "FadeScreenController",
        "AudioSystem", "AssetBundleLoaderSystem", "TaggedResourceLoadSystem", "LocalisationSystem", "FontLocalisationSystem",
        "ToggleLocalisationSystem", "AnalyticsEventSystem", "AnalyticsStorageSystem", "MiscellaneousStorage", "OfflineManager",
        "MilenorInitSystem LocalUserSystem ServerTime AssetsSystem MessageCenter ToonsManager IAPSystem LeaderboardSystem OnlineStorageSystem",
        "MultiPartDownloadSystem", "DownloadManager", "AssetDownloadGatingDialog", "AvatarSystem",
        "FriendsStorageSystem", "FakeFriendDataSystem", "AdsSystem", "NotificationSystem", "PlayerInventory",
        "DiffInventory", "PlayerXP", "BirdXPSystem", "LevelsListSystem", "LevelProgressSystem", "MapDataSystem", "MapPiecesSystem",
        "VillageStorageSystem", "SalesProgressSystem", "SocialChallengeSystem", "GiftingSystem", "VirtualGiftingSystem",
        "TutorialSystem", "GoldChestCeremonySystem", "AdaptiveDifficultySystem", "AchievementSystem", "ContentTriggeringSystem",
        "GatingSystem", "WoFDataSystem", "ThemeTimeOfDaySystem", "BlurSystem", "MessageBoxSystem", "PluginHandler",
        "DigimarcStateSystem", "DebugUIToggleSystem", "OnScreenLog", "GoogleCloudMessagingListener",
    };

    /// <summary>The boot scene's own systems.</summary>
    public static readonly string[] k_systems = { "TimeScaleSystem", "InputSystem", "SplashScreenSystem", "MilenorSyncSystem" };

    /// <summary>The boot scene's objects that the code finds by name (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects =
    {
        "MainCamera#MainCamera Camera", "LoadingCanvas Canvas", " ScreenFit", "  TagSplash Image", "  GameSplash Image", "  GameSplashBlurred Image",
        " Title", " StartButton CanvasGroup Button", "  PlayIcon Image", " ClearButton Button",
        " ZapparButton CanvasGroup Button", " LoadingText TextMeshProUGUI", " LoadingBar", "  Fill Image",
    };

    /// <summary>The boot scene's buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "StartButton", "MilenorSyncSystem", "OnStartPressed" },
        new[] { "ClearButton", "MilenorSyncSystem", "OnResetStartPressed" },
        new[] { "ZapparButton", "MilenorSyncSystem", "OnZapparPressed" },
    };

    /// <summary>The prefabs that the app-wide systems load by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "MessageBoxUI", new[] { "MessageBoxUI Canvas UIMessageBoxController BlurImageController", " Blur RawImage",
                                  " NotifyUI HideableObject", "  MessageText TextMeshProUGUI", "  ConfirmButton Button", "   ConfirmText TextMeshProUGUI",
                                  "  CancelButton Button", "   CancelText TextMeshProUGUI", "  LoadingBar", "   Fill Image" } },
        { "Transition/Transition", new[] { "Transition Canvas TransitionController", " Container", "  CenterCloud Image",
                                           "  LoadingObject Image LoadingAnimController", "   LoadingAnim", "    LoadingImage Image" } },
        { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } },
    };

    /// <summary>The boot's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { "StartButton" };
}
