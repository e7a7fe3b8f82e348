/*
 * Loads a level's layout from downloaded JSON: the general file gives the room count, then one
 * file per room lists bird names, which LevelConfig turns into per-room enum lists. The metadata
 * classes also let callers change the room count and a room's bird list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of this struct share the same array and lists, and GetBirds hands out that array itself,
/// so edits made through it show in every copy.
/// </summary>
public struct LevelConfig
{
	private List<BirdTypes.Birds>[] m_birds;
	private int m_numberRooms;

	public LevelConfig(int in_numberRooms, string[][] in_birds)
	{
		m_numberRooms = in_numberRooms;
		// A struct constructor must assign every field before calling an instance method such as
		// SetBirds.
		m_birds = null;
		SetBirds(in_birds);
	}

	private void SetBirds(string[][] in_birds)
	{
		m_birds = new List<BirdTypes.Birds>[in_birds.Length];
		for (int i = 0; i < in_birds.Length; i++)
		{
			m_birds[i] = new List<BirdTypes.Birds>(in_birds[i].Length);
			foreach (string sBird in in_birds[i])
			{
				// Unknown names become NONE rather than failing.
				m_birds[i].Add(BirdTypes.GetBirdTypeFromString(sBird));
			}
		}
	}

	public int GetNumberRooms()
	{
		return m_numberRooms;
	}

	public List<BirdTypes.Birds>[] GetBirds()
	{
		return m_birds;
	}
}

public static class LevelConfigUtil
{
	public static LevelConfig Load(string in_levelName)
	{
		// load info on the number of rooms from the level's general config file
		LevelGeneralConfigMetaData levelGeneralMetadata = LevelGeneralConfigMetaData.LoadMetaData(in_levelName);
		
		// update the birds with info from the room's birds config
		string[][] levelBirds = new string[levelGeneralMetadata.NumberRooms][];
		// Room index i loads file number i + 1; a count of zero yields an empty config with no
		// room files read.
		for (int i = 0; i < levelGeneralMetadata.NumberRooms; i++)
		{
			RoomBirdsConfigMetaData roomBirds = RoomBirdsConfigMetaData.LoadMetaData(in_levelName, i);
			levelBirds[i] = roomBirds.Birds;
		}
		
		return new LevelConfig(levelGeneralMetadata.NumberRooms, levelBirds);
	}

	public class LevelGeneralConfigMetaData
	{
		public int NumberRooms;

		public static LevelGeneralConfigMetaData LoadMetaData(string in_levelName)
		{
			string levelConfigPath = GetConfigPath(in_levelName);
	        return JsonUtils.ParseJsonFileFromAssetBundle<LevelGeneralConfigMetaData>(levelConfigPath, JsonUtils.LoadType.DOWNLOAD).GetValue();
		}
		
		private static string GetConfigPath(string in_levelName)
		{
			return "LevelGeneralMetadata/" + in_levelName + "Config";
		}

		public void AddRoom(int in_roomIndex) //in_roomIndex is unused in this instance
		{
			NumberRooms++;
		}
		
		public void RemoveRoom(int in_roomIndex) //in_roomIndex is unused in this instance
		{
			NumberRooms--;
		}
	}
	
	public class RoomBirdsConfigMetaData
	{
		public string[] Birds;
		
		public static RoomBirdsConfigMetaData LoadMetaData(string in_levelName, int in_roomIndex)
		{
			string levelBirdsPath = GetConfigPath(in_levelName, in_roomIndex);
	        return JsonUtils.ParseJsonFileFromAssetBundle<RoomBirdsConfigMetaData>(levelBirdsPath, JsonUtils.LoadType.DOWNLOAD).GetValue();
		}
		
		/// <summary>
		/// For level "Forest" and index 0 this gives "LevelBirdsMetadata/ForestConfig_1".
		/// </summary>
		private static string GetConfigPath(string in_levelName, int in_roomIndex)
		{
			//the room numbers begin from 1 ie for room index 0 the associated room number is 1 and so forth
			return "LevelBirdsMetadata/" + in_levelName + "Config_" + (in_roomIndex + 1);
		}
		
		public void UpdateBirds(BirdTypes.Birds[] in_birdsMagazine)
		{
			string[] sBirds = new string[in_birdsMagazine.Length];
			for (int i = 0; i < sBirds.Length; i++)
			{
				sBirds[i] = BirdTypes.GetBirdTypeAsString(in_birdsMagazine[i]);
			}
			// Replaces the whole list, converting each enum by its ordinal name.
			Birds = sBirds;
		}

		public void UpdateBirds(string[] in_birdsMagazine)
		{
			// Keeps the caller's array itself, so later changes to it show here.
			Birds = in_birdsMagazine;
		}
	}
}
