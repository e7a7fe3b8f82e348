// The island selection screen in the start (the IslandSelection scene that the village's island button loads): the
// objects that IslandSelectionSystem finds by name, where they stand, and the player's tap on an island.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class IslandSelectionScene
{
    /// <summary>The scene's objects that the code finds by name (see Program.k_sceneObjects): its UI, camera rail, locator configs and islands.</summary>
    public static readonly string[] k_objects =
    {
        "IslandSelectionUI", " Canvas Canvas IslandSelectionUI", "  LocationName TextMeshProUGUI", "  ContinueButton Image Button", "  TutorialButton",
        "CameraRail", " MainCamera#MainCamera Camera",
        "LocatorConfigContainer", " LocatorConfig_DigimarcLocked", "  Island_1", "   CameraNode", "  POI_PiggyShip", "   CameraNode", "  Island_2", "   CameraNode",
        " LocatorConfig_DigimarcUnlocked", "  Island_1", "   CameraNode", "  Island_2", "   CameraNode",
        "ObjectContainer", " BirdIsland#LevelMarker BoxCollider", " PigIsland#LevelMarker BoxCollider", " PiggyShip",
    };

    /// <summary>The locators' places along the rail: the islands and the ship between them.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case Transform locator when locator.parent != null && locator.parent.name.StartsWith("LocatorConfig_"):
                locator.position = new Vector3(locator.name == "Island_1" ? 0 : locator.name == "Island_2" ? 20 : 10, 0, 0);
                break;
            case Camera camera when camera.transform.parent != null && camera.transform.parent.name == "CameraRail":
                camera.transform.localPosition = new Vector3(0, 0, -10);
                camera.transform.localRotation = Quaternion.identity;
                break;
            case BoxCollider island:
                island.gameObject.layer = (int)LayerConstant.SELECTABLE;
                island.size = new Vector3(4, 4, 4);
                break;
            case UnityEngine.UI.Button toMap when toMap.name == "ContinueButton":
                toMap.onClick.AddListener(() => SceneSingleton<IslandSelectionSystem>.GetInstance().OnToMapPressed());
                break;
        }
    }

    private static int s_frame;

    /// <summary>
    /// The player's part: once the camera has come to rest on the ship between the islands, swipes to the island to
    /// play on; once its name shows, reads it and taps the island, as a touch down and up on it.
    /// </summary>
    public static void Play()
    {
        if (SceneManager.GetActiveScene().name != "IslandSelection" || SceneSingleton<IslandSelectionSystem>.GetInstance() == null) return;
        GameObject island = GameObject.Find(AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked("PigIsland") && AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland() == "BirdIsland" ? "PigIsland" : "BirdIsland");
        if (++s_frame < 90 || island == null) return;
        TMPro.TMP_Text name = GameObject.Find("LocationName")?.GetComponent<TMPro.TMP_Text>();
        Vector3 at = Camera.main.WorldToScreenPoint(island.transform.position);
        if (s_frame < 96)
        {
            // A finger drawn across the screen towards the far island, 130 pixels a frame, then lifted where it stopped.
            float x = island.transform.position.x > Camera.main.transform.position.x ? 1400 - 130 * (s_frame - 90) : 500 + 130 * (s_frame - 90);
            if (s_frame == 90) Debug.Log("[host] island selection: the camera rests on the ship, its name shown " + (name != null && name.gameObject.activeInHierarchy) + "; swiping to " + island.name);
            Input.SetTouches(new Touch { fingerId = 0, phase = s_frame == 90 ? TouchPhase.Began : s_frame == 95 ? TouchPhase.Ended : TouchPhase.Moved, position = new Vector2(x, 540) });
        }
        else if (s_frame == 96) Input.SetTouches();
        else if (s_frame < 200 && (name == null || !name.gameObject.activeInHierarchy || name.text == "")) return;
        else if (s_frame < 1000)
        {
            Debug.Log("[host] island selection shows \"" + name?.text + "\"; PigIsland unlocked " + AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked("PigIsland")
                      + "; tapping " + island.name + " at " + at);
            Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = at });
            s_frame = 1000;
        }
        else if (s_frame == 1001) Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = at });
        else
        {
            Input.SetTouches();
            s_frame = 0;
        }
    }
}
