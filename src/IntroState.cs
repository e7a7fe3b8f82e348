/*
 * Sets up a level and runs its intro up to bird selection. OnActive, under a transition lock,
 * resolves the level from the scene name, initialises segments, rooms, objectives, streaming, map
 * pieces and music, and subscribes to the loaded event. OnLoadFinished then requests the intro
 * cutscene and logs start analytics. After the cutscene, map levels wait for a Wheel of Fortune
 * outcome before OnIntroDialogueActivation, while other levels go straight to it. That last step
 * readies the launcher and HUD and switches to SelectBirdState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IntroState : SceneState<IntroState>
{
	/// <summary>
	/// Set in OnActive and read by every later callback, so those callbacks rely on OnActive having
	/// run first.
	/// </summary>
	private LevelsListSystem.LevelInfo m_levelInfo;

	protected override void OnActive()
	{
		// Released by the DecrementLock with the same key at the end of this method, so all setup
		// below runs while the lock is held.
		TransitionSystem.GetInstance().IncrementLock("IntroState-OnActive");
		TransitionSystem.GetInstance().OnLoaded += OnLoadFinished;

		m_levelInfo = LevelsListSystem.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
		LevelProgressSystem.GetInstance().OnLevelStarted(m_levelInfo);

		int startRoomNumber = LevelEconomyMetadata.GetStartRoomNumberForLevel(m_levelInfo);
		// The segment count and start room number feed the objectives, room card and streaming
		// below.
		List<string> segmentNames = RoomStreamingSystem.GetInstance().InitialiseSegments(m_levelInfo);

		RoomSystemManager.GetInstance().InitialiseWithConfig(LevelConfigUtil.Load(m_levelInfo.LevelName));

		ObjectiveSystem.GetInstance().InitLevelLoad(segmentNames, startRoomNumber);
		UIRoomCard.GetInstance().InitLevelLoaded(segmentNames.Count, startRoomNumber);

		UILevelHUDController.GetInstance().HideUpperHUD();
		RoomStreamingSystem.GetInstance().StartStreaming(segmentNames.Count, startRoomNumber);

		MapPiecesSystem.GetInstance().InitialiseForLevel(m_levelInfo);

		// Reads the active room index, so it must come after the config initialisation above.
		LootDropEconomyMetadata.InitialiseMapPieceDropProbability(RoomSystemManager.GetInstance().GetActiveRoomIndex());

		AnalyticsEventSystem.GetInstance().ChangeRoot(AnalyticsEventSystem.UIScreen.LEVEL);

		Maybe<ThemeTypes.Theme> levelTheme = LevelsListSystem.GetInstance().GetThemeOfLevel(m_levelInfo.LevelName);
		// Falls back to BEACH when the level has no theme.
		AudioSystem.GetInstance().PlayMusicTrack(AudioSystem.GetInstance().GetLevelMusicTrackToPlay(levelTheme.GetValueOrDefault(ThemeTypes.Theme.BEACH)), 4f, 1.75f);

		TransitionSystem.GetInstance().DecrementLock("IntroState-OnActive");
	}

	private void OnLoadFinished()
	{
		// Unsubscribing first makes this handler run once per subscription.
		TransitionSystem.GetInstance().OnLoaded -= OnLoadFinished;

		UIPowerupSelectionController.GetInstance().Init(UIPowerupSelectionController.Mode.LEVEL);
		CutsceneManager.GetInstance().Request(CutsceneManager.Name.LEVEL_INTRO, OnIntroCutsceneComplete);

		int startRoomNumber = LevelEconomyMetadata.GetStartRoomNumberForLevel(m_levelInfo);

		Maybe<LauncherMagazine> magazineSystem = RoomSystemManager.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
		// Assumes the current room has a LauncherMagazine; its remaining total is logged as the
		// starting ammo.
		int ammo = magazineSystem.GetValue().GetTotalRemaining();

		AnalyticsEventSystem.GetInstance().CreateData(
			AnalyticMicroEvents.LEVEL_STARTED,
			m_levelInfo.ProgressNumber.ToString(),
			m_levelInfo.LevelName,
			m_levelInfo.IslandName,
			startRoomNumber.ToString(),
			ammo.ToString());

		AnalyticsEventSystem.GetInstance().CreateData(
			AnalyticMicroEvents.ROOM_STARTED,
			startRoomNumber.ToString());

		ObjectiveSystem.GetInstance().StartRoomObjective(RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber());
	}

	private void OnIntroCutsceneComplete()
	{
		// Removing the handler before the possible add below keeps it from being subscribed twice.
		WoFDataSystem.GetInstance().OnApplyComplete -= OnWoFOutcomeApplied;

		UILevelHUDController.GetInstance().ShowScoreHUD();
		UILevelHUDController.GetInstance().ShowObjectiveHUD();

		// If we're on the Map Level, the focus becomes the Wheel of Fortune, otherwise dialogue commences
		if (m_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
		{
			// Map levels continue only through OnWoFOutcomeApplied, once the WoF system raises
			// OnApplyComplete.
			WoFDataSystem.GetInstance().OnApplyComplete += OnWoFOutcomeApplied;

			if (WoFDataSystem.GetInstance().WillSpin())
			{
				UILevelHUDController.GetInstance().ShowPremiumHUD();
				StartCoroutine(WoFDataSystem.GetInstance().RespinAndApplyOutcome());

				// Wheel of fortune outcome applied event is fired in OnWoFOutcomeApplied

			}
			else
			{
				WoFDataSystem.GetInstance().ApplyGeneratedOutcome(true);
			}
		}
		else
		{
			OnIntroDialogueActivation();
		}
	}

	/// <summary>
	/// Raised when we've gotten an outcome from the WoF system.
	/// </summary>
	private void OnWoFOutcomeApplied()
	{
		UILevelHUDController.GetInstance().ShowScoreHUD();

		WoFDataSystem.GetInstance().OnApplyComplete -= OnWoFOutcomeApplied;

		OnIntroDialogueActivation();
	}

	private void OnIntroDialogueActivation()
	{
		ObjectiveSystem.GetInstance().RefreshObjectiveObjects();

		LauncherSystem.GetInstance().SetupRoomLauncher();
		UIBirdSelectionController.GetInstance().SetBirdsAmount();
		UIBirdSelectionController.GetInstance().SetPanelDisplay(UIBirdSelectionController.DisplayOption.BUTTON_ONLY);

		WindSystem.GetInstance().SetDensity(WindSystem.Density.SPARSE);

		FootprintVisibilitySystem.GetInstance().InitialiseFootprintPriorities();
		FootprintVisibilitySystem.GetInstance().ShowObjectiveIndicators(true);

		// The event name ends with the outcome type's enum name, or NONE when there is no outcome;
		// the room event always names Room1.
		GameEventSystem.GetInstance().TriggerEvent("WheelOfFortuneOutcomeApplied_" + WoFDataSystem.GetInstance().GetCurrentOutcome().GetValueOrDefault(WoFOutcome.OutcomeType.NONE).ToString());
		GameEventSystem.GetInstance().TriggerEvent("RoomGameplayBegins_" + m_levelInfo.LevelName + "_Room1");

		UIRoomCard.GetInstance().ShowIntroRoomCard(null);

		SceneStateSystem.GetInstance().SetActiveState(SelectBirdState.GetInstance());

		if (RebuildingSystem.GetInstance() != null)
		{
			RebuildingSystem.GetInstance().ActivateSystem();
		}
	}

	protected override void OnInactive()
	{
		if (DialogueSystem.GetInstance() != null)
		{
			DialogueSystem.GetInstance().OnDialogueFinished -= OnIntroDialogueActivation;
		}
	}
}
