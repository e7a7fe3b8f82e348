// The bird prefab's sound ids, the Map's debug UI with the debug screens' prefabs, and the player's three-finger
// touch on the Map, in the table form that Program.cs reads.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class AudioAndDebug
{
    /// <summary>The debug UI that the Map holds (see Program.k_sceneObjects), concatenated onto the Map's objects.</summary>
    public static readonly string[] k_mapObjects =
    {
        "DebugCanvas Canvas", " ShowDebug Image Button HideableObject", " UIMapScreenDebugMenuController HideableObject UIMapScreenDebugMenuController",
        "  InventoryButton Image Button", "  SceneSelectionButton Image Button", " InventoryDebug HideableObject ScrollRect UIDebugInventoryScreen",
        " SceneSelectionDebug HideableObject ScrollRect UIDebugSceneSelection", " OutcomeSelectionDebug HideableObject UIDebugWoFOutcomeSelection",
        " FPS Image", "  FPSLabel Text", " FPSMonitor FPSMonitor",
    };

    /// <summary>The debug menu's buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "ShowDebug", "UIMapScreenDebugMenuController", "ShowMainDebugMenu" },
        new[] { "UIMapScreenDebugMenuController/InventoryButton", "UIMapScreenDebugMenuController", "ShowDebugInventoryMenu" },
        new[] { "UIMapScreenDebugMenuController/SceneSelectionButton", "UIMapScreenDebugMenuController", "ShowDebugSceneSelectionMenu" },
    };

    /// <summary>The debug screens' prefabs, loaded by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Debug/Inventory/VerticalGroup", new[] { "VerticalGroup Image" } },
        { "Debug/Inventory/HorizontalGroup", new[] { "HorizontalGroup" } },
        { "Debug/Inventory/Button", new[] { "Button Image Button UIDebugInventoryButton", " Label Text" } },
        { "Debug/SceneSelection/VerticalSceneButtonGroup", new[] { "VerticalSceneButtonGroup Image" } },
        { "Debug/SceneSelection/SceneButton", new[] { "SceneButton Image Button UIDebugStartLevelButton", " Label Text" } },
    };

    /// <summary>The settings that the scene or prefab gives these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        // A bird's sounds are named after the bird (the prefab's name), as the audio banks name them.
        string bird = in_component.name;
        switch (in_component)
        {
            case BirdViewController view:
                view.m_impactSfxId = bird + "Impact";
                view.m_levelWonSfxId = bird + "LevelWon";
                view.m_levelFailSfxId = bird + "LevelFail";
                view.m_runFinishSfxId = bird + "RunFinish";
                break;
            case RageController rage:
                rage.m_launchRageSfxId = bird + "LaunchRage";
                rage.m_launchRageBuildUpSfxId = bird + "LaunchRageBuildUp";
                rage.m_launchRageBuildUpVoiceId = bird + "LaunchRageBuildUpVoice";
                if (rage is ChuckRageController chuck)
                {
                    chuck.m_impactSfxId = bird + "Impact";
                    chuck.m_rageImpactSfxId = bird + "RageImpact";
                    chuck.m_rageStopSfxId = bird + "RageStop";
                }
                break;
            case TNTExplodable tnt:
                tnt.m_explosionSfxId = "TNTExplosion";
                break;
            case IceExplodable ice:
                ice.m_explosionSfxId = "IceExplosion";
                break;
            case FPSMonitor fps:
                fps.m_fpsImage = fps.transform.parent.Find("FPS").GetComponent<Image>();
                fps.m_fpsLabel = fps.m_fpsImage.GetComponentInChildren<Text>(true);
                break;
        }
    }

    /// <summary>The player's step on the Map: 0 before the touch, then one a frame, 3 when done.</summary>
    private static int s_step;

    /// <summary>
    /// The player's part on the Map, once: puts three fingers down, sees the debug UI, opens the inventory debug
    /// screen through the debug menu, lifts the fingers and reports the screen's rows.
    /// </summary>
    public static void Play()
    {
        UIMapScreenDebugMenuController menu = SceneSingleton<UIMapScreenDebugMenuController>.GetInstance();
        if (SceneManager.GetActiveScene().name != "Map" || !MapScreens.Visited || menu == null || s_step > 2 || AppSingleton<TransitionSystem>.GetInstance().IsLoading())
        {
            return;
        }
        GameObject show = GameObject.Find("ShowDebug");
        switch (s_step++)
        {
            case 0:
                Debug.Log("[host] three fingers down on the Map");
                Input.SetTouches(Finger(0, TouchPhase.Began), Finger(1, TouchPhase.Began), Finger(2, TouchPhase.Began));
                break;
            case 1:
                Debug.Log("[host] debug UI shown " + AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() + ", its button " + (show != null)
                          + ", FPS " + (GameObject.Find("FPS") != null));
                if (show != null)
                {
                    Press(show);
                    Press(menu.transform.Find("InventoryButton").gameObject);
                }
                Debug.Log("[host] fingers lifted");
                Input.SetTouches();
                break;
            case 2:
                GameObject inventory = GameObject.Find("InventoryDebug");
                Debug.Log("[host] inventory debug screen open " + (inventory != null) + ", rows "
                          + (inventory != null ? inventory.GetComponent<ScrollRect>().content.childCount : 0));
                break;
        }
    }

    private static Touch Finger(int in_id, TouchPhase in_phase)
    {
        return new Touch { fingerId = in_id, phase = in_phase, position = new Vector2(800 + 100 * in_id, 540) };
    }

    private static void Press(GameObject in_button)
    {
        Debug.Log("[host] pressing " + in_button.name);
        in_button.GetComponent<Button>().onClick.Invoke();
    }
}
