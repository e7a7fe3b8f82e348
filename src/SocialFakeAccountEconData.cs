/*
 * Loads economy data for simulated social players and a localised list of their names, and serves
 * both through static lookups. Load must run before any getter, because every getter reads the
 * static fields that Load fills. The difficulty getters turn a difficulty's integer value into a
 * key and read that player's entry. The modifier getters then draw a random value from a
 * two-element range in that entry.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SocialFakeAccountEconData
{
	private const string k_socialPlayersVersion = "2.0";
	private const string k_JSONSocialPlayersMetadataFilename = "Economy/SocialPlayers";
	
	private const string k_socialPlayerNamesVersion = "2.0";
	private const string k_JSONSocialPlayerNamesMetadataFilename = "Economy/SocialNames";
	
	private const string k_defaultLocalisation = "en";
	
	/// <summary>
	/// Indexed by the integer value of AdaptiveDifficultySystem.Difficulty, so the order of these
	/// keys must follow that enum; a value of 1 gives "baseline_standard", and any value above 2 is
	/// outside the array.
	/// </summary>
	private static readonly string[] k_difficultyKeys =
		new string[]
	{
		"baseline_easy",
		"baseline_standard",
		"baseline_hard",
	};
	
	private static SocialPlayerMetaData m_metaData = null;

	private const SystemLanguage k_defaultLanguage = SystemLanguage.English;
	private static string[] m_socialNames = null;
	
	#region Loading
	
	public static void Load()
	{
		m_metaData = EconomyDataUtils.LoadFile<SocialPlayerMetaData>(k_JSONSocialPlayersMetadataFilename, k_socialPlayersVersion).GetValue();
		LoadSocialNames();
	}
	
	private static void LoadSocialNames()
	{
		Maybe<SocialNamesMetaData> namesData = EconomyDataUtils.LoadFile<SocialNamesMetaData>(k_JSONSocialPlayerNamesMetadataFilename, k_socialPlayerNamesVersion);
		
		string localisationKey = GetLocalisationKey(Application.systemLanguage);
		
		SocialNamesMetaData.Localisation namesForLanguage;
		SocialNamesMetaData valueFromMaybe = namesData.GetValue();
		// GetLocalisationKey only ever yields en, fr, it, de or es, so only those entries are
		// looked up here. The English fallback uses the dictionary indexer, which throws
		// KeyNotFoundException if the file has no en entry.
		if(valueFromMaybe.socialNames.ContainsKey(localisationKey))
		{
			namesForLanguage = valueFromMaybe.socialNames[localisationKey];
		}
		else
		//if they don't have localisation for my language use English by default.
		{
			namesForLanguage = valueFromMaybe.socialNames[GetLocalisationKey(k_defaultLanguage)];
		}
		
		m_socialNames = namesForLanguage.names;
	}
	
	#endregion
	
	public static string[] GetFakeNames(int in_count)
	{
		// Shuffles the shared name array in place, so each call picks a new random set, and the
		// stored order changes for later callers too. in_count must not exceed the number of
		// loaded names, or the copy loop reads past the end of the array.
		ArrayUtils.Shuffle<string>(m_socialNames);

		string[] namesArray = new string[in_count];
		for(int i=0; i<namesArray.Length; ++i)
		{
			namesArray[i] = m_socialNames[i];
		}

		return namesArray;
	}

	public static SocialPlayerMetaData.SocialPlayer GetPlayerFromDifficulty(AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		string key = ConvertDifficultyToKey(in_difficulty);
		return m_metaData.socialPlayers[key];
	}

	public static float GetAverageScoreModifier(AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		SocialPlayerMetaData.SocialPlayer data = GetPlayerFromDifficulty(in_difficulty);
		return data.GetAverageScoreModifier();
	}

	public static float GetRankModifier(AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		SocialPlayerMetaData.SocialPlayer data = GetPlayerFromDifficulty(in_difficulty);
		return data.GetRankModifier();
	}

	private static string ConvertDifficultyToKey(AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		return k_difficultyKeys[(int)in_difficulty];
	}

	private static string GetLocalisationKey(SystemLanguage in_language)
	{
		// Maps a system language to the short key used in the names file; English and every
		// unlisted language give the default key.
		switch (in_language)
		{
			case SystemLanguage.English:
			{
				return k_defaultLocalisation;
			}
			case SystemLanguage.French:
			{
				return "fr";
			}
			case SystemLanguage.Italian:
			{
				return "it";
			}
			case SystemLanguage.German:
			{
				return "de";
			}
			case SystemLanguage.Spanish:
			{
				return "es";
			}
			default:
			{
				return k_defaultLocalisation;	// we need to default to something for unsupported languages. 
			}
		}
    }
	
	#region Metadata
	public class SocialPlayerMetaData
	{
		public Dictionary<string, SocialPlayer> socialPlayers { get; set;}

		public class SocialPlayer
		{
			public string profileId { get; set; }
			public int	difficultyId { get; set; }
			public bool	completes { get; set; }
			public float[] completeLevels { get; set; }
			public float[] scoreMultiplier { get; set; }
			public int	improvements { get; set; }
			public float[] improvePercent { get; set; }
			public float improvementLimit { get; set; }
			public int	giftLimit { get; set; }
			public int	reciprocalGifts { get; set; }
			public float[] rankDiff { get; set; }

			public float GetAverageScoreModifier()
			{
				// Unity's float Random.Range includes both ends, so a range of [0.8, 1.2] can
				// return anything from 0.8 to 1.2, such as 1.05. The result differs on each call,
				// and scoreMultiplier needs at least two elements.
				return UnityEngine.Random.Range(scoreMultiplier[0], scoreMultiplier[1]);
			}

			public float GetRankModifier()
			{
				return UnityEngine.Random.Range(rankDiff[0], rankDiff[1]);
			}
		}
	}

	public class SocialNamesMetaData
	{
		public Dictionary<string, Localisation> socialNames { get; set;}
		
		public class Localisation
		{
			public string	localisationId		{ get; set; }
			public string[]	names				{ get; set; }
		}
	}
	#endregion
}
