/// <summary>
/// Simulated friend that moves regardless of the player. Each level result gives it a flat
/// one-in-five chance to advance one to three levels, wrapping around the island's playable levels,
/// and to get a fresh rank of one to three stars.
/// </summary>
public class FakeLoop : SagaMapAvatarData
{
	private const int k_minimumProgressionRange = 1;
	private const int k_maximumProgressionRange = 4;
	private const int k_progressionChancePercentage = 20;
	public FakeLoop(int in_currentLevelIndex, int in_rank, string in_avatarName = "") : base(in_avatarName, in_rank, in_currentLevelIndex)
	{
		m_avatarType = FakeFriendDataSystem.AvatarType.FAKE_LOOPER;
	}

	protected override int GetProgression()
	{
		return UnityEngine.Random.Range(k_minimumProgressionRange, k_maximumProgressionRange);
	}

	protected override bool WillProgress(LevelProgressSystem.LevelResult in_result)
	{
		// Twenty of the hundred possible rolls (0..19) pass.
		return UnityEngine.Random.Range(0, 100) < k_progressionChancePercentage;
	}

	public override void ProgressPlayer(LevelProgressSystem.LevelResult in_result, string in_islandName)
	{
		if (WillProgress(in_result))
		{
			int progression = GetProgression();

			// With 20 playable levels, index 18 plus 3 wraps to 1.
			m_currentLevelIndex = (m_currentLevelIndex + progression) % AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(in_islandName);
			m_currentLevelRank = UnityEngine.Random.Range(k_minimumProgressionRange, k_maximumProgressionRange);
		}
	}
}
