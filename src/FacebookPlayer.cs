/// <summary>
/// Represents a real account on the map that never moves by itself, storing the account ID as the
/// avatar name and reporting no progression.
/// </summary>
public class FacebookPlayer : SagaMapAvatarData
{
	public FacebookPlayer(string in_accountID, int in_rank, int in_currentLevelIndex) : base(in_accountID, in_rank, in_currentLevelIndex)
	{
		m_avatarType = FakeFriendDataSystem.AvatarType.FACEBOOK;
	}

	protected override int GetProgression()
	{
		return 0;
	}

	protected override bool WillProgress(LevelProgressSystem.LevelResult in_result)
	{
		return false;
	}

	public override void ProgressPlayer(LevelProgressSystem.LevelResult in_result, string in_islandName)
	{
	}
}
