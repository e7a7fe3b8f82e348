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
        "MapStreamingSystem", "LevelMarkersSystem", "UIMapHudController", "TimedRewardSystem", "VillageBuildingSystem",
        "VillageConstructionSystem", "MapCeremonyController",
    };

    /// <summary>The Map's objects that the code finds by name (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects = { };

    /// <summary>The Map's buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons = { };

    /// <summary>The prefabs that the Map loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "LevelHudUI/StackableListElement", new[] { "StackableListElement Image Button UIStackableListElementController HighlightController", " Icon Image UISpriteSetter",
            " Backing Image UISpriteSetter HighlightController", " CountBackground Image UISpriteSetter HighlightController", "  CountText TextMeshProUGUI", "  SparkleImage Image",
            " BuyBackground Image UISpriteSetter", "  Plus Image UISpriteSetter", " Glow Image UISpriteSetter", " Highlight GodRay", "  Clockwise Image", "  AntiClockwise Image" } },
        { "LevelHudUI/CeremonyIcon", new[] { "CeremonyIcon Image UISpriteSetter PooledGameObject" } },
        { "PowerUps/GodRay", new[] { "GodRay GodRay", " Clockwise Image", " AntiClockwise Image" } },
    };

    /// <summary>The Map's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { };

    /// <summary>The settings that the Map's scene or prefabs give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
    }

    /// <summary>The player's part on the Map, once a frame.</summary>
    public static void Play()
    {
    }
}
