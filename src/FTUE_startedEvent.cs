/*
 * Reports an FTUE_started metric when the tutorial starts and ignores other events; it carries
 * only the tutorial step taken from the first parameter, which must be present.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTUE_startedEvent : BaseMetricEvent
{
	private const string k_eventName = "FTUE_started";

	public FTUE_startedEvent ()
	{
	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
		case AnalyticMicroEvents.TUTORIAL_STARTED:

			KeyValuePair<string, string>[] list = new KeyValuePair<string, string>[]{
					new KeyValuePair<string, string>( "tutStep", in_params[0] ) // Tutorial completed stage count
		};

		Fire( k_eventName, list );
		break;
		}
	}
}
