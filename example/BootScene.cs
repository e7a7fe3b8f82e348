// The boot scene's part of the start (HatchSync): the app-wide systems, the scene's own systems and objects, its
// buttons, and the app-wide prefabs, in the table form that Program.cs reads.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
        "ZapparController ZapparController", "AndroidPermissionsZappar AndroidPermissionsControllerZappar",
        "AndroidPermissionsDigimarc AndroidPermissionsControllerDigimarc",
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

    /// <summary>The project's physics settings: the layer pairs that do not collide (a warping bird passes through blocks and characters).</summary>
    private static readonly LayerConstant[][] k_ignoredLayerPairs =
    {
        new[] { LayerConstant.CHARACTER_WARPING, LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE }, new[] { LayerConstant.CHARACTER_WARPING, LayerConstant.CHARACTER },
    };

    /// <summary>As the engine does when it starts, before the first scene (whose InitialiseSystem reads it into its layer masks): the layer collision matrix.</summary>
    public static void SetPhysics()
    {
        foreach (LayerConstant[] pair in k_ignoredLayerPairs) Physics.IgnoreLayerCollision((int)pair[0], (int)pair[1]);
    }

    /// <summary>The boot's buttons that the player presses once shown: none, Play presses them in their order.</summary>
    public static readonly string[] k_presses = { };

    /// <summary>The start button that the player pressed last, and the frame of the last press.</summary>
    private static GameObject s_startPressed;
    private static int s_lastPress = -1;

    /// <summary>
    /// The device's and the player's part at the boot, once a frame: the device answers that it can run Zappar; the
    /// player, once the menu's buttons have faded in, presses the Zappar button (the camera is refused, there is no
    /// Android) and then the start button.
    /// </summary>
    public static void Play()
    {
        PluginHandler plugins = AppSingleton<PluginHandler>.GetInstance();
        if (s_lastPress == -1 && plugins != null)
        {
            s_lastPress = -k_pressInterval;
            plugins.ZapparCompatibilityResponse("yes");
        }
        GameObject start = GameObject.Find("StartButton");
        GameObject zappar = GameObject.Find("ZapparButton");
        if (SceneManager.GetActiveScene().name != "HatchSync" || start == null || start == s_startPressed || !FadedIn(start) || (zappar != null && !FadedIn(zappar))
            || Time.frameCount - s_lastPress < k_pressInterval)
        {
            return;
        }
        GameObject button = zappar != null && s_lastPress < 0 ? zappar : start;
        s_lastPress = button == zappar ? Time.frameCount : -k_pressInterval;
        s_startPressed = button == start ? start : null;
        Debug.Log("[host] pressing " + button.name);
        // As the engine does for a click handler: an exception is logged and the frame loop goes on.
        try { button.GetComponent<Button>().onClick.Invoke(); }
        catch (System.Exception e) { Debug.LogException(e); }
    }

    private const int k_pressInterval = 30;

    private static bool FadedIn(GameObject in_button)
    {
        return in_button.GetComponent<CanvasGroup>().alpha >= 1f;
    }
}
