/*
 * Sends a "DigimarcTap" analytics event when MOVIE_MAGIC_TUTORIAL_STARTED arrives and handles no
 * other micro event.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigimarcTapEvent : BaseMetricEvent {

	private const string k_eventName = "DigimarcTap";

	public DigimarcTapEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.MOVIE_MAGIC_TUTORIAL_STARTED ) {
			// No parameters are read. The payload is only the stored REVIVE count and whether this
			// micro event's stored count is exactly 1.
			var analyticsValues = new KeyValuePair<string, string>[] {
				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "firstTime", ( AnalyticsStorageSystem.GetInstance().GetEventCount( AnalyticMicroEvents.MOVIE_MAGIC_TUTORIAL_STARTED ) == 1 ).ToString() )
			};

			Fire( k_eventName, analyticsValues );
		}
	}
}
