/// <summary>
/// Holds the name, level index, star rank and avatar type shared by map avatars. Subclasses set the
/// type in their constructor and implement ProgressPlayer, which the shown subclasses build from
/// WillProgress followed by GetProgression.
/// </summary>
public abstract class SagaMapAvatarData
{

	protected const int k_maxProgressionDistance = 5;

	private string m_avatarName = string.Empty;
	public string AvatarName
	{
		get { return m_avatarName; }
	}

	protected int m_currentLevelIndex = 2;
	public int CurrentLevelIndex
	{
		get { return m_currentLevelIndex; }
	}

	protected int m_currentLevelRank;
	public int CurrentLevelRank
	{
		get { return m_currentLevelRank; }
	}

	protected FakeFriendDataSystem.AvatarType m_avatarType;
	public FakeFriendDataSystem.AvatarType AvatarType
	{
		get { return m_avatarType; }
	}

	public SagaMapAvatarData(string in_avatarName, int in_currentLevelRank, int in_currentLevelIndex)
	{
		m_avatarName = in_avatarName;
		m_currentLevelRank = in_currentLevelRank;
		// Replaces the initializer's default index of 2.
		m_currentLevelIndex = in_currentLevelIndex;
	}

	public abstract void ProgressPlayer(LevelProgressSystem.LevelResult in_result, string in_islandName);

	protected abstract int GetProgression();

	protected abstract bool WillProgress(LevelProgressSystem.LevelResult in_result);
}
