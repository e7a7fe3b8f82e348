/*
 * Sends a "BirdXpGained" analytics event. It fills the event with the bird and XP amount from the
 * BIRD_XP_GAINED parameters, plus level and room context kept from earlier LEVEL_STARTED and
 * ROOM_STARTED events.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdXpGainedEvent : BaseMetricEvent {

	private const string k_eventName = "BirdXpGained";

	private float m_levelStartTime;
	private float m_levelDuration;
	private string m_levelNumber;
	private string m_levelName;
	private string m_islandName;
	private string m_currentRoom;
	/// <summary>
	/// Reused buffer: it is filled, copied to an array for Fire, then cleared, so each event starts
	/// from an empty list.
	/// </summary>
	private List<KeyValuePair<string,string>> m_parameters = new List<KeyValuePair<string, string>>();

	public BirdXpGainedEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		switch (in_eventName) {
			case AnalyticMicroEvents.LEVEL_STARTED:
				m_levelStartTime = Time.realtimeSinceStartup;
				m_levelNumber = in_params[0];
				m_levelName = in_params[1];
				m_islandName = in_params[2];
				break;
			case AnalyticMicroEvents.ROOM_STARTED:
				m_currentRoom = in_params[ 0 ];
				break;
			case AnalyticMicroEvents.BIRD_XP_GAINED:
				// in_params[0] is the bird and in_params[1] the XP amount. The duration is the
				// rounded number of seconds since the last LEVEL_STARTED.
				m_levelDuration = Mathf.Round( Time.realtimeSinceStartup - m_levelStartTime );

				m_parameters.Add( new KeyValuePair<string, string>( "curBrd", in_params[ 0 ] ) );
				m_parameters.Add( new KeyValuePair<string, string>( "birdXpDel", in_params[ 1 ] ) );
				m_parameters.Add( new KeyValuePair<string, string>( "lvlDur", m_levelDuration.ToString() ) );
				m_parameters.Add( new KeyValuePair<string, string>( "islandId", m_islandName ) );
				m_parameters.Add( new KeyValuePair<string, string>( "curLvl", m_levelNumber ) );
				m_parameters.Add( new KeyValuePair<string, string>( "curLvlId", m_levelName ) );
				m_parameters.Add( new KeyValuePair<string, string>( "curLvlRm", m_currentRoom ) );
				
				Fire( k_eventName, m_parameters.ToArray()  );

				// Clearing after Fire stops the next BIRD_XP_GAINED from resending this event's
				// pairs.
				m_parameters.Clear();
				break;
		}
	}
}
