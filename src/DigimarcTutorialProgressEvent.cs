/*
 * Sends a "DigimarcTutorialProgress" analytics event for each DIGIMARC_TUTORIAL_PROGRESS micro
 * event, reporting a tutorial button identifier.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigimarcTutorialProgressEvent : BaseMetricEvent {
	
	private const string k_eventName = "DigimarcTutorialProgress";
	
	/// <summary>
	/// Public button identifier strings, each named for one tutorial button. This class never
	/// checks against them; the value it reports is whatever in_params[0] holds.
	/// </summary>
	public const string k_buttonStart = "dm_startPressed";
	public const string k_buttonHatchlings = "dm_htchPressed";
	public const string k_buttonDeLaSoul = "dm_delASoulPressed";
	public const string k_buttonMightyEagle = "dm_mtyEglPressed";
	public const string k_buttonExitMightyEagle = "dm_mtyElgExit";
	public const string k_buttonExitHatchlings = "dm_htchExit";
	public const string k_buttonMovie = "dm_moviePressed";
	public const string k_buttonExitMovie = "dm_movieExit";
	public const string k_buttonNextGeneral = "dm_initNext";
	public const string k_buttonExitGeneral = "dm_initExit";
	public const string k_buttonNextHowTo = "dm_howToNext";
	public const string k_buttonExitHowTo = "dm_howToExit";
	public const string k_buttonMoreInfo = "dm_permisInfo";
	public const string k_buttonExitMoreInfo = "dm_infoExit";
	public const string k_buttonSettings = "dm_permisSettings";
	public const string k_buttonNextSettings = "dm_settingsNext";
	public const string k_buttonExitSettings = "dm_settingsExit";
	public const string k_buttonExitPermissions = "dm_permisExit";

	public DigimarcTutorialProgressEvent() {
		
	}
	
	public override void OnDataEventCreated( AnalyticMicroEvents in_eventName, params string[] in_params ) {
		
		if ( in_eventName == AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS ) {
			// The payload has exactly two pairs: the stored REVIVE count and the button identifier
			// from in_params[0]. The trailing comma inside the initializer is legal C#.
			var analyticsValues = new KeyValuePair<string, string>[] { 
				new KeyValuePair<string, string>( "glblCnt", AnalyticsStorageSystem.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString() ),
				new KeyValuePair<string, string>( "dm_tutBtn", in_params[0] ),
			};
		
			Fire( k_eventName, analyticsValues );
		}
	}
}
