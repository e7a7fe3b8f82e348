/// <summary>
/// Stops any extra-move cutscene, plays the rage-activating one and adds the rage score, loaded
/// once in Start, at this object's position. The cutscene's callback starts rage on the current
/// launchable's bird and switches to RageActiveState.
/// </summary>
public class RageActivatingState : SceneState<RageActivatingState>
{
	private const string k_rageActivatedScoreFile = "RageScores";
	private LevelScoreSystem.GeneralScoreData m_rageActivatedScore;

	private void Start()
	{
		m_rageActivatedScore = LevelScoreSystem.GetInstance().GetGeneralScoreData(k_rageActivatedScoreFile);
	}

	protected override void OnActive()
	{
		BirdController birdController = LauncherSystem.GetInstance().GetCurrentLaunchable().GetValue().GetComponent<BirdController>();
		CutsceneManager.GetInstance().StopIfPlaying(CutsceneManager.Name.EXTRA_MOVE);

		CutsceneManager.GetInstance().Request(CutsceneManager.Name.RAGE_ACTIVATING,
				() =>
				{
					birdController.StartRage();
					SceneStateSystem.GetInstance().SetActiveState(RageActiveState.GetInstance());
				}
			);

		LevelScoreSystem.GetInstance().AddScore(m_rageActivatedScore.General, transform.position);
	}
}
