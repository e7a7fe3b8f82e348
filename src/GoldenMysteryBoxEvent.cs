/*
 * Reports a GoldenMysteryBox metric when the box is opened, reading the parameters as item type,
 * amount won and grind-currency cost. The score delta starts as the negated cost, and the won item
 * selects which delta receives the amount; items not listed leave every other delta at "0". The
 * event also sends the stored REVIVE count, and it flags a first opening when the stored count of
 * box openings equals exactly one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoldenMysteryBoxEvent : BaseMetricEvent
{
	private const string k_eventName = "GoldenMysteryBox";

	public GoldenMysteryBoxEvent ()
	{
	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
		case AnalyticMicroEvents.GOLDEN_MYSTERY_BOX_OPENED:

			InventoryItemType item = InventoryItemTypeUtils.Convert( in_params[0] );
			// int.Parse throws on a non-numeric cost; the cost is negated so that paying for the
			// box shows as a loss of score.
			int scoreDelta = 0 - int.Parse(in_params[2]);
			string bouncyDelta = "0";
			string iceDelta = "0";
			string stickyDelta = "0";
			string aimlineDelta = "0";
			string warpDelta = "0";
			string premiumDelta = "0";
			string energyDelta = "0";

			switch( item ) {
				case InventoryItemType.GRIND_CURRENCY:
					// A grind-currency win nets against the cost: a cost of 50 and a win of 120
					// give a score delta of 70.
					scoreDelta += int.Parse(in_params[1]);
					break;
				case InventoryItemType.PREMIUM_CURRENCY:
					premiumDelta = in_params[1];
					break;
				case InventoryItemType.ENERGY:
					energyDelta = in_params[1];
					break;
				case InventoryItemType.POWERUP_ICEWAND:
					iceDelta = in_params[1];
					break;
				case InventoryItemType.POWERUP_BOUNCY:
					bouncyDelta = in_params[1];
					break;
				case InventoryItemType.POWERUP_STICKY:
					stickyDelta = in_params[1];
					break;
				case InventoryItemType.POWERUP_AIMLINE:
					aimlineDelta = in_params[1];
					break;
				case InventoryItemType.POWERUP_WARP:
					warpDelta = in_params[1];
					break;
			}

			// The score delta is always sent, and it is negative unless a grind-currency win
			// covers the cost.
			KeyValuePair<string, string>[] list = new KeyValuePair<string, string>[]{
					new KeyValuePair<string, string>( "scDel", scoreDelta.ToString() ), // Score delta
					new KeyValuePair<string, string>( "hcDel", premiumDelta ), // Premium delta
			    	new KeyValuePair<string, string>( "enDel", energyDelta ), // Energy delta
			    	new KeyValuePair<string, string>( "pwrAd", aimlineDelta ), // Aimline delta
			    	new KeyValuePair<string, string>( "pwrEd", bouncyDelta ), // Bouncy delta
			    	new KeyValuePair<string, string>( "pwrCd", warpDelta ), // Warp delta
			    	new KeyValuePair<string, string>( "pwrDd", iceDelta ), // Ice delta
			    	new KeyValuePair<string, string>( "pwrBd", stickyDelta ), // Sticky delta
					new KeyValuePair<string, string>( "glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
					new KeyValuePair<string, string>("firstTime", (AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.GOLDEN_MYSTERY_BOX_OPENED) == 1).ToString())
			};

			Fire( k_eventName, list, AddPowerUpProgressParams );
			break;
		}
	}
}
