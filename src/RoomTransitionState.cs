/*
 * Drives the scene from a completed room to gameplay in the next one through a chain of callbacks.
 * OnActive hides UI, locks the launcher and starts the ceremony; its completion loads the next
 * room, the segment-change event sets that room up and requests the entry cutscene, and the entry
 * cutscene's completion optionally applies a WoF outcome before handing control to
 * SelectBirdState. Each event handler detaches itself when it fires, so every subscription lasts
 * only for one transition.
 */
using UnityEngine;

/// <summary>
///  Handles room transitions by updating the scene
/// </summary>
public class RoomTransitionState : SceneState<RoomTransitionState>
{
    public RoomTransitionState() : base() 
    {

    }

    // --- Member Variables ---
    private WindSystem m_windSystem = null;

    // --- Functions ---
    protected override void OnActive()
    {        
        // Log data on room complete
        int levelNumber = SceneSingleton<RoomSystemManager>.GetInstance().GetActiveRoomIndex() + 1;

        // Hide bird selection panel while birds launch from the launcher
        SceneSingleton<UIBirdSelectionController>.GetInstance().SetPanelDisplay(UIBirdSelectionController.DisplayOption.HIDDEN);
        SceneSingleton<UIPowerupSelectionController>.GetInstance().SetPanelDisplay(UIPowerupSelectionController.DisplayState.HIDDEN, null, true);

        // reset multiplier progress
        SceneSingleton<LevelScoreSystem>.GetInstance().ResetMultiplier();

        // Set the ceremony to run
        RunRoomTransitionCeremony();

        // change wind densitiy
        m_windSystem = SceneSingleton<WindSystem>.GetInstance();       
        // Wind stays dense for the whole transition; it is set back to SPARSE in
        // OnWoFOutcomeComplete once play resumes.
        m_windSystem.SetDensity(WindSystem.Density.DENSE);
        
        m_windSystem.FadeOutClouds();

        SceneSingleton<TurnsIndicatorController>.GetInstance().Reset();

        AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance(); 
        aimingSystem.DisableGuideAimLine();

        SceneSingleton<PowerUpSystem>.GetInstance().RemoveActivePowerUp();
        SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.EXTRA_MOVE);

