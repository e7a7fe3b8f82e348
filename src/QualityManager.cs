/*
 * Picks graphics quality from a device blacklist. If the device model appears in a JSON string
 * array loaded from the asset bundle, it switches to the quality level named "Simple" and records
 * that. ShouldShowLocalLighting reports the recorded choice.
 */
using UnityEngine;
using System.Linq;

public static class QualityManager
{
	private const string k_blacklistPath = "Quality/Blacklist";
	private const string k_simpleQuality = "Simple";
	private enum Quality
	{
		NORMAL,
		SIMPLE,
	}
	/// <summary>
	/// Starts as NORMAL, the first enum member. Only a blacklist match with a "Simple" level
	/// present changes it, and nothing here sets it back.
	/// </summary>
	private static Quality s_quality;

	public static void RefreshQualitySettings()
	{	
		// Use the blacklist system to disable expensive graphics settings on blacklisted devices
		string[] blacklistedDevices = JsonUtils.ParseJsonFileFromAssetBundle<string[]>(k_blacklistPath).GetValueOrDefault(new string[0]);
		if(blacklistedDevices.Contains(SystemInfo.deviceModel))
		{
			for(int index = 0; index < QualitySettings.names.Length; ++index)
			{
				if(QualitySettings.names[index] == k_simpleQuality)
				{
					// Passing true applies expensive changes as well. If no level is named
					// "Simple", the loop ends with the quality and s_quality unchanged.
					QualitySettings.SetQualityLevel(index, true);
					s_quality = Quality.SIMPLE;
					break;
				}
			}
		}		
	}

	public static bool ShouldShowLocalLighting()
	{
		return s_quality == Quality.NORMAL;
	}
}
