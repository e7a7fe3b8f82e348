/*
 * Runs the Aim Line power-up token tutorial through TutorialSystem by raising game events. It
 * checks completion, cancellation, marking complete and the merging of saved lists. Every event
 * raised through GameEventSystem is recorded in m_events from the constructor on, so the tests can
 * check which events the tutorial raised and in what order. Each test creates the tutorial system
 * afresh and pulls its saved state before use.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TutorialTests : MetaTest
{
    private const string k_tutorial = TutorialSystem.k_aimlinePowerUpTokenTutorial;
    private const string k_trigger = "CollectedFromVillageBuilding_POWERUP_AIMLINE";
    private readonly List<string> m_events = new List<string>();

    public TutorialTests()
    {
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += m_events.Add;
    }

    private static TutorialSystem CreatePulledTutorials()
    {
        Create("TutorialSystem", typeof(TutorialSystem));
        EngineLoop.Tick(0.02f);
        TutorialSystem tutorials = AppSingleton<TutorialSystem>.GetInstance();
        // The Pull callback must have run before Pull returns, or the assert fails.
        bool pulled = false;
        tutorials.Pull(() => pulled = true);
        Assert.True(pulled);
        return tutorials;
    }

    private static void Raise(string in_event)
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(in_event);
    }

    [Fact]
    public void ATriggeredTutorialStepsThroughItsFramesCompletesAndIsNotShownAgainNextSession()
    {
        TutorialSystem tutorials = CreatePulledTutorials();
        Raise(k_trigger);
        Assert.True(tutorials.IsTutorialRunning(k_tutorial));
        // A single PowerupEnabled does not finish the tutorial. It ends only after
        // BirdSelectPanelOpened and then a second PowerupEnabled.
        Raise("PowerupEnabled_POWERUP_AIMLINE");
        Assert.True(tutorials.IsTutorialRunning(k_tutorial));
        Raise("BirdSelectPanelOpened");
        Raise("PowerupEnabled_POWERUP_AIMLINE");
        Assert.False(tutorials.IsTutorialRunning());
        Assert.True(tutorials.HasTutorialCompleted(k_tutorial));
        Assert.Contains("TutorialFinished_" + k_tutorial, m_events);

        // Destroying the system and pulling into a new one shows the completion was saved, so the
        // trigger no longer starts it.
        Object.Destroy(tutorials.gameObject);
        EngineLoop.Tick(0.02f);
        TutorialSystem next = CreatePulledTutorials();
        Assert.True(next.HasTutorialCompleted(k_tutorial));
        Raise(k_trigger);
        Assert.False(next.IsTutorialRunning());
    }

    [Fact]
    public void ACancelledTutorialIsNotCompleteAndStartsAgainOnItsTrigger()
    {
        TutorialSystem tutorials = CreatePulledTutorials();
        Raise(k_trigger);
        Raise("BypassTutorialFrame");
        Raise("LevelQuitted");
        Assert.False(tutorials.IsTutorialRunning());
        Assert.False(tutorials.HasTutorialCompleted(k_tutorial));
        // The list holds the three raised events followed by the two the cancellation raised, the
        // keyed one first.
        Assert.Equal(new[] { k_trigger, "BypassTutorialFrame", "LevelQuitted", "TutorialCancelled_" + k_tutorial, "TutorialCancelled" }, m_events);

        // Cancelling left the tutorial incomplete, so its trigger starts it again.
        Raise(k_trigger);
        Assert.True(tutorials.IsTutorialRunning(k_tutorial));
    }

    [Fact]
    public void OwningTheBuildingOrACommandMarksTutorialsCompleteAndConflictsJoinBothLists()
    {
        TutorialSystem tutorials = CreatePulledTutorials();
        tutorials.MarkBuildingTutorialsComplete(VillageBuilding.Type.AIMLINE);
        Assert.True(tutorials.HasTutorialCompleted(k_tutorial));
        Raise(k_trigger);
        Assert.False(tutorials.IsTutorialRunning());

        tutorials.ExecuteCommand(new TutorialSystem.Command { MarkTutorialsComplete = new[] { TutorialSystem.k_islandSelectionTutorialKey } });
        Assert.True(tutorials.HasTutorialCompleted(TutorialSystem.k_islandSelectionTutorialKey));

        // Resolving a conflict joins both lists without repeating B. An empty local value yields
        // just the other list.
        Assert.Equal("[\"A\",\"B\",\"C\"]", tutorials.SolveConflictPrivate("[\"A\",\"B\"]", "[\"B\",\"C\"]"));
        Assert.Equal("[\"B\"]", tutorials.SolveConflictPrivate(string.Empty, "[\"B\"]"));
    }
}