        // levelNumber is the active room index plus one, read before LoadNextRoom runs, so it
        // refers to the room just completed: index 0 passes 1.
        LootDropEconomyMetadata.InitialiseMapPieceDropProbability(levelNumber);
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ROOM_COMPLETE, new string[] { });

        // Hide all HUD elements
        SceneSingleton<PauseUIController>.GetInstance().HideButton();
        SceneSingleton<UILevelHUDController>.GetInstance().HideUpperHUD();

        // Set LauncherSystem to ignore clicking while ceremony is in progress
        SceneSingleton<LauncherSystem>.GetInstance().SetCeremonyInProgress();
    }

    /// <summary>
    /// Picks how the transition continues. With a RoomTransitionCeremony in the current segment and
    /// a launched bird, the NEXT_ROOM cutscene's callback carries the chain on while the
    /// unused-birds ceremony is started without being waited on; otherwise the unused-birds
    /// ceremony's own callback carries it on. Either way the multiplier is reset again when that
    /// ceremony finishes.
    /// </summary>
    private void RunRoomTransitionCeremony()
    {
        Component segment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment();
        RoomTransitionCeremony ceremony = segment.GetComponentInChildren<RoomTransitionCeremony>();

        Maybe<GameObject> lastUsedBird = SceneSingleton<LauncherSystem>.GetInstance().GetLastUsedLaunchable();
        if(ceremony != null && lastUsedBird.HasValue())
        {
            // Trigger start of transition
            BirdController bird = lastUsedBird.GetValue().GetComponent<BirdController>();
            bird.StartRoomComplete();
			SceneSingleton<UnusedBirdsScoreCeremony>.GetInstance().PlayUnusedBirdsCeremony(() => SceneSingleton<LevelScoreSystem>.GetInstance().ResetMultiplier());
            SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.NEXT_ROOM, OnTransitionCeremonyComplete);
        }
        else
        { 
            SceneSingleton<UnusedBirdsScoreCeremony>.GetInstance().PlayUnusedBirdsCeremony(() => 
            {
			    SceneSingleton<LevelScoreSystem>.GetInstance().ResetMultiplier();
                // Continue with transitional gameplay
                OnTransitionCeremonyComplete();
            });
        }
    }

    private void OnTransitionCeremonyComplete()
    {
        // Continue with transitional gameplay
        SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange += OnActiveRoomChanged;
        // The handler is attached before LoadNextRoom so that a segment change raised during that
        // call is not missed.
        SceneSingleton<RoomStreamingSystem>.GetInstance().LoadNextRoom();
        SceneSingleton<UIRoomCard>.GetInstance().HideRoomCard();


        // Releases the launcher lock taken by SetCeremonyInProgress in OnActive.
        SceneSingleton<LauncherSystem>.GetInstance().SetCeremonyFinished();

        RebuildingSystem rebuildingSystem = SceneSingleton<RebuildingSystem>.GetInstance();
        // RebuildingSystem may be absent from a scene, so it is only activated when one exists.
        if(rebuildingSystem != null)
            rebuildingSystem.ActivateSystem();
    }

    private void OnActiveRoomChanged(string in_segmentName)
    {
        // Detaching at once makes this room setup run only once per LoadNextRoom.
        SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange -= OnActiveRoomChanged;

        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ROOM_STARTED, SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber().ToString());

        SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.ROOM_ENTRY, OnEntryAnimationComplete);


        // m_windSystem was cached in OnActive, so this handler relies on OnActive having run
        // earlier in the same transition.
        m_windSystem.SetGeneratorPositionForCurrentRoom();

        SceneSingleton<LauncherSystem>.GetInstance().SetupRoomLauncher();

        SceneSingleton<UIBirdSelectionController>.GetInstance().SetBirdsAmount();

        // Start the objective
        AppSingleton<ObjectiveSystem>.GetInstance().StartRoomObjective(SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber());
    }

    private void OnEntryAnimationComplete()
    {
        string currentSceneName = SceneLoadSystem.GetCurrentSceneName();
        // Only saga map levels apply a generated WoF outcome; other levels go straight to
        // OnWoFOutcomeComplete.
        if (AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(currentSceneName).LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
        {
            //start applying generated WoF outcome
            AppSingleton<WoFDataSystem>.GetInstance().OnApplyComplete += OnWoFOutcomeComplete;
            AppSingleton<WoFDataSystem>.GetInstance().ApplyGeneratedOutcome(false);
        }
        else
        {
            OnWoFOutcomeComplete();
        }
    }

    /// <summary>
    /// Reached either from WoFDataSystem.OnApplyComplete or directly; removing a handler that was
    /// never attached is a no-op for C# events, so the unsubscribe is harmless on the direct path.
    /// </summary>
    private void OnWoFOutcomeComplete()
    {
        //stop listening
        AppSingleton<WoFDataSystem>.GetInstance().OnApplyComplete -= OnWoFOutcomeComplete;

        //refresh objective objects and show huds
        AppSingleton<ObjectiveSystem>.GetInstance().RefreshObjectiveObjects();
        SceneSingleton<UILevelHUDController>.GetInstance().ShowScoreHUD();
        SceneSingleton<UILevelHUDController>.GetInstance().ShowObjectiveHUD();

        // Allow the player to start playing
        SceneSingleton<WindSystem>.GetInstance().SetDensity(WindSystem.Density.SPARSE);

        //begin showing footprints
        SceneSingleton<FootprintVisibilitySystem>.GetInstance().InitialiseFootprintPriorities();
        SceneSingleton<FootprintVisibilitySystem>.GetInstance().ShowObjectiveIndicators(true);
        // Event name joins scene name and segment number, e.g. scene Forest and segment 2 give
        // RoomGameplayBegins_Forest_Room2.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("RoomGameplayBegins_" + SceneLoadSystem.GetCurrentSceneName() + "_Room" + SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber());
        
        // Set active scene state to select a bird
        SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<SelectBirdState>.GetInstance());
    }
}
