/*
 * Turns each DIFFICULTY_ADJUSTED micro event into a "DifficultyAdjusted" analytics event. It takes
 * every value from that event's parameters and the stored event counts, and keeps no state of its
 * own.
 */
using System.Collections.Generic;

public class DifficultyAdjustmentEvent : BaseMetricEvent {

	private const string k_eventName = "DifficultyAdjusted";

	public DifficultyAdjustmentEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.DIFFICULTY_ADJUSTED ) {
			// Needs at least five parameters: 0 is the previous difficulty, and 2 to 4 are the
			// level number, level name and island. "result" is always "pass".
			var analyticsValues = new KeyValuePair<string, string>[] {
				new KeyValuePair<string, string>( "curLvl", in_params[ 2 ] ),
				new KeyValuePair<string, string>( "curLvlId", in_params[ 3 ] ),
				new KeyValuePair<string, string>( "islandId", in_params[ 4 ] ),
				new KeyValuePair<string, string>( "prevDiff", in_params[ 0 ] ),
				new KeyValuePair<string, string>( "result", "pass" ),

				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "firstTime", ( AnalyticsStorageSystem.GetInstance().GetEventCount( AnalyticMicroEvents.DIFFICULTY_ADJUSTED ) == 1 ).ToString() )
			};

			Fire( k_eventName, analyticsValues, AddPowerUpBalanceParams );
		}
	}
}
