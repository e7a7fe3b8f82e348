/*
 * Handles the lose screen. Activation hides the pause button, clears the stored choice, starts the
 * fail sequence and deactivates rebuilding if present. UI handlers store the player's choice, and
 * TriggerNextState acts on it: map reports the failure, may gift a power-up and loads the map or
 * social challenge screen; revive reloads the last bird and returns to LaunchedState; replay
 * reloads the scene.
 */
using System;
using UnityEngine;

public class ReviewLoseState : SceneState<ReviewLoseState>
{
	private enum FailDecision
	{
		NONE,
		REPLAY,
		REVIVE,
		MAP,
	}

	private const string k_failBonusSenderName = "Angry Birds Action";
	private FailDecision m_decision;

	protected override void OnActive()
	{
		PauseUIController.GetInstance().HideButton();

		// Reset on each activation so a choice from an earlier failure is never reused.
		m_decision = FailDecision.NONE;

		FailSequenceController.GetInstance().Activate();

		if (RebuildingSystem.GetInstance() != null)
		{
			RebuildingSystem.GetInstance().DeactivateSystem();
		}
	}

	protected override void OnInactive()
	{
		if ((bool)FailSequenceController.GetInstance())
		{
			FailSequenceController.GetInstance().Deactivate();
		}
	}

	public void TriggerNextState()
	{
		GoToNextState();
	}

	private void GoToNextState()
	{
		LevelsListSystem.LevelInfo levelInfo = LevelsListSystem.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

		// NONE has no case, so calling this before a choice is made does nothing.
		switch (m_decision)
		{
			case FailDecision.MAP:

				AdaptiveDifficultySystem.GetInstance().OnLevelFailed(levelInfo);
				MapPiecesSystem.GetInstance().OnLevelFailed(levelInfo);
				SocialChallengeSystem.GetInstance().OnLevelFailed(levelInfo);
				LevelProgressSystem.GetInstance().OnLevelFailed(levelInfo);

				// Runs after AdaptiveDifficultySystem.OnLevelFailed, so the failed-attempt count
				// it reads is taken after that call.
				AwardFailureBonus(levelInfo);

				AnalyticsEventSystem.GetInstance().CreateData(AnalyticMicroEvents.ROOM_FAILED);

				AnalyticsEventSystem.GetInstance().CreateData(
					AnalyticMicroEvents.LEVEL_FAILED,
					levelInfo.ProgressNumber.ToString(),
					levelInfo.LevelName,
					levelInfo.IslandName);

				ObjectiveSystem.GetInstance().ResetProgress();
				// Social challenge levels return to the social challenge screen; every other level
				// type returns to the map.
				if (levelInfo.LevelType != LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
				{
					SceneLoadSystem.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
				}
				else
				{
					SceneLoadSystem.GetInstance().LoadScene(SceneLoadSystem.Scenes.SOCIAL_CHALLENGE_UI);
				}
				
				break;

			case FailDecision.REVIVE:

				PauseUIController.GetInstance().ShowButton();

				Maybe<GameObject> lastLaunchable = LauncherSystem.GetInstance().GetLastUsedLaunchable();
				BirdController lastBird = lastLaunchable.GetValue().GetComponent<BirdController>();
				// The bird component is fetched before the reload and revived after it; GetValue
				// assumes a launchable was used earlier.
				LauncherSystem.GetInstance().ReloadLastLaunchable(true);
				lastBird.Revive();
				SceneStateSystem.GetInstance().SetActiveState(LaunchedState.GetInstance());

				AnalyticsEventSystem.GetInstance().CreateData(AnalyticMicroEvents.REVIVE);

				if (RebuildingSystem.GetInstance() != null)
				{
					RebuildingSystem.GetInstance().ActivateSystem();
				}

				Maybe<ThemeTypes.Theme> revivedLevelTheme = LevelsListSystem.GetInstance().GetThemeOfLevel(SceneLoadSystem.GetCurrentSceneName());
				// Restarts the level music with arguments 0.5 and 0, falling back to BEACH.
				AudioSystem.GetInstance().PlayMusicTrack(AudioSystem.GetInstance().GetLevelMusicTrackToPlay(revivedLevelTheme.GetValueOrDefault(ThemeTypes.Theme.BEACH)), 0.5f, 0f);

				break;

			case FailDecision.REPLAY:

				ObjectiveSystem.GetInstance().ResetProgress();

				AnalyticsEventSystem.GetInstance().CreateData(AnalyticMicroEvents.ROOM_FAILED);
				AnalyticsEventSystem.GetInstance().CreateData(
					AnalyticMicroEvents.LEVEL_FAILED,
					levelInfo.ProgressNumber.ToString(),
					levelInfo.LevelName,
					levelInfo.IslandName);

				SceneLoadSystem.GetInstance().ReloadScene();

				Maybe<ThemeTypes.Theme> replayLevelTheme = LevelsListSystem.GetInstance().GetThemeOfLevel(SceneLoadSystem.GetCurrentSceneName());
				AudioSystem.GetInstance().PlayMusicTrack(AudioSystem.GetInstance().GetLevelMusicTrackToPlay(replayLevelTheme.GetValueOrDefault(ThemeTypes.Theme.BEACH)), 0.5f, 0f);
				break;
		}
	}

	/// <summary>
	/// Records REPLAY and resets objective progress and the WoF data at once, before
	/// TriggerNextState runs.
	/// </summary>
	public void OnReplayRequested()
	{
		m_decision = FailDecision.REPLAY;

		ObjectiveSystem.GetInstance().ResetProgress();
		WoFDataSystem.GetInstance().OnRestart();
	}

	public void OnReviveRequested()
	{
		m_decision = FailDecision.REVIVE;
	}

	public void OnGoToMapPressed()
	{
		m_decision = FailDecision.MAP;
	}

	private void AwardFailureBonus(LevelsListSystem.LevelInfo in_levelInfo)
	{
		int attemptCount = AdaptiveDifficultySystem.GetInstance().GetConcurrentFailedAttempts(in_levelInfo);

		// A gift is sent only when the metadata accepts this failed-attempt count and the player
		// cannot already afford one unit of the chosen payout type.
		if (DifficultyEconomyMetadata.ShouldGiftPowerUp(attemptCount))
		{
			Maybe<string> currentAccountId = LocalUserSystem.GetInstance().GetAccountId();

			Payout payout = GiftingEconomyMetadata.ChooseGiftPayout();

			// Don't send a power up if it's unnecessary
			if (PlayerInventory.GetInstance().CanAfford(1, payout.Type))
			{
				return;
			}

			// GetValue assumes an account id exists; the gift is addressed to the current player's
			// own account.
			GiftingSystem.GetInstance().SendGift(currentAccountId.GetValue(), k_failBonusSenderName, GiftingSystem.GiftingMessage.Specification.SPECIFIC, payout);
		}
	}
}
