/*
 * Holds a wind direction and strength, defaulting to east and weak. The copy constructor takes
 * both enum values from another instance, so later changes to either object don't affect the
 * other.
 */
using UnityEngine;

public class WindConfiguration
{
	private WindSystem.Direction m_windDir;

	private WindSystem.Strength m_windStrength;

	public WindSystem.Direction WindDirection
	{
		get
		{
			return m_windDir;
		}
		set
		{
			m_windDir = value;
		}
	}

	public WindSystem.Strength WindStrength
	{
		get
		{
			return m_windStrength;
		}
		set
		{
			m_windStrength = value;
		}
	}

	public WindConfiguration()
	{
		m_windDir = WindSystem.Direction.EAST;
		m_windStrength = WindSystem.Strength.WEAK;
	}

	public WindConfiguration(WindConfiguration in_configToCopy)
	{
		m_windDir = in_configToCopy.WindDirection;
		m_windStrength = in_configToCopy.WindStrength;
	}
}
