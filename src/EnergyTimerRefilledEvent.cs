/*
 * Turns an ENERGY_TIMER_AWARDED micro event into an EnergyTimerRefilled metric and ignores other
 * events; the first parameter is sent as both the amount gained and the energy delta, tagged with
 * the energy item type.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnergyTimerRefilledEvent : BaseMetricEvent
{
	private const string k_eventName = "EnergyTimerRefilled";

	public EnergyTimerRefilledEvent ()
	{
	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
			case AnalyticMicroEvents.ENERGY_TIMER_AWARDED:
			// in_params[0] must be present; an empty parameter array throws here.
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>{
					new KeyValuePair<string, string>( "amnt", in_params[ 0 ] ),//Energy amount gain
					new KeyValuePair<string, string>( "enDel", in_params[ 0 ] ), //Energy delta
					new KeyValuePair<string, string>( "item", InventoryItemType.ENERGY.ToString() ), // Item type
				};

			Fire( k_eventName, list.ToArray() );
			break;
		}
	}
}
