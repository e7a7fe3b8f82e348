/*
 * Holds one achievement's settings as a mutable record: separate iOS and Android IDs, a hidden
 * flag, a kind with a progression or event subtype, an island type and name, and a numeric target,
 * all exposed through plain get/set properties with no checks.
 */
using UnityEngine;

public class AchievementData
{
	public enum AchievementType
	{
		NONE,
		PROGRESSION,
		EVENT
	}

	public enum ProgressionSubType
	{
		NONE,
		LEVELS_COMPLETE,
		THREE_STAR_LEVELS
	}

	private string m_iosID;

	private string m_androidID;

	private bool m_isHidden;

	/// <summary>
	/// Starts as NONE, the enum's first member, until Type is assigned.
	/// </summary>
	private AchievementType m_type;

	private ProgressionSubType m_progressionSubType;

	private LevelsListSystem.IslandType m_islandType;

	private string m_islandName;

	/// <summary>
	/// Defaults to 1 rather than 0 when Target is never assigned.
	/// </summary>
	private float m_target = 1f;

	/// <summary>
	/// Starts as TOTAL until EventType is assigned.
	/// </summary>
	private AnalyticMicroEvents m_eventSubType = AnalyticMicroEvents.TOTAL;

	public string iOSID
	{
		get
		{
			return m_iosID;
		}
		set
		{
			m_iosID = value;
		}
	}

	public string AndroidID
	{
		get
		{
			return m_androidID;
		}
		set
		{
			m_androidID = value;
		}
	}

	public bool IsHidden
	{
		get
		{
			return m_isHidden;
		}
		set
		{
			m_isHidden = value;
		}
	}

	public float Target
	{
		get
		{
			return m_target;
		}
		set
		{
			m_target = value;
		}
	}

	public AchievementType Type
	{
		get
		{
			return m_type;
		}
		set
		{
			m_type = value;
		}
	}

	public ProgressionSubType ProgressionType
	{
		get
		{
			return m_progressionSubType;
		}
		set
		{
			m_progressionSubType = value;
		}
	}

	public AnalyticMicroEvents EventType
	{
		get
		{
			return m_eventSubType;
		}
		set
		{
			m_eventSubType = value;
		}
	}

	public LevelsListSystem.IslandType IslandType
	{
		get
		{
			return m_islandType;
		}
		set
		{
			m_islandType = value;
		}
	}

	public string IslandName
	{
		get
		{
			return m_islandName;
		}
		set
		{
			m_islandName = value;
		}
	}
}
