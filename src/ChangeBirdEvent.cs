/*
 * Sends a "ChangeBird" analytics event when CHANGE_BIRD arrives. It combines the two bird names
 * passed with that event with level data, per-room counters and the last WOF_OUTCOME value, all
 * collected from earlier micro events. Level timing starts at LEVEL_STARTED, while ROOM_STARTED
 * restarts the room clock and clears the per-room counters and bird list.
 */
using System.Collections.Generic;
using UnityEngine;
public class ChangeBirdEvent : BaseMetricEvent {

	private const string k_eventName = "ChangeBird";

	private float m_levelStartedTime;
	private float m_roomStartedTime;
	private string m_currentRoom;
	private string m_levelNumber;
	private string m_levelName;
	private string m_islandName;
	private string m_birdsUsed;
	/// <summary>
	/// Not cleared by ROOM_STARTED, so it carries the last WOF_OUTCOME from any room; it is null
	/// until one arrives.
	/// </summary>
	private string m_wofResult;
	private int m_ragesUsed;
	private int m_continuesUsed;
	private int m_powerUpsUsed;

	public ChangeBirdEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.LEVEL_STARTED ) {
			m_levelStartedTime = Time.realtimeSinceStartup;
			m_levelNumber = in_params[0];
			m_levelName = in_params[1];
			m_islandName = in_params[2];
		} else if ( in_eventName == AnalyticMicroEvents.ROOM_STARTED ) {
			m_roomStartedTime = Time.realtimeSinceStartup;
			m_currentRoom = in_params[0];
			m_birdsUsed = string.Empty;
			m_ragesUsed = 0;
			m_continuesUsed = 0;
			m_powerUpsUsed = 0;
		} else if ( in_eventName == AnalyticMicroEvents.BIRD_FIRED ) {
			// Appends with a colon, so "red:" becomes "red:blue:". The list starts over at each
			// ROOM_STARTED.
			m_birdsUsed += in_params[0] + ":";
		} else if ( in_eventName == AnalyticMicroEvents.RAGE_FIRED ) {
			m_ragesUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.REVIVE ) {
			m_continuesUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.POWERUP_USED ) {
			m_powerUpsUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.WOF_OUTCOME ) {
			m_wofResult = in_params[0];
		} else if ( in_eventName == AnalyticMicroEvents.CHANGE_BIRD ) {
			// Both durations are whole seconds of real time. For example, 95.4 s in the level and
			// 20.5 s in the room give 95 and 20, because Mathf.Round takes .5 to the even number.
			float levelDuration = Mathf.Round( Time.realtimeSinceStartup - m_levelStartedTime );
			float roomDuration = Mathf.Round( Time.realtimeSinceStartup - m_roomStartedTime );

			// in_params[0] is the previous bird and in_params[1] the new one. "stars" calls
			// LevelScoreSystem without a null check, so it must have an instance here.
			var analyticsValues = new KeyValuePair<string, string>[] {
				new KeyValuePair<string, string>( "lvlDur", levelDuration.ToString() ),
				new KeyValuePair<string, string>( "rmDur", roomDuration.ToString() ),
				new KeyValuePair<string, string>( "curLvl", m_levelNumber ),
				new KeyValuePair<string, string>( "curLvlId", m_levelName ),
				new KeyValuePair<string, string>( "islandId", m_islandName ),
				new KeyValuePair<string, string>( "curLvlRm", m_currentRoom ),
				new KeyValuePair<string, string>( "prvBird", in_params[ 0 ] ),
				new KeyValuePair<string, string>( "curBrd", in_params[ 1 ] ),
				new KeyValuePair<string, string>( "birds", m_birdsUsed ),
				new KeyValuePair<string, string>( "stars", LevelScoreSystem.GetInstance().GetCurrentRank().ToString() ),
				new KeyValuePair<string, string>( "rgInsts", m_ragesUsed.ToString() ),
				new KeyValuePair<string, string>( "cnUsed", m_continuesUsed.ToString() ),
				new KeyValuePair<string, string>( "curPwr", m_powerUpsUsed.ToString() ),
				new KeyValuePair<string, string>( "wofOut", m_wofResult ),

				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "firstTime", ( AnalyticsStorageSystem.GetInstance().GetEventCount( AnalyticMicroEvents.CHANGE_BIRD ) == 1 ).ToString() ),
				new KeyValuePair<string, string>( "atmpts", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.CHANGE_BIRD).ToString() )
			};

			Fire( k_eventName, analyticsValues, AddPowerUpBalanceParams );
		}
	}
}
