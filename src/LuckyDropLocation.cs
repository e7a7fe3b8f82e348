/*
 * A room marker listing which lucky drop types may land on it, with an inspector-set weighting.
 */
using UnityEngine;

public class LuckyDropLocation : RoomBehaviour
{
	[Tooltip("What types of drop is this location safe for?")]
	public LuckyDropType[] m_luckyDropTypes;

	[Tooltip("How likely is this location to be used over other locations?")]
	public int m_probabilityWeighting;

    public enum Size
    {
        NONE = -1,
        SMALL = 0,
        MEDIUM = 1,
        LARGE = 2,
        COUNT = 3
    }

	/// <summary>
	/// A linear membership test; an empty list allows no type.
	/// </summary>
	public bool IsTypeAllowed(LuckyDropType in_type)
	{
		for (int i = 0; i < m_luckyDropTypes.Length; i++)
		{
			if (m_luckyDropTypes[i] == in_type)
			{
				return true;
			}
		}
		return false;
	}
}
