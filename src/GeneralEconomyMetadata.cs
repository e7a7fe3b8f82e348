/*
 * Holds general economy tuning values read from a JSON resource and exposes them through static
 * getters. Load parses the file through EconomyDataUtils.LoadFile, replaces the shared m_metadata,
 * and then copies the two rate-app level arrays into lists. Every getter reads that shared
 * instance, so calls made before Load see the field defaults declared in General. Most getters
 * pass a field through unchanged; a few derive a value: the revive limit, the tutorial level
 * offset, seconds from days, respin cost, the timed window check and a random key count.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GeneralEconomyMetadata
{
	#region Fields
	
	//version of this metadata (from JSON)
	private const string k_version = "1.5";
	
    /// Relative location of the file in the Resources folder. Files are JSON.
    private const string k_JSONMetadataFilename = "Economy/General";
	
	//the actual metadata
	private static Metadata m_metadata = new Metadata();
    /// <summary>
    /// Filled only by Load and read only by ShouldDisplayRateApp; before Load both lists are empty,
    /// so that method returns false for every level.
    /// </summary>
    private static List<int> m_rateAppBirdLevels = new List<int>();
    private static List<int> m_rateAppPigLevels = new List<int>();
    
    #endregion // Fields

    #region Methods
    
	// Loads the metadata from file
	public static void Load()
	{
        Maybe<Metadata> loadedData = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);
        Metadata metadata = loadedData.GetValue();
		// The list copies below read from this object, so they must run after the assignment or
		// they would copy the previous data.
		m_metadata = metadata;

        // Stuff the rate app levels lists into lists that won't autodegrade to strings
        m_rateAppBirdLevels = new List<int>(m_metadata.general.rateAppBirdLevels);
        // The List constructor throws ArgumentNullException if either array is null after loading.
        m_rateAppPigLevels = new List<int>(m_metadata.general.rateAppPigLevels);
    }

	public static int GetNumberPermittedRevives()
	{
		// A negative limit, including the default -1, means unlimited and maps to int.MaxValue;
		// for example -1 gives 2147483647 while 3 stays 3.
		return (m_metadata.general.reviveLimit >= 0) ? m_metadata.general.reviveLimit : int.MaxValue;
	}

	public static int GetReviveCostPremium()
	{
		return m_metadata.general.reviveCost;
	}

	public static int GetIslandSwapButtonUnlockLevel()
	{
		return m_metadata.general.islandSwapButtonUnlockLevel;
	}

	public static int GetReviveCostPremiumIncrement()
	{
		return m_metadata.general.reviveCostIncrement;
	}
    
    public static int GetEnergyRestockFromPremiumAmount()
    {
        return m_metadata.general.energyPackSize;
    }

	public static int GetRetryEnergyRequirement()
	{
		return m_metadata.general.retryEnergy;
	}
    
    public static int GetEnergyRestockFromVideoAmount()
    {
        return m_metadata.general.energyPerVideo;
    }
    
    public static int GetEnergyRestockFromGiftAmount()
    {
        return m_metadata.general.energyFromFriend;
    }
    
    public static int GetEnergyRequestCooldown()
    {
        return m_metadata.general.energyRequestCooldown;
    }
    
    public static int GetDigimarcTutorialLevel()
    {
        // Adds one to the stored value, so 4 in the JSON yields 5.
        return m_metadata.general.digimarcTutorialLevel + 1;
    }

	public static int GetDigimarcFailCompensation()
	{
		return m_metadata.general.digimarcFailCompensation;
	}
    
    public static int GetEnergyCostIntroLevel()
    {
        return m_metadata.general.energyCostIntro;
    }
    
    public static int GetReviveCostIntroLevel()
    {
        return m_metadata.general.reviveCostIntro;
    }

	public static string GetHardMinVersion()
	{
		return m_metadata.general.hardMinVersion;
	}
	
	public static string GetSoftMinVersion()
	{
		return m_metadata.general.softMinVersion;
	}

	public static int GetMysteryBoxKeyCostPremium()
	{
		return m_metadata.general.mysteryKeyCost;
	}

	public static int GetMysteryBoxKeyCostPremiumIncrement()
	{
		return m_metadata.general.mysteryKeyIncrement;
	}

	public static int GetMysteryBoxKeyRestockAmount()
	{
		return m_metadata.general.mysteryKeyBatch;
	}

	public static int GetMysteryBoxKeysUnlockLevel()
	{
		return m_metadata.general.mysteryKeyUnlockLevel;
	}
	
	public static int GetNumPlaysPerAd()
	{
		return m_metadata.general.playsPerAd;
	}
	
	public static int[] GetRetentionNotifIntervals()
	{
		// Returns the stored array itself, so a caller that writes into it changes the value every
		// later caller sees.
		return m_metadata.general.retentionNotifIntervals;
	}
	
	public static int GetMaxNotifsPerDay()
	{
		return m_metadata.general.notifsPerDay;
	}
	
	public static int GetNotifsCutoffTime()
	{
		return m_metadata.general.notifsCutoffTime;
	}
	
	public static int GetNotifsMinInterval()
	{
		return m_metadata.general.notifsMinInterval;
	}
	
	public static int GetNotifsStartTime()
	{
		return m_metadata.general.notifsStartTime;
	}
	
	public static int[] GetInviteNotifIntervals()
	{
		return m_metadata.general.inviteNotifIntervals;
	}
	
	public static int[] GetTreasureHuntNotifIntervals()
	{
		return m_metadata.general.treasureNotifIntervals;
	}
	
	public static int GetDayCycleDurationMins()
	{
		return m_metadata.general.dayCycleChangeTimer;
	}
    
    public static int GetReviveRewardAdCooldownDurationInSeconds()
    {
        return m_metadata.general.reviveVideoCooldown;
    }
    
    public static int GetEnergyRewardAdCooldownDurationInSeconds()
    {
        return m_metadata.general.energyVideoCooldown;
    }
    
    public static int GetSocialChallengeRewardAdCooldownDurationInSeconds()
    {
        return m_metadata.general.treasureVideoCooldown;
    }

    public static bool AllowedToRateApp()
    {
        // Any positive value enables the popup; zero or a negative value disables it.
        return (m_metadata.general.rateAppPopupEnabled > 0);
    }

    public static bool ShouldDisplayRateApp(int in_levelProgressNumber, string in_islandName)
    {
		// Island names must match exactly and are case-sensitive; any other name, such as
		// "birdisland", yields false.
		switch ( in_islandName )
		{
			case "BirdIsland": 
				return m_rateAppBirdLevels.Contains( in_levelProgressNumber );
			case "PigIsland": 
				return m_rateAppPigLevels.Contains( in_levelProgressNumber );
			default: 
				return false;
		}
    }

	public static int GetAdEnableLevel()
	{
		return m_metadata.general.adEnableLevel;
	}
    
    public static int GetNotificationStartingLevel()
    {
        return m_metadata.general.askNotificationLevel;
    }

	public static double GetNumSecondsToAutoPigUnlock()
	{
		// Multiplies days by 86400 in int arithmetic, then widens the product to double; the
		// default 14 gives 1,209,600 seconds.
		return ( m_metadata.general.daysToAutoPigUnlock * 60 * 60 * 24 );
	}

	public static int GetWoFRespinPremiumCost( int in_spinNum )
	{
		// Cost grows linearly with the spin number: with the defaults 1 and 1, spin 0 costs 1 and
		// spin 2 costs 1 + 1*2 = 3.
		return m_metadata.general.wofRespinCost + ( m_metadata.general.wofRespinIncrement * in_spinNum );
	}

    public static bool IsDeLaSoulActive()
    {
        long now = Time.unixTimestamp;
        long start = m_metadata.general.deLaSoulStartUnix;
        long end = m_metadata.general.deLaSoulEndUnix;

        // The window includes its start and excludes its end; with the defaults 0 and 1 it covers
        // only the first second of the epoch, so it is off for current timestamps.
        return (now >= start && now < end);
    }

	public static int GetWoFRespinTimerSecs()
	{
		return m_metadata.general.wofRespinTimer;
	}

	public static float GetHatchlingAppearanceProbability()
	{
		return m_metadata.general.hatchlingProbability;
	}

	public static int GetNumOfHatchlingKeys()
	{
		// The int overload of Random.Range excludes its maximum, so the index runs from 0 to
		// Length-1 with equal chance. Repeating a value weights it: [1,1,2] gives 1 with a chance
		// of 2/3. An empty array gives index 0, and the lookup throws IndexOutOfRangeException.
		int randomIndex = Random.Range(0, m_metadata.general.hatchlingKeyBonusWeightings.Length);

		return m_metadata.general.hatchlingKeyBonusWeightings[ randomIndex ];
	}

	#endregion // Methods

    #region Data

	/// <summary>
	/// Mirrors the JSON layout, with a single nested "general" object.
	/// </summary>
	private class Metadata
	{
		public General general = new General();

		public class General
		{
			public int digimarcFailCompensation = 20;
			public int digimarcTutorialLevel;
			public int energyCostIntro;
			
			public int islandSwapButtonUnlockLevel = 5;
			
			public string hardMinVersion = "0.0";
			public string softMinVersion = "0.0";
			
			public int energyPackSize;
			public int energyPerVideo;
			public int energyFromFriend;
			public int energyRequestCooldown;
			public int reviveCostIntro;
			/// <summary>
			/// The default -1 is read as unlimited revives by GetNumberPermittedRevives.
			/// </summary>
			public int reviveLimit = -1;
			public int reviveCost;
			public int reviveCostIncrement;
			public int retryEnergy;
			public int mysteryKeyCost;
			public int mysteryKeyIncrement;
			public int mysteryKeyBatch;
			public int mysteryKeyUnlockLevel;
			public int notifsPerDay;
			public int notifsCutoffTime;
			public int notifsMinInterval;
			public int notifsStartTime;
			public int playsPerAd;
			public int energyVideoCooldown;
			public int treasureVideoCooldown;
			public int reviveVideoCooldown;
			public int adEnableLevel;
			public int askNotificationLevel;

			/// <summary>
			/// Each single-element array holds one zero until Load supplies real intervals.
			/// </summary>
			public int[] retentionNotifIntervals = new int[1];
            public int[] inviteNotifIntervals = new int[1];
            public int[] treasureNotifIntervals = new int[1];

			public int rateAppPopupEnabled;
			/// <summary>
			/// Stored in days; GetNumSecondsToAutoPigUnlock converts it to seconds.
			/// </summary>
			public int daysToAutoPigUnlock = 14;

			public int wofRespinCost = 1;
			public int wofRespinIncrement = 1;
			public int wofRespinTimer = 5;

			public int[] rateAppBirdLevels = new int[1];
            public int[] rateAppPigLevels = new int[1];
			
			public int dayCycleChangeTimer = 1;

			public float hatchlingProbability;
			/// <summary>
			/// The entries are drawn uniformly by GetNumOfHatchlingKeys, so the count of each value
			/// sets its odds.
			/// </summary>
			public int[] hatchlingKeyBonusWeightings = new int[1];

            public long deLaSoulStartUnix;
            public long deLaSoulEndUnix = 1; //in case of issue in JSON

        } // class General
    } // class Metadata

    #endregion // Data
}
