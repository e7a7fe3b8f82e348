/*
 * Reports a GiftReceived metric from GIFT_RECEIVED micro events, whose parameters are read as item
 * type, amount, sender id and gift id. The item type decides which one of six delta fields
 * receives the amount, and the rest stay "0". The social challenge's accumulated and target scores
 * are appended only while a challenge is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GiftReceivedEvent : BaseMetricEvent
{
	private const string k_eventName = "GiftReceived";

	public GiftReceivedEvent ()
	{
	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
		case AnalyticMicroEvents.GIFT_RECEIVED:
			InventoryItemType itemReceived = InventoryItemTypeUtils.Convert( in_params[0] );

			// Every delta starts at "0", so each key is always sent with a value even though at
			// most one of them changes.
			string scoreDelta = "0";
			string bouncyDelta = "0";
			string iceDelta = "0";
			string stickyDelta = "0";
			string aimlineDelta = "0";
			string warpDelta = "0";

			// Example: a POWERUP_WARP gift of 3 sets warpDelta to "3". An item type not listed
			// here leaves all deltas at "0", while amnt still reports the amount.
			switch( itemReceived )
			{
				case InventoryItemType.GRIND_CURRENCY:
					scoreDelta = in_params[1];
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

			// Indices 1 to 3 are read here, so at least four parameters are needed; a shorter
			// array throws.
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>{
					new KeyValuePair<string, string>( "amnt", in_params[1] ),//Item amount gain
					new KeyValuePair<string, string>( "sndrId", in_params[2] ), //In-game Friend ID gifted from
					new KeyValuePair<string, string>( "scDel", scoreDelta ), // Score delta
					new KeyValuePair<string, string>( "pwrAd", aimlineDelta ), // Aimline delta
					new KeyValuePair<string, string>( "pwrEd", bouncyDelta ), // Bouncy delta
					new KeyValuePair<string, string>( "pwrCd", warpDelta ), // Warp delta
					new KeyValuePair<string, string>( "pwrBd", stickyDelta ), // Sticky delta
					new KeyValuePair<string, string>( "pwrDd", iceDelta ), // Ice delta
					new KeyValuePair<string, string>( "gftId", in_params[3] ), // gift id (per gift)

				};

			// The challenge keys are added only while a challenge is running, so the number of
			// keys sent varies by two.
			if(AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive())
			{
				list.Add(new KeyValuePair<string, string>("scScr",AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentAccumulativeScore().ToString()));
				list.Add(new KeyValuePair<string, string>("scTrgt",AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentTargetScore().ToString()));
			}

			Fire( k_eventName, list.ToArray(), AddPowerUpBalanceParams );
			break;
		}
	}
}
