/*
 * Loads achievement definitions from an asset-bundle JSON file and authenticates with an Android
 * achievement platform on awake. When SyncProgressionAchievements is called, it pushes current
 * progress to that platform. Progress comes from two sources: completed-level counts from
 * LevelProgressSystem for progression achievements, and event counts from AnalyticsStorageSystem
 * for event achievements. Every platform call is skipped while m_platform is null. A connect
 * result string from native code is saved in PlayerPrefs, and AttemptAutoConnect later reads it to
 * decide whether to connect on its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementSystem : AppSingleton<AchievementSystem>
{

	/// <summary>
	/// Only USER_CANCELLED is read here, by comparing its ToString name with the stored native
	/// message, so renaming a member changes which stored string matches.
	/// </summary>
	private enum ConnectionCode
	{
		SUCCESS,				// google play has said that all is good - you are connected
		USER_CANCELLED,
		SIGN_IN_FAILED			// it seems there was a problem with authentication, log file should have more data
	}

	public const string k_achievementFileName = "AchievementsConfig";

	private IAchievementPlatform m_platform;

	private const string k_autoConnectKey = "AchievementSystemConnect";  // PlayerPref Key to attempt to auto connect

	
	/// <summary>
	/// Definitions loaded from metadata; empty until OnAwake runs, and left empty if the file
	/// yields nothing.
	/// </summary>
	List<AchievementData> m_achievements = new List<AchievementData>();


	public override void OnAwake()
	{
		m_platform = new AndroidAchievementPlatform();

		if ( m_platform != null )
		{
			m_platform.Authenticate();
		}
		
		LoadAchievementsMetadata();
	}

	private void LoadAchievementsMetadata()
	{
		string metadataPath = "Metadata/Achievements/" + k_achievementFileName;

		// Resolves to Metadata/Achievements/AchievementsConfig; GetValueOrDefault turns a failed
		// load into null, which the check below treats as no achievements.
		AchievementData[] achievements = JsonUtils.ParseJsonFileFromAssetBundle<AchievementData[]>( metadataPath, JsonUtils.LoadType.DOWNLOAD ).GetValueOrDefault( null );

		// Clearing first makes a repeated load replace the list instead of appending duplicates.
		m_achievements.Clear();
		
		if ( achievements != null )
		{
			m_achievements.AddRange( achievements );
		}
	}

	public override void OnRelease()
	{
		if ( m_platform != null )
		{
			m_platform.OnRelease();
		}
	}

	/// <summary>
	/// Achievements whose Type is neither PROGRESSION nor EVENT are not reported by this method.
	/// </summary>
	public void SyncProgressionAchievements()
	{
		List<AchievementData> progressionAchievements = new List<AchievementData>( m_achievements.FindAll( element => element.Type == AchievementData.AchievementType.PROGRESSION ));
		ProgressionCheck( progressionAchievements );

		List<AchievementData> eventAchievements = new List<AchievementData>( m_achievements.FindAll( element => element.Type == AchievementData.AchievementType.EVENT ) );
		EventsCheck( eventAchievements );

	}

	public bool IsAuthenticated()
	{
		if ( m_platform != null )
		{
			return m_platform.IsAuthenticated();
			
		}
		return false;
	}

	public void Connect()
	{
		if ( m_platform != null )
		{
			m_platform.Connect();
		}
	}

	public void ShowAchievements()
	{
		if ( m_platform != null )
		{
			m_platform.ShowAchievements();

		}
	}

	private void EventsCheck( List<AchievementData> in_achievements )
	{
		if ( m_platform == null )
		{
			return;
		}
		for ( int i=0; i < in_achievements.Count; ++i )
		{	
			AchievementData achievementData = in_achievements[ i ];
			
			string achievementId = string.Empty;
			
			achievementId = achievementData.AndroidID;

			// Negative counts are clamped to zero, and a zero count is skipped, so nothing is
			// reported for events that have not happened.
			int progressForAchievement = Mathf.Max( 0, AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount( achievementData.EventType ));

			if ( progressForAchievement > 0 )
			{
				m_platform.ReportAchievement( achievementId, progressForAchievement, achievementData.Target );
			}

		}
	}

	private void ProgressionCheck( List<AchievementData> in_achievements )
	{
		if ( m_platform == null )
		{
			return;
		}

		// Completed count is taken as unlocked count minus one: 5 unlocked gives 4 completed, and
		// 0 unlocked gives -1, which is clamped to 0.
		int birdsCompleteLevelCount = Mathf.Max ( 0, AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount( "BirdIsland" ) - 1 );
		int pigsCompleteLevelCount = Mathf.Max ( 0, AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount( "PigIsland" ) -1 );

		// Reported for SAGA_MAP_ISLAND achievements whose IslandName matches neither island; for
		// example, 4 bird plus 3 pig gives 7.
		int totalLevelIslandCompleteCount = birdsCompleteLevelCount + pigsCompleteLevelCount;

		for ( int i=0; i < in_achievements.Count; ++i )
		{	
			AchievementData achievementData = in_achievements[ i ];

			string achievementId = string.Empty;

			achievementId = achievementData.AndroidID;


			switch ( achievementData.ProgressionType )
			{
				case AchievementData.ProgressionSubType.LEVELS_COMPLETE:
				{
					switch ( achievementData.IslandType )
					{
						// Only achievements whose IslandType is SAGA_MAP_ISLAND are reported; within
						// that case the IslandName string picks the counter.
						case ( LevelsListSystem.IslandType.SAGA_MAP_ISLAND ):
						{
							if ( achievementData.IslandName == "BirdIsland" )
							{
								m_platform.ReportAchievement( achievementId, birdsCompleteLevelCount, achievementData.Target );
							}
							else if ( achievementData.IslandName == "PigIsland" )
							{
								m_platform.ReportAchievement( achievementId, pigsCompleteLevelCount, achievementData.Target );
							}
							else
							{
								m_platform.ReportAchievement( achievementId, totalLevelIslandCompleteCount, achievementData.Target );

							}
						}
						break;
					}
				}
				break;
				case AchievementData.ProgressionSubType.THREE_STAR_LEVELS:
				{
				}
				break;
			}
		}

	}

	// we need to take this android side, as we can only specify one unity empty object to receive messages.
	public void ReceiveGoogleConnectMessage( string in_nativeMessage )
	{
        // Save writes the value out now so AttemptAutoConnect can read it on a later run.
        PlayerPrefs.SetString( k_autoConnectKey, in_nativeMessage );
        PlayerPrefs.Save();
	}

	public void AttemptAutoConnect()
	{
        // Connects when no result is stored or the stored result is anything other than
        // USER_CANCELLED, so a user who cancelled sign-in is not prompted again automatically.
        if ( PlayerPrefs.HasKey( k_autoConnectKey ) && PlayerPrefs.GetString( k_autoConnectKey ) == ConnectionCode.USER_CANCELLED.ToString() )
        {
            return;
        }		

        Connect();
    }

}	
