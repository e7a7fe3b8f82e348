/*
 * Builds a debug canvas beside a DebugUIToggleSystem and an AudioSystem from text descriptions,
 * then drives touch input through the engine loop. Each tick is 0.1 s. The test checks two things:
 * that three fresh touches reveal the ShowDebug object, and that opening the inventory menu
 * through the debug menu controller singleton fills the inventory screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The debug UI on the Map, as example/AudioAndDebug.cs holds it: three fingers show it, its menu opens the debug screens.</summary>
public class DebugToolsTests : EngineTest
{
    [Fact]
    public void ThreeFingersShowTheDebugMenuOnceWhoseInventoryScreenHasARowAnItemType()
    {
        // The prefabs are registered before any Build call, so anything the built components load
        // by these paths resolves to these descriptions.
        SceneTree.ProvidePrefabs(new Dictionary<string, string[]>
        {
            { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } },
            { "Debug/Inventory/VerticalGroup", new[] { "VerticalGroup Image" } },
            { "Debug/Inventory/HorizontalGroup", new[] { "HorizontalGroup" } },
            { "Debug/Inventory/Button", new[] { "Button Image Button UIDebugInventoryButton", " Label Text" } },
            { "PowerUps/GodRay", new[] { "GodRay GodRay", " Clockwise Image", " AntiClockwise Image" } },
        });
        SceneTree.Build(new[] { "DebugUIToggleSystem DebugUIToggleSystem", "AudioSystem AudioSystem" }, null);
        GameObject canvas = SceneTree.Build(new[]
        {
            "DebugCanvas Canvas", " ShowDebug Image Button HideableObject", " UIMapScreenDebugMenuController HideableObject UIMapScreenDebugMenuController",
            " InventoryDebug HideableObject ScrollRect UIDebugInventoryScreen", " SceneSelectionDebug HideableObject", " OutcomeSelectionDebug HideableObject",
        }, null);
        // The first tick lets the components start. ShowDebug must then be hidden, so its later
        // activation can only come from the gesture.
        EngineLoop.Tick(0.1f);
        GameObject show = canvas.transform.Find("ShowDebug").gameObject;
        Assert.False(show.activeSelf);

        // All three touches are in the Began phase within a single tick, which is the gesture that
        // reveals ShowDebug.
        Input.SetTouches(Finger(0, TouchPhase.Began), Finger(1, TouchPhase.Began), Finger(2, TouchPhase.Began));
        EngineLoop.Tick(0.1f);
        Assert.True(show.activeSelf);
        // Held fingers toggle nothing more.
        Input.SetTouches(Finger(0, TouchPhase.Stationary), Finger(1, TouchPhase.Stationary), Finger(2, TouchPhase.Stationary));
        EngineLoop.Tick(0.1f);
        // Touches are cleared after the tick, so no later tick sees fingers down.
        Input.SetTouches();
        Assert.True(show.activeSelf);

        SceneSingleton<UIMapScreenDebugMenuController>.GetInstance().ShowDebugInventoryMenu();
        EngineLoop.Tick(0.1f);
        // The inventory screen must hold exactly one child row per inventory item type.
        Assert.Equal(InventoryItemTypeUtils.GetNumberOfTypes(), canvas.transform.Find("InventoryDebug").GetComponent<ScrollRect>().content.childCount);
    }

    /// <summary>
    /// Only the finger id and the phase are set; every other Touch field keeps its default.
    /// </summary>
    private static Touch Finger(int in_id, TouchPhase in_phase)
    {
        return new Touch { fingerId = in_id, phase = in_phase };
    }
}
