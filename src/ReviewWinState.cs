/// <summary>
/// Runs the win sequence. Activation records the completion with the WoF data and inventory, hides
/// the turns indicator, disables input, notifies any bird-escape watchdog and plays the
/// unused-birds ceremony. That ceremony's callback resets objective progress and the score
/// multiplier and requests the win cutscene. When the cutscene completes, OnComplete reports the
/// finished level to the progress, social challenge and difficulty systems and re-enables input.
/// </summary>
public class ReviewWinState : SceneState<ReviewWinState>
{
	private LevelsListSystem.LevelInfo m_levelInfo;

	protected override void OnActive()
	{
		PauseUIController.GetInstance().HideButton();

		m_levelInfo = LevelsListSystem.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

		WoFDataSystem.GetInstance().OnLevelComplete();
		PlayerInventory.GetInstance().OnLevelComplete(m_levelInfo);

		TurnsIndicatorController.GetInstance().Hide();
		InputSystem.GetInstance().enabled = false;

		BirdEscapeWatchdogSystem birdEscapeWatchdogSystem = RoomSystemManager.GetInstance().GetCurrentRoomSystem<BirdEscapeWatchdogSystem>().GetValueOrDefault(null);
		if (birdEscapeWatchdogSystem != null)
		{
			birdEscapeWatchdogSystem.OnLevelEnded();
		}

		UnusedBirdsScoreCeremony.GetInstance().PlayUnusedBirdsCeremony(() =>
			{
				ObjectiveSystem.GetInstance().ResetProgress();
				LevelScoreSystem.GetInstance().ResetMultiplier();
				RunEndPieceTransitionCeremony();
			});
	}

	private void RunEndPieceTransitionCeremony()
	{
		CutsceneManager.GetInstance().Request(CutsceneManager.Name.WIN_SEQUENCE, OnComplete);
	}

	public void OnComplete()
	{
		LevelProgressSystem.GetInstance().OnLevelCompleted(m_levelInfo);
		SocialChallengeSystem.GetInstance().OnLevelComplete(m_levelInfo);
		AdaptiveDifficultySystem.GetInstance().OnLevelCompleted(m_levelInfo);

		InputSystem.GetInstance().enabled = true;
	}
}
