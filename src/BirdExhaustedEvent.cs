/*
 * Builds and sends a "BirdExhausted" analytics event describing the shot that just ended and the
 * room and level around it. LEVEL_STARTED and ROOM_STARTED reset level and per-room state,
 * BIRD_FIRED snapshots power-up counts and the score, and other micro events bump counters.
 * BIRD_EXHAUSTED compares live values against those snapshots and then calls Fire with both the
 * power-up balance and bird state callbacks. The per-shot figures only mean something when a
 * BIRD_FIRED comes before each BIRD_EXHAUSTED.
 */
using System.Collections.Generic;
using UnityEngine;
public class BirdExhaustedEvent : BaseMetricEvent {

	private const string k_eventName = "BirdExhausted";

	private float m_levelStartedTime;
	private float m_roomStartedTime;
	private string m_currentRoom;
	private string m_levelNumber;
	private string m_levelName;
	private string m_islandName;
	private string m_currentBird;
	private string m_birdsUsed;
	/// <summary>
	/// Kept across rooms and levels; only a later WOF_OUTCOME replaces it, and it stays null until
	/// one arrives.
	/// </summary>
	private string m_wofResult;
	private int m_bouncyPowerUpAmount;
	private int m_icePowerUpAmount;
	private int m_stickyPowerUpAmount;
	private int m_warpPowerUpAmount;
	private int m_aimlinePowerUpAmount;
	private int m_continuesUsed;
	private int m_powerUpsUsed;
	private int m_ragesUsed;
	/// <summary>
	/// Starts at -1 so that the first ROOM_STARTED brings it to 0. It then counts the rooms started
	/// before the current one, so it reads 2 in the third room.
	/// </summary>
	private int m_roomsCompleted = -1;
	/// <summary>
	/// Score at the moment of the last shot, subtracted at exhaustion to give that bird's own
	/// score.
	/// </summary>
	private int m_startingShotScore;

