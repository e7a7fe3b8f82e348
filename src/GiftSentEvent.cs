/*
 * Reports a GiftSent metric from GIFT_SENT micro events. It sends the recipient and gift ids, and
 * it adds the social challenge's accumulated and target scores while a challenge is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiftSentEvent : BaseMetricEvent
{
	private const string k_eventName = "GiftSent";

	public GiftSentEvent ()
	{
	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
		case AnalyticMicroEvents.GIFT_SENT:
			//gift sent params: inventoryType, amountToSend, friendId, giftId
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>{
					new KeyValuePair<string, string>( "recpId", in_params[2] ), // Recipient id (in-game Friend ID)
					new KeyValuePair<string, string>( "gftId", in_params[3] ), // gift id (per gift)

					};

			// The event therefore has two entries outside a challenge and four inside one;
			// parameters 2 and 3 must exist in either case.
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
