/// <summary>
/// Holds a room's objective type, objective count and optional target display-name keys. The keys
/// are exposed only through GetTargetDisplayNameKeys, which turns a null array into None.
/// </summary>
public class RoomObjectiveData
{
	public ObjectiveUtils.ObjectiveTypes ObjectiveType;

	public int NumberObjectives;

	private string[] m_targetDisplayNameKeys;

	public RoomObjectiveData()
	{
	}

	public RoomObjectiveData(ObjectiveUtils.ObjectiveTypes in_type, int in_numberObjectives, string[] in_displayNameKeys)
	{
		this.ObjectiveType = in_type;
		this.NumberObjectives = in_numberObjectives;
		this.m_targetDisplayNameKeys = in_displayNameKeys;
	}

	public Maybe<string[]> GetTargetDisplayNameKeys()
	{
		if (this.m_targetDisplayNameKeys == null)
		{
			return Maybe<string[]>.None();
		}
		return Maybe<string[]>.Some(this.m_targetDisplayNameKeys);
	}
}