	public BirdExhaustedEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		if ( in_eventName == AnalyticMicroEvents.LEVEL_STARTED ) {
			m_levelStartedTime = Time.realtimeSinceStartup;
			m_levelNumber = in_params[0];
			m_levelName = in_params[1];
			m_islandName = in_params[2];
			m_roomsCompleted = -1;
		} else if(in_eventName == AnalyticMicroEvents.ROOM_STARTED) {
			// Continues, power-ups, rages and the bird list are per room, so every new room starts
			// them over.
			m_continuesUsed = 0;
			m_powerUpsUsed = 0;
			m_ragesUsed = 0;
			m_roomStartedTime = Time.realtimeSinceStartup;
			m_currentRoom = in_params[0];
			m_birdsUsed = string.Empty;
			m_roomsCompleted++;
		} else if ( in_eventName == AnalyticMicroEvents.BIRD_FIRED ) {
			// Snapshot of each power-up's player plus staged count, taken at every shot, so the
			// difference at exhaustion covers just that shot.
			m_aimlinePowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_AIMLINE );
			m_bouncyPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_BOUNCY );
			m_icePowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_ICEWAND );
			m_warpPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_WARP );
			m_stickyPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_STICKY );

			m_currentBird = in_params[0];
			m_birdsUsed += in_params[0] + ":";
			// Unlike the AdViewEvent file, this branch and the BIRD_EXHAUSTED branch call
			// LevelScoreSystem and ObjectiveSystem without null checks, so those instances must
			// exist when these events arrive.
			m_startingShotScore = LevelScoreSystem.GetInstance().Score;
		} else if ( in_eventName == AnalyticMicroEvents.REVIVE ) {
			m_continuesUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.POWERUP_USED ) {
			m_powerUpsUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.RAGE_FIRED ) {
			m_ragesUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.WOF_OUTCOME ) {
			m_wofResult = in_params[0];
		} else if(in_eventName == AnalyticMicroEvents.BIRD_EXHAUSTED) {
			float levelDuration = Mathf.Round( Time.realtimeSinceStartup - m_levelStartedTime );
			float roomDuration = Mathf.Round( Time.realtimeSinceStartup - m_roomStartedTime );
			// For example, a score of 900 at the shot and 1200 now gives a bird score of 300.
			int shotScore = LevelScoreSystem.GetInstance().Score - m_startingShotScore ;

			// Current count minus the snapshot: a count that drops from 3 to 2 during the shot
			// gives -1, and one that rises gives a positive number.
			int bouncyUsed = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_BOUNCY ) - m_bouncyPowerUpAmount;
			int iceUsed = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_ICEWAND ) - m_icePowerUpAmount;
			int stickyUsed = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_STICKY ) - m_stickyPowerUpAmount;
			int warpUsed = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_WARP ) - m_warpPowerUpAmount;
			int aimlineUsed = InventoryStorageUtils.GetPlayerAndStagedStorageCount( InventoryItemType.POWERUP_AIMLINE ) - m_aimlinePowerUpAmount;

			// glblCnt is the stored REVIVE count, not this room's continues. firstTime is true
			// only when the stored BIRD_EXHAUSTED count is exactly 1.
			var analyticsValues = new KeyValuePair<string, string>[] {
				new KeyValuePair<string, string>( "lvlDur", levelDuration.ToString() ),
				new KeyValuePair<string, string>( "rmDur", roomDuration.ToString() ),
				new KeyValuePair<string, string>( "pwrAd", aimlineUsed.ToString() ),
				new KeyValuePair<string, string>( "pwrEd", bouncyUsed.ToString() ),
				new KeyValuePair<string, string>( "pwrBd", stickyUsed.ToString() ),
				new KeyValuePair<string, string>( "pwrCd", warpUsed.ToString() ),
				new KeyValuePair<string, string>( "pwrDd", iceUsed.ToString() ),

				new KeyValuePair<string, string>( "curLvl", m_levelNumber ),
				new KeyValuePair<string, string>( "curLvlId", m_levelName ),
				new KeyValuePair<string, string>( "islandId", m_islandName ),
				new KeyValuePair<string, string>( "curLvlRm", m_currentRoom ),
				new KeyValuePair<string, string>( "score", LevelScoreSystem.GetInstance().Score.ToString() ),
				new KeyValuePair<string, string>( "stars", LevelScoreSystem.GetInstance().GetCurrentRank().ToString() ),
				new KeyValuePair<string, string>( "curBrd", m_currentBird ),
				new KeyValuePair<string, string>( "birds", m_birdsUsed ),
				new KeyValuePair<string, string>( "rmObjCmp", ObjectiveSystem.GetInstance().GetCompletedRoomTargets().ToString() ),
				new KeyValuePair<string, string>( "rmObjRem", ObjectiveSystem.GetInstance().GetRemainingRoomTargets().ToString() ),
				new KeyValuePair<string, string>( "rmRem", ObjectiveSystem.GetInstance().GetRemainingRooms().ToString() ),
				new KeyValuePair<string, string>( "rmCmp", m_roomsCompleted.ToString() ),
				new KeyValuePair<string, string>( "cnUsed", m_continuesUsed.ToString() ),
				new KeyValuePair<string, string>("curPwr", m_powerUpsUsed.ToString() ),
				new KeyValuePair<string, string>( "rgInsts", m_ragesUsed.ToString() ),
				new KeyValuePair<string, string>( "wofOut", m_wofResult ),
				new KeyValuePair<string, string>( "brdSc", shotScore.ToString() ),

				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "firstTime", ( AnalyticsStorageSystem.GetInstance().GetEventCount( AnalyticMicroEvents.BIRD_EXHAUSTED ) == 1 ).ToString() ),
				new KeyValuePair<string, string>( "atmpts", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.BIRD_EXHAUSTED).ToString() )
			};

			Fire( k_eventName, analyticsValues, AddPowerUpBalanceParams, AddBirdStateParams );
		}
	}
}
