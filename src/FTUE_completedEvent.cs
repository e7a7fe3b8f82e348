/*
 * Measures how many of five power-ups the player gained or spent during the tutorial and reports
 * the result as an FTUE_completed metric. TUTORIAL_STARTED snapshots the combined player and
 * staged storage count of each power-up into the fields. TUTORIAL_FINISHED subtracts those
 * snapshots from fresh counts and fires the result. Both events must reach the same instance in
 * that order; a finish without a start leaves the snapshots at zero, so each delta equals the full
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTUE_completedEvent : BaseMetricEvent
{
	private const string k_eventName = "FTUE_completed";

	/// <summary>
	/// Baseline counts taken at tutorial start; they persist until the next TUTORIAL_STARTED
	/// overwrites them.
	/// </summary>
	private int m_bouncyCount;
	private int m_aimlineCount;
	private int m_stickyCount;
	private int m_warpCount;
	private int m_iceCount;

	public FTUE_completedEvent ()
	{

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params )
	{
		switch(in_eventName) {
		case AnalyticMicroEvents.TUTORIAL_STARTED:
			m_bouncyCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_BOUNCY );
			m_aimlineCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_AIMLINE );
			m_stickyCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_STICKY );
			m_warpCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_WARP );
			m_iceCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_ICEWAND );
			break;
		case AnalyticMicroEvents.TUTORIAL_FINISHED:
			// Example: 3 bouncy at start and 5 at finish give a delta of 2; spending below the
			// baseline gives a negative value.
			int bouncyBalance = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_BOUNCY ) - m_bouncyCount;
			int aimlineBalance = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_AIMLINE ) - m_aimlineCount;
			int stickyBalance = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_STICKY ) - m_stickyCount;
			int warpBalance = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_WARP ) - m_warpCount;
			int iceBalance = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_ICEWAND ) - m_iceCount;

		// The tutorial step comes from in_params[0], so TUTORIAL_FINISHED must carry at least one
		// parameter; glblCnt reports the stored REVIVE event count.
		KeyValuePair<string, string>[] list = new KeyValuePair<string, string>[]{
					new KeyValuePair<string, string>( "pwrEd", bouncyBalance.ToString() ), // Bouncy delta
					new KeyValuePair<string, string>( "pwrAd", aimlineBalance.ToString() ), // Aimline delta
					new KeyValuePair<string, string>( "pwrBd", stickyBalance.ToString() ), // Sticky delta
					new KeyValuePair<string, string>( "pwrCd", warpBalance.ToString() ), // Warp delta
					new KeyValuePair<string, string>( "pwrDd", iceBalance.ToString() ), // Ice delta
					new KeyValuePair<string, string>( "tutStep", in_params[0] ), // Tutorial completed stage count
					new KeyValuePair<string, string>( "glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() )
		};

		Fire( k_eventName, list, AddPowerUpBalanceParams, AddPowerUpProgressParams );
		break;
		}
	}
}
