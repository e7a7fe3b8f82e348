/*
 * Builds and sends an "AdView" analytics event from a stream of micro events that all arrive
 * through OnDataEventCreated. Level, room and shot events only update per-instance state. An
 * AD_VIEW event then reads that state and live singletons into a list of key-value pairs, passes
 * it to Fire with AddPowerUpBalanceParams, and clears the level, room and bird fields. The order
 * of events therefore matters: a real duration needs LEVEL_STARTED before the level-end event, and
 * level data must arrive before the AD_VIEW that reports it.
 */
using System.Collections.Generic;
using UnityEngine;
/**
 * Custom event for ad view.
 */
public class AdViewEvent : BaseMetricEvent {

	private const string k_eventName = "AdView";

	private float m_levelStartTime;
	/// <summary>
	/// Set only when a level fails, completes or is cancelled, so an AD_VIEW during a level reports
	/// the duration of the last finished level, or 0 if none has finished yet.
	/// </summary>
	private float m_levelDuration;
	private string m_levelNumber;
	private string m_levelName;
	private string m_islandName;
	private string m_roomNumber;
	private string m_currentBird;
	/// <summary>
	/// Colon-separated history of fired birds. It starts null, and appending to a null string in C#
	/// yields just the new text, so firing "red" then "blue" gives "red:blue:".
	/// </summary>
	private string m_birdsUsed;
	private int m_continuesUsed;
	private int m_powerUpsUsed;
	private string m_wofOutcome;

	public AdViewEvent() {

	}

	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {

		// LEVEL_STARTED parameters are read by position: 0 is the level number, 1 the level name
		// and 2 the island name, so fewer than three throws.
		if ( in_eventName == AnalyticMicroEvents.LEVEL_STARTED ) {
			m_levelStartTime = Time.realtimeSinceStartup;
			m_levelNumber = in_params[0];
			m_levelName = in_params[1];
			m_islandName = in_params[2];
		} else if ( in_eventName == AnalyticMicroEvents.LEVEL_FAILED || in_eventName == AnalyticMicroEvents.LEVEL_COMPLETE || in_eventName == AnalyticMicroEvents.LEVEL_CANCELLED ) {
			// Rounded to whole seconds of real time, so 42.6 s elapsed gives 43.
			m_levelDuration = Mathf.Round( Time.realtimeSinceStartup - m_levelStartTime );
		} else if ( in_eventName == AnalyticMicroEvents.ROOM_STARTED ) {
			m_roomNumber = in_params[0];
		} else if ( in_eventName == AnalyticMicroEvents.BIRD_FIRED ) {
			m_currentBird = in_params[0];
			m_birdsUsed += in_params[0] + ":";
		} else if ( in_eventName == AnalyticMicroEvents.REVIVE ) {
			m_continuesUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.POWERUP_USED ) {
			m_powerUpsUsed++;
		} else if ( in_eventName == AnalyticMicroEvents.AD_VIEW ) {
			// For AD_VIEW, in_params[0] is the reward's item type name and in_params[1] its
			// amount. Only energy or premium currency fills a field; any other type leaves both at
			// "0".
			string energyDeliv = "0";
			string hardCurrDeliv = "0";
			if ( in_params[ 0 ] == InventoryItemType.ENERGY.ToString() ) {
				energyDeliv = in_params[ 1 ];
			} else if ( in_params[ 0 ] == InventoryItemType.PREMIUM_CURRENCY.ToString() ) {
				hardCurrDeliv = in_params[ 1 ];
			}

			var analyticsValues = new List<KeyValuePair< string, string >> {
				new KeyValuePair<string, string>( "lvlDur", m_levelDuration.ToString() ),
				new KeyValuePair<string, string>( "enDel", energyDeliv ),
				new KeyValuePair<string, string>( "hcDel", hardCurrDeliv ),
				new KeyValuePair<string, string>( "cnUsed", m_continuesUsed.ToString() ),
				new KeyValuePair<string, string>( "curPwr", m_powerUpsUsed.ToString() ),
				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "atmpts", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.AD_VIEW).ToString() )
			};

			// Optional fields are added only when they are non-empty, so after a reset they drop
			// out of the payload instead of being sent blank.
			if ( !string.IsNullOrEmpty( m_levelNumber ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvl", m_levelNumber ) );
			}
			if ( !string.IsNullOrEmpty( m_levelName ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvlId", m_levelName ) );
			}
			if ( !string.IsNullOrEmpty( m_roomNumber ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curLvlRm", m_roomNumber ) );
			}
			if ( !string.IsNullOrEmpty( m_islandName ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "islandId", m_islandName ) );
			}
			if ( !string.IsNullOrEmpty( m_currentBird ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "curBrd", m_currentBird ) );
			}
			if ( !string.IsNullOrEmpty( m_birdsUsed ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "birds", m_birdsUsed ) );
			}
			if ( !string.IsNullOrEmpty( m_wofOutcome ) ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "wofOut", m_wofOutcome ) );
			}
			// Each singleton is null-checked, so an AD_VIEW still fires when one has no instance;
			// that block's fields are then simply omitted.
			if ( LevelScoreSystem.GetInstance() != null ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "score", LevelScoreSystem.GetInstance().Score.ToString() ) );
				analyticsValues.Add( new KeyValuePair<string, string>( "stars", LevelScoreSystem.GetInstance().GetCurrentRank().ToString() ) );
			}
			if ( ObjectiveSystem.GetInstance() != null ) {
				analyticsValues.Add( new KeyValuePair<string, string>( "rmObjCmp", ObjectiveSystem.GetInstance().GetCompletedRoomTargets().ToString() ) );
				analyticsValues.Add( new KeyValuePair<string, string>( "rmObjRem", ObjectiveSystem.GetInstance().GetRemainingRoomTargets().ToString() ) );
				analyticsValues.Add( new KeyValuePair<string, string>( "rmRem", ObjectiveSystem.GetInstance().GetRemainingRooms().ToString() ) );
			}
			if (LauncherSystem.GetInstance() != null) {
				var lastBird = LauncherSystem.GetInstance().GetLastUsedLaunchable();
				// Bounce and distance are sent only when a last launched object exists. Distance
				// is rounded, so 17.4 becomes 17.
				if (lastBird.HasValue())
				{
					var birdController = lastBird.GetValue().GetComponent<BirdController>();
					analyticsValues.Add(new KeyValuePair<string, string>("bncs", birdController.GetNumBounces().ToString()));
					analyticsValues.Add(new KeyValuePair<string, string>("dists", Mathf.Round(birdController.GetDistanceTravelled()).ToString()));
				}
			}

			Fire( k_eventName, analyticsValues.ToArray(), AddPowerUpBalanceParams );

			// After this reset, a second AD_VIEW before the next LEVEL_STARTED or ROOM_STARTED
			// omits the level, room and bird fields. m_levelDuration and the start time are kept.
			m_levelName = string.Empty;
			m_levelNumber = string.Empty;
			m_islandName = string.Empty;
			m_roomNumber = string.Empty;
			m_currentBird = string.Empty;
			m_birdsUsed = string.Empty;
			m_wofOutcome = string.Empty;
			m_continuesUsed = 0;
			m_powerUpsUsed = 0;
		}
	}
}
