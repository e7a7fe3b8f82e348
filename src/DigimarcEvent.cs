/*
 * Sends a "Digimarc" analytics event for each DIGIMARC_EVENT_RECEIVED micro event, without keeping
 * any state.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigimarcEvent : BaseMetricEvent {

	private const string k_eventName = "Digimarc";

	public DigimarcEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.DIGIMARC_EVENT_RECEIVED ) {
			// digId comes from in_params[0]. firstTime is true only while the stored count for
			// this micro event is exactly 1.
			var analyticsValues = new KeyValuePair<string, string>[] { 
				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "firstTime", ( AnalyticsStorageSystem.GetInstance().GetEventCount( AnalyticMicroEvents.DIGIMARC_EVENT_RECEIVED ) == 1 ).ToString() ),
				new KeyValuePair<string, string>( "digId", in_params[ 0 ] )
			};

			Fire( k_eventName, analyticsValues );
		}
	}
}
