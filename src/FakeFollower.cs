/// <summary>
/// Simulated friend that trails the player. After each level result it rolls a chance that shrinks
/// the further it sits past the player's highest unlocked level on the current island. If the roll
/// passes, it jumps forward by a random step, capped four levels beyond that level. It then wraps
/// within the island and rerolls its rank to one to three stars.
/// </summary>
public class FakeFollower : SagaMapAvatarData
{
	private const float k_completedMultipler = 1.2f;
	private const float k_failedMultipler = 0.5f;
	private const int k_maxBackwards = 4;
	private const int k_maxForwards = 4;
	public FakeFollower(int in_currentLevelIndex, int in_rank, string in_avatarName = "") : base(in_avatarName, in_rank, in_currentLevelIndex)
	{
		m_avatarType = FakeFriendDataSystem.AvatarType.FAKE_FOLLOWER;
	}

	protected override int GetProgression()
	{
		string currentIslandName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
		Maybe<LevelsListSystem.LevelInfo> levelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(currentIslandName);
		int highestLevelIndex = levelInfo.HasValue() ? levelInfo.GetValue().LevelIndex : 0;

		int currentFakeFriendLevelIndex = base.CurrentLevelIndex;
		int max = highestLevelIndex + k_maxForwards;
		int maxProgression = max - currentFakeFriendLevelIndex + 1;

		// The upper bound is exclusive, so the step is 1 to highest+4-current: highest 10 and
		// current 8 give a range of 1..6, landing on 9 to 14.
		int progression = UnityEngine.Random.Range(1, maxProgression);
		return progression;
	}

	protected override bool WillProgress(LevelProgressSystem.LevelResult in_result)
	{
		string currentIslandName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
		Maybe<LevelsListSystem.LevelInfo> levelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(currentIslandName);
		int highestLevelIndex = levelInfo.HasValue() ? levelInfo.GetValue().LevelIndex : 0;

		int fakefriendMin = highestLevelIndex - k_maxBackwards;
		int distanceFromFriend = CurrentLevelIndex - fakefriendMin;

		// The chance falls linearly across the eight-level window starting at highest-4: highest
		// 10 and current 8 give distance 2 and 75 percent. It is zero at highest+4 and above 100
		// below highest-4.
		float chance = 1.0f - ((float) distanceFromFriend / ((float) k_maxBackwards + (float) k_maxForwards)); //the farther away, the less likely to progress
		float chancePercent = chance * 100;

		chancePercent = in_result == LevelProgressSystem.LevelResult.COMPLETED ? chancePercent *= k_completedMultipler : chancePercent *= k_failedMultipler;
		// The roll is 0..99, so 75 becomes 90 on completion and 37.5 on failure, and 100 or more
		// always passes.
		bool willprogress = UnityEngine.Random.Range(0, 100) < chancePercent;

		return willprogress;
	}

	public override void ProgressPlayer(LevelProgressSystem.LevelResult in_result, string in_islandName)
	{
		if(WillProgress(in_result))
		{
			int progression = GetProgression();

			m_currentLevelIndex = (m_currentLevelIndex + progression) % AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(in_islandName);
			m_currentLevelRank = UnityEngine.Random.Range(1, 4);
		}
	}
}
