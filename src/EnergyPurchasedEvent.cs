/*
 * Sends an "EnergyPurchased" analytics event on ENERGY_RESTOCK_UI_RESTOCKED. It adds level and
 * room context remembered from earlier LEVEL_STARTED and ROOM_STARTED events.
 */
using System.Collections.Generic;
using UnityEngine;
public class EnergyPurchasedEvent : BaseMetricEvent {

	private const string k_eventName = "EnergyPurchased";

	private string m_levelNumber;
	private string m_levelName;
	private string m_islandName;
	/// <summary>
	/// These fields are never cleared, so a purchase made after a level ends still reports that
	/// level's data.
	/// </summary>
	private string m_roomNumber;

	public EnergyPurchasedEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.LEVEL_STARTED ) {
			m_levelNumber = in_params[ 0 ];
			m_levelName = in_params[ 1 ];
			m_islandName = in_params[ 2 ];
		} else if ( in_eventName == AnalyticMicroEvents.ROOM_STARTED ) {
			m_roomNumber = in_params[ 0 ];
		} else if ( in_eventName == AnalyticMicroEvents.ENERGY_RESTOCK_UI_RESTOCKED ) {
			

			// in_params[0] is sent as both amnt and enDel. in_params[1] is sent as hcDel with a
			// minus sign in front, so "50" becomes "-50".
			var analyticsValues = new List<KeyValuePair<string, string>> {
				new KeyValuePair<string, string>( "amnt", in_params[ 0 ] ),
				new KeyValuePair<string, string>( "enDel", in_params[ 0 ] ),
				new KeyValuePair<string, string>( "item", InventoryItemType.ENERGY.ToString() ),
				new KeyValuePair<string, string>( "hcDel", "-" + in_params[ 1 ] ),

				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() )
			};

			// Fields that are still null or empty are left out, for example before any level has
			// started.
			if ( !string.IsNullOrEmpty( m_levelNumber ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvl", m_levelNumber ) );
			}
			if ( !string.IsNullOrEmpty( m_levelName ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvlId", m_levelName ) );
			}
			if ( !string.IsNullOrEmpty( m_roomNumber ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvlRm", m_roomNumber ) );
			}
			if ( !string.IsNullOrEmpty( m_islandName ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "islandId", m_islandName ) );
			}

			Fire( k_eventName, analyticsValues.ToArray() );
		}
	}
}
