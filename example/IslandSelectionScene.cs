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
    private static int s_pigStep, s_pigFrame, s_pigEnergy;

    /// <summary>Whether the player has played PigIsland's first level from its card and, back on its Map, opened the challenge that its ticket started.</summary>
    public static bool PigIslandDone => s_pigStep > 5;

    /// <summary>
    /// The player's part: once the camera has come to rest on the ship between the islands, swipes to the island to
    /// play on; once its name shows, reads it and taps the island, as a touch down and up on it.
    /// </summary>
    public static void Play()
    {
        PlayPigIsland();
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

    /// <summary>
    /// The player's part on PigIsland's Map once the screens are visited: once the map has settled, taps PI_Level1's
    /// marker, reports its card and presses Go (LevelScene plays the level); back on the Map, closes the card that the
    /// unlock ceremony brings up and reports what the progress recorded; then presses the social button of the challenge
    /// that the level's ticket started.
    /// </summary>
    private static void PlayPigIsland()
    {
        LevelMarkersSystem markers = LevelMarkersSystem.GetInstance();
        if (SceneManager.GetActiveScene().name != "Map" || !MapScreens.Visited || PigIslandDone || markers == null || !markers.GetLevelMarker(0).HasValue()
            || AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland() != "PigIsland" || AppSingleton<TransitionSystem>.GetInstance().IsLoading())
        {
            return;
        }
        // A new Map (the first on PigIsland, or the one back from the level): the player waits for it to settle.
        if (markers != s_pigMarkers)
        {
            s_pigMarkers = markers;
            s_pigFrame = Time.frameCount;
            if (s_pigStep == 3) s_pigStep++;
        }
        LevelCardController card = Object.FindObjectOfType<LevelCardController>();
        UnityEngine.UI.Button go = card.gameObject.FindChildByName("GoButton").GetValue().GetComponent<UnityEngine.UI.Button>();
        bool settled = !MapCeremonyController.GetInstance().IsCeremonyActive() && !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying() && Time.frameCount - s_pigFrame > 30;
        bool cardReady = card.IsVisible() && go.interactable && go.transform.localScale.x >= 1f && Time.frameCount - s_pigFrame > 30;
        LevelsListSystem.LevelInfo level = LevelsListSystem.GetInstance().GetLevelInfoForLevelName("PI_Level1");
        Vector3 at = Camera.main.WorldToScreenPoint(markers.GetLevelMarker("PI_Level1").GetValue().transform.position);
        if (s_pigStep == 0 && settled && !card.IsVisible())
        {
            Debug.Log("[host] tapping PI_Level1's marker at " + at);
            Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = at });
            NextPigStep();
        }
        else if (s_pigStep == 1)
        {
            Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = at });
            NextPigStep();
        }
        else if (s_pigStep == 2 && cardReady)
        {
            Input.SetTouches();
            s_pigEnergy = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);
            Debug.Log("[host] PI_Level1's card: \"" + card.GetComponentInChildren<LevelCardUIController>().transform.Find("LevelTitle").GetComponent<TMPro.TMP_Text>().text
                      + "\", objective " + ObjectiveUtils.LoadObjectiveForRoom(level.LevelName, 1).GetValue().ObjectiveType + ", ranks at "
                      + string.Join("/", LevelEconomyMetadata.GetRanks(level).GetValue()) + "; pressing GoButton, energy " + s_pigEnergy);
            go.onClick.Invoke();
            NextPigStep();
        }
        else if (s_pigStep == 4 && (cardReady || settled && !card.IsVisible()))
        {
            if (card.IsVisible())
            {
                Debug.Log("[host] back on PigIsland, the ceremony shows the card \"" + card.GetComponentInChildren<LevelCardUIController>().transform.Find("LevelTitle").GetComponent<TMPro.TMP_Text>().text + "\"; pressing its CloseButton");
                card.gameObject.FindChildByName("CloseButton").GetValue().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            }
            Debug.Log("[host] PI_Level1 won from its card: rank " + LevelProgressSystem.GetInstance().GetHighestRankForLevel(level) + ", high score " + LevelProgressSystem.GetInstance().GetHighestScoreForLevel(level)
                      + ", energy " + s_pigEnergy + " -> " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY)
                      + ", highest unlocked on PigIsland " + LevelProgressSystem.GetInstance().GetHighestUnlockedLevelInfo("PigIsland").GetValue().LevelName);
            NextPigStep();
        }
        else if (s_pigStep == 5 && settled && !card.IsVisible())
        {
            SocialChallengeSystem challenge = AppSingleton<SocialChallengeSystem>.GetInstance();
            Debug.Log("[host] social tickets " + AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY) + ", challenge " + challenge.GetChallengeId() + " " + challenge.GetChallengeState()
                      + " (" + challenge.GetCurrentChallengeLevelCount() + " levels), social button shown " + GameObject.Find("SocialButtonPanel").activeInHierarchy + "; pressing it");
            GameObject.Find("SocialButtonPanel").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            NextPigStep();
        }
    }

    private static LevelMarkersSystem s_pigMarkers;

    private static void NextPigStep()
    {
        s_pigStep++;
        s_pigFrame = Time.frameCount;
    }
}
