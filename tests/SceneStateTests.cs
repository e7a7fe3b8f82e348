using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The level's game-flow state machine: one active state, entered and left once per change.</summary>
public class SceneStateTests : EngineTest
{
    [Fact]
    public void StatesAreEnteredAndLeftOncePerChangeAndThePreviousOneCanBeRestored()
    {
        SceneStateSystem system = new GameObject("SceneStateSystem").AddComponent<SceneStateSystem>();
        PauseState pause = new GameObject("PauseState").AddComponent<PauseState>();
        LauncherAimingState aiming = new GameObject("LauncherAimingState").AddComponent<LauncherAimingState>();
        List<string> log = new List<string>();
        pause.OnActivated += () => log.Add("+pause");
        pause.OnDeactivated += () => log.Add("-pause");
        aiming.OnActivated += () => log.Add("+aiming");
        aiming.OnDeactivated += () => log.Add("-aiming");
        // The first frame enters the level's intro state, which this scene does not hold.
        EngineLoop.Tick(0.02f);
        Assert.Null(system.GetCurrentActiveState());

        system.SetActiveState(pause);
        system.SetActiveState(pause);
        system.SetActiveState(aiming);
        system.RestorePreviousState();
        Assert.Same(pause, system.GetCurrentActiveState());

        Object.Destroy(system.gameObject);
        EngineLoop.Tick(0.02f);
        Assert.Equal(new[] { "+pause", "-pause", "+aiming", "-aiming", "+pause", "-pause" }, log);
    }
}
