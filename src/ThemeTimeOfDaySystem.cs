/*
 * Sets the map's time of day from the minutes that have passed since a minute-of-hour saved on
 * first run. The phase alternates between the first two TimeOfDay values, switching once per cycle
 * duration.
 */
using System;
using UnityEngine;

public class ThemeTimeOfDaySystem : AppSingleton<ThemeTimeOfDaySystem>
{
	private const string k_saveKey = "ToDEpoch";

	private int m_epochMins;

	private TimeOfDay m_currentTimeOfDay;

	public override void OnAwake()
	{
		if (PlayerPrefs.HasKey("ToDEpoch"))
		{
			m_epochMins = PlayerPrefs.GetInt("ToDEpoch");
			return;
		}
		// Only the minute of the hour is stored, so the epoch is 0 to 59 and the cycle restarts
		// every hour.
		m_epochMins = DateTime.Now.Minute;
		PlayerPrefs.SetInt("ToDEpoch", m_epochMins);
		PlayerPrefs.Save();
	}

	private void OnLevelWasLoaded(int level)
	{
		// Adding 60 keeps the result non-negative: with epoch 50 and the current minute at 10, the
		// result is 20. With a 15-minute cycle, that gives phase 1.
		int minutesSinceEpoch = (60 + (DateTime.Now.Minute - m_epochMins)) % 60;
		// The phase alternates every cycle duration; duration zero would throw.
		int phase = (minutesSinceEpoch / GeneralEconomyMetadata.GetDayCycleDurationMins()) % 2;
		// In any other scene, the previous time of day is kept.
		if (AppSingleton<SceneLoadSystem>.GetInstance().GetCurrentSceneType() == SceneLoadSystem.Scenes.MAP)
		{
			m_currentTimeOfDay = (TimeOfDay)phase;
		}
	}

	public TimeOfDay GetTimeOfDay()
	{
		return m_currentTimeOfDay;
	}
}
