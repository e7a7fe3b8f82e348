// The start: a short console host that does the engine's part. It creates each scene's objects as the scene
// holds them (one GameObject a system, named after it) and runs the frame loop until the app quits or the
// frame count given on the command line (default 600, about 20 s of game time) runs out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// The app-wide systems that the boot scene holds, one GameObject a line, InitialiseSystem first. The online
    /// systems share one GameObject with MilenorInitSystem, which finds them there.
    /// </summary>
    private static readonly string[] k_appObjects =
    {
        "InitialiseSystem", "GameEventSystem", "TimedEventSystem", "SceneLoadSystem", "TransitionSystem", "FadeScreenController",
        "AudioSystem", "AssetBundleLoaderSystem", "TaggedResourceLoadSystem", "LocalisationSystem", "FontLocalisationSystem",
        "ToggleLocalisationSystem", "AnalyticsEventSystem", "AnalyticsStorageSystem", "MiscellaneousStorage", "OfflineManager",
        "MilenorInitSystem LocalUserSystem ServerTime AssetsSystem MessageCenter ToonsManager IAPSystem LeaderboardSystem OnlineStorageSystem",
        "MultiPartDownloadSystem", "DownloadManager", "AssetDownloadGatingDialog", "AvatarSystem",
        "FriendsManager", "FriendsStorageSystem", "FakeFriendDataSystem", "AdsSystem", "NotificationSystem", "PlayerInventory",
        "DiffInventory", "PlayerXP", "BirdXPSystem", "LevelsListSystem", "LevelProgressSystem", "MapDataSystem", "MapPiecesSystem",
        "VillageStorageSystem", "SalesProgressSystem", "SocialChallengeSystem", "GiftingSystem", "VirtualGiftingSystem",
        "TutorialSystem", "GoldChestCeremonySystem", "AdaptiveDifficultySystem", "AchievementSystem", "ContentTriggeringSystem",
        "GatingSystem", "WoFDataSystem", "ThemeTimeOfDaySystem", "BlurSystem", "MessageBoxSystem", "PluginHandler",
        "DigimarcStateSystem", "DebugUIToggleSystem", "OnScreenLog", "GoogleCloudMessagingListener",
    };

    /// <summary>Each scene's own systems, by the scene's name in SceneLoadSystem.</summary>
    private static readonly Dictionary<string, string[]> k_sceneSystems = new Dictionary<string, string[]>
    {
        { "HatchSync", new[] { "TimeScaleSystem", "InputSystem", "SplashScreenSystem", "MilenorSyncSystem" } },
        { "Transition", new[] { "TimeScaleSystem", "InputSystem" } },
        { "IslandSelection", new[] { "TimeScaleSystem", "InputSystem", "IslandSelectionSystem" } },
        { "Map", new[] { "TimeScaleSystem", "InputSystem", "PopupManager", "HighlightingSystem", "CreditsScreenManager",
                         "MapStreamingSystem", "LevelMarkersSystem", "UIMapHudController", "MysteryBoxSystem", "TimedRewardSystem", "VillageBuildingSystem",
                         "VillageConstructionSystem", "MapCeremonyController" } },
        { "Level", new[] { "TimeScaleSystem", "InputSystem", "CutsceneManager", "SceneStateSystem", "PopupManager", "RoomSystemManager", "LauncherSystem",
                           "AimingSystem", "PowerUpSystem", "ObjectiveHUDSystem", "UILevelHUDController", "PauseSystem",
                           "WinSequenceController", "FailSequenceController" } },
    };

    private static Assembly s_game;

    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        s_game = typeof(AppSingleton<>).Assembly;
        EngineLoop.SceneBuilder = BuildScene;
        SceneManager.BuildScenes.AddRange(new[] { "HatchSync", "Level", "Map", "UISocialChallenge", "Transition", "IslandSelection" });

        Debug.Log("[host] loading scene HatchSync");
        SceneManager.LoadSceneNow("HatchSync");
        string scene = SceneManager.GetActiveScene().name;
        for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
        {
            EngineLoop.Tick(1f / 30f);
            if (SceneManager.GetActiveScene().name != scene)
            {
                scene = SceneManager.GetActiveScene().name;
                Debug.Log("[host] frame " + i + ": now in scene " + scene);
            }
        }
        Debug.Log("[host] stopped after " + Time.frameCount + " frames in scene " + scene);
    }

    private static void BuildScene(string in_name)
    {
        List<string> names = new List<string>();
        if (in_name == "HatchSync") names.AddRange(k_appObjects);
        if (k_sceneSystems.TryGetValue(in_name, out string[] own)) names.AddRange(own);
        else names.AddRange(k_sceneSystems["Level"]);

        List<string> missing = new List<string>();
        int created = 0;
        foreach (string line in names)
        {
            string[] typeNames = line.Split(' ');
            List<Type> types = new List<Type>();
            foreach (string typeName in typeNames)
            {
                Type type = s_game.GetType(typeName);
                if (type != null && typeof(Component).IsAssignableFrom(type)) types.Add(type);
                else missing.Add(typeName);
            }
            // Components are added to an inactive object and woken together, as a scene's objects are.
            GameObject go = new GameObject(typeNames[0]);
            go.SetActive(false);
            foreach (Type type in types) go.AddComponent(type);
            go.SetActive(true);
            created += types.Count;
        }
        Debug.Log("[host] scene " + in_name + ": " + created + " systems created" +
                  (missing.Count > 0 ? "; not in the build yet: " + string.Join(", ", missing) : ""));
    }
}
