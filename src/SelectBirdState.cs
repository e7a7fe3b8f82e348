/*
 * Loads the next bird from the current room's magazine into the launcher when the state becomes
 * active, or moves to DelayLevelEndState when the magazine is empty. OnBirdSelected does the
 * loading for both a fresh turn and a player swap; only a fresh turn moves on to
 * LauncherAimingState, while a swap plays a sound and keeps this state. Swaps reach it through the
 * OnBirdSwapped event, subscribed in Start and removed in OnRelease.
 */
using UnityEngine;

public class SelectBirdState : SceneState<SelectBirdState>
{
    public SelectBirdState() : base()
    { 
        
    }

    // --- Lifecycle Handlers ---
    void Start()
    {
        SceneSingleton<UIBirdSelectionController>.GetInstance().OnBirdSwapped += OnBirdSelected;
    }

    public override void OnRelease()
    {
        // The controller may already be gone at release, hence the null check before
        // unsubscribing.
        if (SceneSingleton<UIBirdSelectionController>.GetInstance() != null) {
            SceneSingleton<UIBirdSelectionController>.GetInstance().OnBirdSwapped -= OnBirdSelected;
        }
    }

    // --- Functions ---
    protected override void OnActive()
    {
        // Leftover state from a previous activation is cleared by stopping this component's
        // coroutines before a new bird is popped.
        if (m_currentLaunchable != null) {
            StopAllCoroutines();
            m_currentLaunchable = null;
        }

        UIBirdSelectionController birdSelectionController = SceneSingleton<UIBirdSelectionController>.GetInstance();
        birdSelectionController.SetBirdsAmount();

        // Remove active powerups
        SceneSingleton<PowerUpSystem>.GetInstance().RemoveActivePowerUp();

        // Get our birds
        Maybe<LauncherMagazine> launcherMagazine = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
        // Precondition: the current room has a LauncherMagazine, since GetValue is used here
        // without a HasValue check.
        Maybe<LauncherMagazine.MagazineItem> bird = launcherMagazine.GetValue().PopNextBird();
        
        // Check whether any birds are left
        if(bird.HasValue())
        {
            // The NEXT_TURN cutscene and its analytics fire only when some bird has already been
            // launched, so the first load skips them.
            if(SceneSingleton<LauncherSystem>.GetInstance().GetLastUsedLaunchable().HasValue())
            {
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.NEXT_SHOT_STARTED, new string[] { });
                // Execute bird spawning cutscene
                SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.NEXT_TURN);
            }
               

            // Spawn our bird
            m_currentLaunchable = bird.GetValue().m_object;
            OnBirdSelected(m_currentLaunchable);
        } else {
            // No birds havve been selected - time to start the delayed level end state.
            SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<DelayLevelEndState>.GetInstance());
        }
    }

    private void OnBirdSelected(GameObject in_newLaunchable, bool in_isSwap = false)
    {
        BirdEscapeWatchdogSystem watchdogSystem = SceneSingleton<RoomSystemManager>.GetInstance()
            .GetCurrentRoomSystem<BirdEscapeWatchdogSystem>().GetValueOrDefault(null);
        // The watchdog is an optional room system; its detection is turned off while a new bird is
        // loaded.
        if (watchdogSystem != null)
        {
            watchdogSystem.SetDetectionActive(false);
        }

        SceneSingleton<LauncherSystem>.GetInstance().UnloadCurrentLaunchable();
        SceneSingleton<LauncherSystem>.GetInstance().LoadLaunchable(in_newLaunchable);

        SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.SPAWN_BIRD);
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_LOADED, in_newLaunchable.name);
        
        if(in_isSwap)
        {
            AppSingleton<AudioSystem>.GetInstance().Play("SwapBird");
        }
        else
        {
            SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<LauncherAimingState>.GetInstance());
        }

        // Set the bird for the scoring system, if there is one
        Maybe<ScoreTextSystem> scoringSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<ScoreTextSystem>();
        if (scoringSystem.HasValue())
        {
            // The bird type is derived from the loaded GameObject's name.
            scoringSystem.GetValue().SetActiveBird(BirdTypes.GetBirdTypeFromString(in_newLaunchable.name));
        }
    }

    // --- Properties ---
    private GameObject m_currentLaunchable = null;
}
