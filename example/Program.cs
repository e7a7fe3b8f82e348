// The start: a short console host that does the engine's part. It creates each scene's objects as the scene
// holds them (one GameObject a system, named after it; each scene's tables in its own file) and runs the frame
// loop until the app quits or the frame count given on the command line (default 9000, five minutes of game time)
// runs out. The player is the host too: it presses each scene's buttons once they are shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Program
{
    /// <summary>Each scene's own systems, by the scene's name in SceneLoadSystem; the boot scene's come after the app-wide ones.</summary>
    private static readonly Dictionary<string, string[]> k_sceneSystems = new Dictionary<string, string[]>
    {
        { "HatchSync", BootScene.k_systems },
        { "Transition", new[] { "TimeScaleSystem", "InputSystem" } },
        { "IslandSelection", new[] { "TimeScaleSystem", "InputSystem", "IslandSelectionSystem" } },
        { "Map", MapScene.k_systems },
        { MapScreens.k_villageSegment, new string[0] },
        { "UIStorefront", new string[0] },
        { "UISocialChallenge", SocialChallengeScene.k_systems },
        { "Level", LevelScene.k_systems.Concat(LevelPowers.k_systems).Concat(RoomMechanics.k_systems).ToArray() },
        { "UIDialog", new string[0] },
    };

    /// <summary>
    /// Each scene's objects that the code finds by name: one object a line, "Name Component...", indented one
    /// space a level under the line above; "Name#Tag" gives a tag. Objects get a RectTransform.
    /// </summary>
    private static readonly Dictionary<string, string[]> k_sceneObjects = new Dictionary<string, string[]>
    {
        { "HatchSync", BootScene.k_objects },
        { "Map", MapScene.k_objects.Concat(AudioAndDebug.k_mapObjects).Concat(MapScreens.k_objects).ToArray() },
        { MapScreens.k_villageSegment, MapScreens.k_village },
        { "UIStorefront", MapScreens.k_storefront },
        { "UISocialChallenge", SocialChallengeScene.k_objects },
        { "IslandSelection", IslandSelectionScene.k_objects },
        { "Level", LevelScene.k_objects.Concat(MysteryBoxBoard.k_objects).Concat(LevelPowers.k_objects).ToArray() },
        { "Room", LevelScene.k_room },
        { "Segment", MapScene.k_segment },
        { "UIDialog", DialogScene.k_objects },
    };

    /// <summary>The buttons that the scenes wire to a system's method: button name ("Parent/Name" where two share a name), system, method, and the component where it is not named as its object.</summary>
    private static readonly string[][] k_buttonWiring = BootScene.k_buttons.Concat(LevelScene.k_buttons).Concat(MapScene.k_buttons).Concat(AudioAndDebug.k_buttons).Concat(MysteryBoxBoard.k_buttons).Concat(LevelPowers.k_buttons).Concat(MapScreens.k_buttons).ToArray();

    /// <summary>The prefabs that the game loads by path, laid out as the scene objects above.</summary>
    private static readonly Dictionary<string, string[]>[] k_prefabs = { BootScene.k_prefabs, LevelScene.k_prefabs, MapScene.k_prefabs, AudioAndDebug.k_prefabs, MysteryBoxBoard.k_prefabs, LevelPowers.k_prefabs, MapScreens.k_prefabs, SocialChallengeScene.k_prefabs, SocialTicket.k_prefabs, LevelBirds.k_prefabs, WheelPrize.k_prefabs };

    /// <summary>The buttons that the host presses, as a player would, once they are shown, grown and faded in.</summary>
    private static readonly string[] k_playerPresses = BootScene.k_presses.Concat(LevelScene.k_presses).Concat(MapScene.k_presses).Concat(MysteryBoxBoard.k_presses).Concat(LevelPowers.k_presses).Concat(DialogScene.k_presses).ToArray();

    /// <summary>The frames that a player takes between two presses.</summary>
    private const int k_pressInterval = 30;
    private static int s_lastPress = -k_pressInterval;
    /// <summary>The frames that a player takes to react to a button that has come up.</summary>
    private const int k_reactionFrames = 10;
    private static readonly HashSet<string> s_pressed = new HashSet<string>();
    private static readonly Dictionary<string, int> s_shownSince = new Dictionary<string, int>();

    private static Assembly s_game;
    private static GameObject s_prefabHolder;
    private static readonly Dictionary<string, GameObject> s_sceneNamed = new Dictionary<string, GameObject>();
    private static readonly Dictionary<string, GameObject> s_prefabCache = new Dictionary<string, GameObject>();

    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 9000;
        s_game = typeof(AppSingleton<>).Assembly;
        EngineLoop.SceneBuilder = BuildScene;
        Resources.PrefabProvider = BuildPrefab;
        MapScreens.ListStoreProducts();
        SceneManager.BuildScenes.AddRange(new[] { "HatchSync", "Level", "Map", "UISocialChallenge", "Transition", "IslandSelection" });

        BootScene.SetPhysics();
        Debug.Log("[host] loading scene HatchSync");
        SceneManager.LoadSceneNow("HatchSync");
        string scene = SceneManager.GetActiveScene().name;
        for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
        {
            EngineLoop.Tick(1f / 30f);
            PressShownButtons();
            LevelPowers.Play();
            LevelBirds.Play();
            LevelScene.Play();
            MapScene.Play();
            BootScene.Play();
            AudioAndDebug.Play();
            MysteryBoxBoard.Play();
            RoomMechanics.Play();
            MapScreens.Play();
            SocialTicket.Play();
            SocialChallengeScene.Play();
            IslandSelectionScene.Play();
            WheelPrize.Play();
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
        // A level's scene is named after the level, its rooms' additive scenes after the room.
        string kind = k_sceneSystems.ContainsKey(in_name) ? in_name : in_name.Contains("_Room") ? "Room" : in_name.Contains("_Segment") ? "Segment" : "Level";
        List<string> names = new List<string>();
        if (in_name == "HatchSync") names.AddRange(BootScene.k_appObjects);
        if (k_sceneSystems.TryGetValue(kind, out string[] own)) names.AddRange(own);

        // An additive scene (a room, a map segment, a screen over the Map) adds its named objects to the active scene's.
        if (SceneManager.GetActiveScene().name == in_name) s_sceneNamed.Clear();
        HashSet<GameObject> earlier = new HashSet<GameObject>(s_sceneNamed.Values);
        if (k_sceneObjects.TryGetValue(kind, out string[] tree)) BuildTree(tree.Select(l => l.Replace("{scene}", in_name)).ToArray(), null);
        if (RoomMechanics.k_rooms.TryGetValue(in_name, out string[] mechanics)) BuildTree(mechanics, GameObject.Find(in_name + "_Container").transform);
        if (SocialTicket.k_rooms.TryGetValue(in_name, out string[] loot)) BuildTree(loot, GameObject.Find(in_name + "_Container").transform);
        if (WheelPrize.k_rooms.TryGetValue(in_name, out string[] drops)) BuildTree(drops, GameObject.Find(in_name + "_Container").transform);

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

        foreach (string[] wiring in kind == "Room" ? new string[0][] : k_buttonWiring)
        {
            GameObject button = s_sceneNamed.TryGetValue(wiring[0], out GameObject b) ? b : null;
            GameObject system = GameObject.Find(wiring[1]);
            if (button == null || system == null || earlier.Contains(button)) continue;
            Component target = system.GetComponent(wiring.Length > 3 ? wiring[3] : wiring[1]);
            Action method = (Action)Delegate.CreateDelegate(typeof(Action), target, wiring[2]);
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => method());
        }
    }

    /// <summary>Creates the objects of a tree table (see k_sceneObjects) and returns its first object.</summary>
    private static GameObject BuildTree(string[] in_lines, Transform in_parent)
    {
        List<Transform> levels = new List<Transform> { in_parent };
        List<GameObject> created = new List<GameObject>();
        foreach (string line in in_lines)
        {
            int depth = line.Length - line.TrimStart(' ').Length;
            string[] parts = line.Trim().Split(' ');
            string[] nameTag = parts[0].Split('#');
            GameObject go = new GameObject(nameTag[0], typeof(RectTransform));
            if (nameTag.Length > 1) go.tag = nameTag[1];
            go.SetActive(false);
            go.transform.SetParent(levels[depth], false);
            foreach (string typeName in parts.Skip(1)) go.AddComponent(FindType(typeName));
            foreach (Component component in go.GetComponents<Component>())
            {
                LevelScene.Inspect(component);
                MapScene.Inspect(component);
                AudioAndDebug.Inspect(component);
                MysteryBoxBoard.Inspect(component);
                LevelPowers.Inspect(component);
                RoomMechanics.Inspect(component);
                DialogScene.Inspect(component);
                MapScreens.Inspect(component);
                SocialChallengeScene.Inspect(component);
                // Its settings (every box collider an island) are the island scene's own.
                if (SceneManager.GetActiveScene().name == "IslandSelection") IslandSelectionScene.Inspect(component);
                SocialTicket.Inspect(component);
                LevelBirds.Inspect(component);
                WheelPrize.Inspect(component);
            }
            if (levels.Count <= depth + 1) levels.Add(null);
            levels[depth + 1] = go.transform;
            created.Add(go);
            if (in_parent == null) s_sceneNamed[go.name] = s_sceneNamed[go.transform.parent?.name + "/" + go.name] = go;
        }
        // Woken as a scene load does: each tree with its children in place.
        for (int i = created.Count - 1; i >= 0; i--) created[i].SetActive(true);
        return created.FirstOrDefault();
    }

    private static Type FindType(string in_name)
    {
        return s_game.GetType(in_name) ?? typeof(GameObject).Assembly.GetTypes().First(t => t.Name == in_name && typeof(Component).IsAssignableFrom(t));
    }


    /// <summary>
    /// Resources.Load's prefabs: each is built once, active, under an inactive holder kept across scenes, so that
    /// the template never wakes and Instantiate's copies do.
    /// </summary>
    private static GameObject BuildPrefab(string in_path)
    {
        string[] tree = k_prefabs.Select(d => d.TryGetValue(in_path, out string[] t) ? t : null).FirstOrDefault(t => t != null);
        if (tree == null)
        {
            Debug.Log("[host] no prefab " + in_path);
            return null;
        }
        if (s_prefabHolder == null)
        {
            s_prefabHolder = new GameObject("Prefabs");
            s_prefabHolder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(s_prefabHolder);
        }
        if (!s_prefabCache.TryGetValue(in_path, out GameObject prefab)) s_prefabCache[in_path] = prefab = BuildTree(tree, s_prefabHolder.transform);
        return prefab;
    }

    /// <summary>Presses each button in k_playerPresses that has been shown, grown and fully faded in for a player's reaction time, once a showing.</summary>
    private static void PressShownButtons()
    {
        foreach (string name in k_playerPresses)
        {
            GameObject go = s_sceneNamed.TryGetValue(name, out GameObject b) && b != null && b.activeInHierarchy ? b : null;
            CanvasGroup group = go != null ? go.GetComponent<CanvasGroup>() : null;
            bool shown = go != null && (group == null || group.alpha >= 1f) && go.transform.localScale.x >= 1f && go.GetComponent<UnityEngine.UI.Button>().interactable;
            // A button is pressed once each time it is shown.
            if (!shown) s_pressed.Remove(name);
            if (!shown) s_shownSince.Remove(name);
            else if (!s_shownSince.ContainsKey(name)) s_shownSince[name] = Time.frameCount;
            if (!shown || s_pressed.Contains(name) || Time.frameCount - s_shownSince[name] < k_reactionFrames || Time.frameCount - s_lastPress < k_pressInterval) continue;
            s_pressed.Add(name);
            s_lastPress = Time.frameCount;
            Debug.Log("[host] pressing " + name);
            // As the engine does for a click handler: an exception is logged and the frame loop goes on.
            try { go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
