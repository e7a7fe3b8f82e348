/*
 * Bridges the game to native Android plugins: a microphone-based Digimarc listener and the Zappar
 * SDK. It turns what they report into in-game unlocks and rewards. Calls go out as static Java
 * methods on the current Unity activity, and results come back as string messages to the public
 * Receive and Response methods. Detected rewards are pushed onto a pending stack that is written
 * to storage, then shown through unlock panels or a movie. Each dismissal or finished movie pops
 * that stack and saves it again. Zappar messages are split into detection codes, passed to caller
 * delegates, and progress values that become map rewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PluginHandler : AppSingleton<PluginHandler>
{
	/// <summary>
	/// Sample messages for debugging: a bare code is the detection form, and a code followed by a
	/// colon and a number is the reward form, the two shapes ReceiveZapparMessage tells apart.
	/// </summary>
	public static string k_debugFakeZapparDetectionMessage = "zap_1";
	public static string k_debugFakeZapparRewardMessage = "zap_1:100";
	public static string k_zapparRewardPackageID = "zap";

	public enum Payload
	{
		MOVIE = 0,
		HATCHLING,
		EAGLE,
		NONE,
	}

	public enum PermissionType {
		GRANTED = 0,
		DENIED,
		ALREADY_STARTED,
		REQUISITES_NOT_MET,	
	};	
	
	public delegate void PermissionsResponse( PermissionType in_response );

	bool m_startedDigimarc = false;
	bool m_zapparCompatible = false;
	bool m_zapparCompatibilityRetrieved = false;
	UIUnlockedHatchlings m_hatchlingUnlockedPanel = null;
	UIUnlockedEagle m_eagleUnlockedPanel = null;
	UIPigsUnlocked m_pigsUnlockedPanel = null;

	
	const string k_digimarcStatusImageName = "DigimarcStatusImage";
	const string k_digimarcWorkingStatusImage = "DigimarcListening";
	const string k_digimarcListeningStatusObjName = "DigimarcListeningStatus";
	
	const string k_idleStatusImageName = "DigimarcIdle";
	const string k_recievingNewMessageImageName = "DigimarcRecievingNew";
	const string k_recievingOldMessageImageName = "DigimarcRecievingOld";

	public const string k_movieTrailerKey = "PigUnlockMovie";
	public const string k_movieTrailerAsset = "PigUnlockMovie.mp4";

	/// <summary>
	/// Entries are compared against the uppercased incoming ID, so they must be uppercase. A new
	/// code found in none of these lists is still logged to analytics but unlocks nothing.
	/// </summary>
	private readonly List<string> k_digimarcMovieCodes = new List<string> { "000C69" };
	private readonly List<string> k_digimarcHatchlingCodes = new List <string>{ 	/* Phantogs */"000CD1","000CD6","000CDD","000CDE","000CDF","000CE0","000CE1",
																					/* Epic Phantogs */"000CE2","000CE3","000CE4","000CE5","000CE6","000CE7","000CE8","000CE9","000CEA", "000CEB"	,
																					/* Frostogs */ "000CEE","000CEF","000CF1",
																					/* Epic Frostogs */"000CF4","000CF6","000CF7","000CF8","000CFA","000CFB","000CFC","000CFD","000CFE","000CFF","000D00","000D01","000D02" ,"000D28", "000D27", "000D29", "000D2A",
																					/* Finn, Ice */ 	"000CF0"

																				};
	private readonly List<string> k_digimarcMightyEagleCodes = new List<string>{ "000CD0", "000CD2", "000CD3", "000CD4", "000CD5", "000CD8", "000CD9", "000CDA", "000CEC", "000CED", "000CF3", "000CF5"};


	/// <summary>
	/// Empty default delegates let these fields be invoked before any caller has registered one,
	/// without null checks.
	/// </summary>
	PermissionsResponse m_digimarcPermissionsResponse = delegate ( PermissionType a ) { };
	System.Action m_zapparFinishedDelegate = delegate () { };
	System.Action<string> m_zapparDetectionDelegate = delegate ( string a ) { };
	System.Action<string, float> m_zapparMessageDelegate = delegate ( string a, float b ) { };
	System.Action<bool> m_zapparCompatibilityDelegate = delegate ( bool a ) { };

	/// <summary>
	/// Rewards detected but not yet shown, newest on top. It is saved to storage after each push or
	/// pop, and SetPendingDigimarcPayloads can replace it wholesale.
	/// </summary>
	private Stack<DigimarcStateSystem.DigimarcReward> m_pendingPayloadsToUnlock = new Stack<DigimarcStateSystem.DigimarcReward>();


	//Tries to show payloads that have previously been unlocked but not viewed
	public void TryShowPendingPayloadUnlocks()
	{
		if ( m_pendingPayloadsToUnlock.Count == 0 )
		{
			return;
		}

		// Each Stack-from-Stack copy reverses order, so two copies restore it. With MOVIE pushed
		// before HATCHLINGS, the loop shows HATCHLINGS first, just as the original would pop. The
		// copy is needed because the handlers can call DigimarcPayloadUnlockComplete, which pops
		// m_pendingPayloadsToUnlock while this loop runs.
		Stack<DigimarcStateSystem.DigimarcReward> everythingSafeCopy = new Stack<DigimarcStateSystem.DigimarcReward>(new Stack<DigimarcStateSystem.DigimarcReward>(m_pendingPayloadsToUnlock));

		while ( everythingSafeCopy.Count > 0)
		{
			DigimarcStateSystem.DigimarcReward reward = everythingSafeCopy.Pop();

			switch (reward)
			{
				case DigimarcStateSystem.DigimarcReward.MOVIE_CLIP:
				{		
					OnDigimarcSuccessfulMovieDetection();
					break;
				}

				case DigimarcStateSystem.DigimarcReward.HATCHLINGS:
				{
					OnDigimarcSuccessfulHatchlingDetection();
					break;
				}

				case DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE:
				{
					OnDigimarcSuccessfulEagleDetection();
					break;
				}
			}
		}
	}

	//Called by either the Eagle/Hatchling panel dismiss callback, or Video Playback Complete (see TryPlayMovieTrailer())
	private void DigimarcPayloadUnlockComplete() 
	{
		// Pops whatever reward is on top rather than a named one, which matches the top-first
		// order TryShowPendingPayloadUnlocks works in. An empty stack is still saved.
		if (m_pendingPayloadsToUnlock.Count > 0)
		{
			m_pendingPayloadsToUnlock.Pop();
		}
		//Store updated pending stack (forever to storage - stored in persistentDataPath)
		AppSingleton<MiscellaneousStorage>.GetInstance().SetPendingDigimarcPayloads(m_pendingPayloadsToUnlock);
	}

	public void OnHatchlingsUnlockedPanelAvailable( UIUnlockedHatchlings in_unlockedPanel )
	{
		m_hatchlingUnlockedPanel = in_unlockedPanel;
		// Registering the dismiss callback is what lets closing this panel pop the pending stack.
		m_hatchlingUnlockedPanel.SetDismissDelegate(DigimarcPayloadUnlockComplete);
	}

	public void OnEagleUnlockedPanelAvailable(UIUnlockedEagle in_unlockedPanel)
	{
		m_eagleUnlockedPanel = in_unlockedPanel;
		m_eagleUnlockedPanel.SetDismissDelegate(DigimarcPayloadUnlockComplete);
	}	

	public void OnPigsUnlockedPanelAvailable(UIPigsUnlocked in_unlockedPanel)
	{
		// Only stored; no dismiss callback is set for this panel.
		m_pigsUnlockedPanel = in_unlockedPanel;
	}

	public void RestartDigimarcIfStarted()
	{
		// Requires that the microphone decision was made and granted, then restarts active audio;
		// m_startedDigimarc is not consulted.
		if ( !AppSingleton<DigimarcStateSystem>.GetInstance().HasMicPermissionDecisionBeenMade() )
		{
			return; //We are not ready to start anyway
		}	
		
		if ( !AppSingleton<DigimarcStateSystem>.GetInstance().HasAppMicPermissionBeenGranted() )
		{
			return; //Don't have permissions so we can't run it
		}			
			
		AppSingleton<AudioSystem>.GetInstance().RestartActiveAudio();
	}

	public void SetPendingDigimarcPayloads(Stack<DigimarcStateSystem.DigimarcReward> in_pendingPayloads)
	{
		//Set the pending payload props
		m_pendingPayloadsToUnlock = in_pendingPayloads;
	}

	public void StartDigimarcIfPermitted(PermissionsResponse in_digimarcPermissionsResponse)
	{
		// m_startedDigimarc is only ever set to true in this class, so every call after the first
		// gets ALREADY_STARTED and nothing else happens.
		if ( m_startedDigimarc )
		{
			// Shouldn't be starting it twice, send error straight back
			in_digimarcPermissionsResponse(PermissionType.ALREADY_STARTED);	
			return;
		}
		
		//Block ads as Digimarc will cause the app to pause
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);
		
		// The response callback is only stored; the success path here does not invoke it.
		m_digimarcPermissionsResponse = in_digimarcPermissionsResponse;

		AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		activity.CallStatic ("StartListeningDigimarc");
					
		m_startedDigimarc = true;

		AppSingleton<AudioSystem>.GetInstance().RestartActiveAudio();
	}

	public void ReceiveDigimarcMessage( string in_nativeMessage )
	{
		// Expects protocol:id with an optional third part, and only a third part equal to "new"
		// acts. For "p:abc:new" the ID "ABC" is matched against the code lists, and analytics get
		// the original "abc". Then the stack is saved and pending unlocks are shown. Two-part
		// messages do nothing.
		string[] parts = in_nativeMessage.Split(':');
		
		string protocol = parts[0];
		string messageID = parts[1];
		
		// if new detected
		if (parts.Length > 2)
		{
			if ( parts[2] == "new" )
			{
				string upperCaseMessage = messageID.ToUpper();
				// is this a special item?
				if( k_digimarcMovieCodes.Contains(upperCaseMessage))
				{
					// The detected flag in storage is separate from the viewed flag that the show
					// handlers check before displaying.
					AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP, true);
					
					m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP);
				}
				else if(k_digimarcHatchlingCodes.Contains(upperCaseMessage))
				{
					m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.HATCHLINGS);
					AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.HATCHLINGS, true);
				}
				else if(k_digimarcMightyEagleCodes.Contains(upperCaseMessage))
				{
					m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE);
					AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE, true);
				}
				

				// Logged for every new message, including IDs that matched no list.
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_EVENT_RECEIVED, new string[] { messageID });
				
				//Store new Digimarc payloads (forever to storage - stored in persistentDataPath)
				AppSingleton<MiscellaneousStorage>.GetInstance().SetPendingDigimarcPayloads(m_pendingPayloadsToUnlock);
				
				//Check if we can show any pending unlocks yet
				TryShowPendingPayloadUnlocks();
			}	
		}
	}

	private void OnDigimarcSuccessfulMovieDetection()
	{
		// Already viewed entries are popped without showing. If Toons TV is open nothing happens,
		// and the entry stays pending for a later TryShowPendingPayloadUnlocks.
		if ( AppSingleton<MiscellaneousStorage>.GetInstance().GetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP) )
		{
			//We've done this, make sure it is removed
			DigimarcPayloadUnlockComplete();
			return;
		}
		
		//Ensure Toons TV is not opened (one of many reasons the movie might not show)
		if ( !AppSingleton<ToonsManager>.GetInstance().IsToonsTVOpened() ) // Don't do this if we're about to show the video due to being clicked on the map
		{
			TryPlayMovieTrailer();
		}
	}

	private void OnDigimarcSuccessfulHatchlingDetection()
	{
		if ( AppSingleton<MiscellaneousStorage>.GetInstance().GetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.HATCHLINGS) )
		{
			//We've done this, make sure it is removed
			DigimarcPayloadUnlockComplete();
			return;
		}

		// Without a registered panel the entry stays on the stack until a later call finds one.
		if ( m_hatchlingUnlockedPanel != null )
		{
			m_hatchlingUnlockedPanel.SetUnlockType(DigimarcStateSystem.DigimarcReward.HATCHLINGS);
			SceneSingleton<PopupManager>.GetInstance().Push(m_hatchlingUnlockedPanel, PopupManager.Priority.MEDIUM);
		}
	}
	
	private void OnDigimarcSuccessfulEagleDetection()
	{
		if ( AppSingleton<MiscellaneousStorage>.GetInstance().GetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE) )
		{
			//We've done this, make sure it is removed
			DigimarcPayloadUnlockComplete();
			return;
		}

		if ( m_eagleUnlockedPanel != null )
		{
			m_eagleUnlockedPanel.SetUnlockType(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE);
			SceneSingleton<PopupManager>.GetInstance().Push(m_eagleUnlockedPanel, PopupManager.Priority.MEDIUM);
		}
	}

	/// <summary>
	/// Calls are dropped unless DEBUG is defined. Clears the viewed flags and pushes movie,
	/// hatchlings, then eagle, so the eagle panel is tried first.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public void DebugUnlockDigimarc()
	{
		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP, true);
		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP, false);
		m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP);

		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.HATCHLINGS, false);
		m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.HATCHLINGS);
		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.HATCHLINGS, true);

		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE, false);
		m_pendingPayloadsToUnlock.Push(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE);
		AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE, true);
		
		AppSingleton<MiscellaneousStorage>.GetInstance().SetPendingDigimarcPayloads(m_pendingPayloadsToUnlock);

		TryShowPendingPayloadUnlocks();
	}
	
	public void DigimarcPermissionsResponse( string in_nativeMessage )
	{
	}

	/// <summary>
	/// If digimarc has been previously unlocked, return false
	/// If no digimarc, but we can't download the specific file, return false
	/// Else, show the video and return either true if displayed/attempted to show, or false if we failed to show the video
	/// </summary>
	
	public bool TryPlayMovieTrailer(bool in_forceShow = false)
	{
		/* We shouldn't ever need access to this file - the .w should always exist. */
		if ( !in_forceShow && TextFileUtils.DoesFileExist(k_movieTrailerAsset + ".w", TextFileUtils.Location.PERSISTENT) )
		{
			//Already unwrapped, don't play again
			DigimarcPayloadUnlockComplete();
			return false;
		}
		
		/* get download state of movie asset (used later) */
		MultiPartDownloadSystem.Asset.State downloadState = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetState(k_movieTrailerAsset);

		// in_forceShow skips only the .w marker check; the download-state and file checks below
		// still apply. READY_TO_ASSEMBLE is assembled with the passphrase from
		// MYOBSystem.HaveYouHeardAboutThis, and COMPLETE goes straight on. Any other state, or a
		// failed assembly, pops the pending entry and returns false.
		switch (downloadState)
		{
			case MultiPartDownloadSystem.Asset.State.READY_TO_ASSEMBLE:
				string passphrase = MYOBSystem.HaveYouHeardAboutThis(k_movieTrailerAsset);

				if (!AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfo(k_movieTrailerAsset).Assemble(passphrase))
				{
					LogUtils.WarningLog("Couldn't assemble movie with key " + passphrase);
					DigimarcPayloadUnlockComplete();
					return false;
				}
				break;
					
			case MultiPartDownloadSystem.Asset.State.COMPLETE:
				// Already dealt with
				break;
				
			default:
				LogUtils.WarningLog("Movie not ready to play: asset state = " + downloadState.ToString());
				DigimarcPayloadUnlockComplete();
				return false;
		}
		
		// True means playback was started; the entry is popped and the movie marked viewed only
		// when PlayVideoCoroutine ends. A missing file returns false and leaves the entry on the
		// stack.
		string absoluteVideoLocation = System.IO.Path.Combine(Application.persistentDataPath, k_movieTrailerAsset);
		
		if (System.IO.File.Exists(absoluteVideoLocation))
		{
			string path = absoluteVideoLocation;
			StartCoroutine(PlayVideoCoroutine(path));
			return true;
		}
		else
		{
			LogUtils.WarningLog("Couldn't find movie at "+absoluteVideoLocation+" although key status is "+downloadState.ToString());
		}

		return false;
	}

	/// <summary>
	/// Saves the orientation, allows landscape autorotation and fades in, yielding a frame at a
	/// time until the fade ends. It then forces landscape and waits one frame before starting the
	/// full-screen movie, which input can cancel and which is aspect-fitted on black. Afterwards it
	/// restores the saved orientation and autorotation flags, fades out, marks the movie viewed and
	/// pops the pending entry, in that order.
	/// </summary>
	IEnumerator PlayVideoCoroutine (string in_videoPath)
	{
		ScreenOrientation original = Screen.orientation;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		
		AppSingleton<FadeScreenController>.GetInstance().StartFadeIn();
        while(AppSingleton<FadeScreenController>.GetInstance().isFading()) yield return null;       
        
        

        Screen.orientation = ScreenOrientation.Landscape;

        yield return null;
        Handheld.PlayFullScreenMovie(in_videoPath, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        
       
		yield return new WaitForEndOfFrame();
    
		float cacheTime = Time.timeSinceLevelLoad;
		int currCount = 0;
		float currPauseWait = 0f;

		// Runs at most 100 passes, ending early once timeSinceLevelLoad differs from the cached
		// value by 0.1 or more.
		while(Mathf.Abs(Time.timeSinceLevelLoad - cacheTime)< 0.1f && currCount < 100)
		{
		    currCount++;
		    currPauseWait = 0f;
		    while(currPauseWait < 0.1f)
		    {
		        currPauseWait+=Time.getDeltaTime(Time.Channel.APP);
		    }
		    
		    cacheTime = Time.timeSinceLevelLoad;
		}        
        
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.orientation = original;

		// Accumulates APP-channel delta time until the total reaches 3 before the fade-out starts.
		float currWait = 0;
		while (currWait < 3f)
		{
			currWait += Time.getDeltaTime(Time.Channel.APP);
		}

		AppSingleton<FadeScreenController>.GetInstance().StartFadeOut();
        while(AppSingleton<FadeScreenController>.GetInstance().isFading()) yield return null;	
        
        AppSingleton<MiscellaneousStorage>.GetInstance().SetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP, true);
		//Unlock complete once played
		DigimarcPayloadUnlockComplete();
	}

	public void RequestZapparCompatibility(System.Action<bool> in_onCompatResponse)
	{
		// Once a response has arrived, the cached answer is returned at once. Otherwise the
		// callback is stored and the plugin asked; a second request before the answer replaces the
		// first callback.
		if (m_zapparCompatibilityRetrieved)
		{
			in_onCompatResponse(m_zapparCompatible);
			return;
		}
		
		m_zapparCompatibilityDelegate = in_onCompatResponse;

		AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		activity.CallStatic ("RequestZapparCompatibility");
	}

	public void ZapparCompatibilityResponse( string in_compatMessage )
	{
		// Only the exact string "yes" counts as compatible; the callback runs before the result is
		// marked as cached.
		m_zapparCompatible = in_compatMessage == "yes" ? true : false;
		m_zapparCompatibilityDelegate(m_zapparCompatible);
		m_zapparCompatibilityRetrieved = true;
	}


	public void StartZapparSDK( System.Action in_finishedDelegate, System.Action<string> in_codeDetectedDelegate, System.Action<string, float> in_receiveMessageDelegate )
	{
		// The delegates are stored even in the editor, where the finished callback fires at once
		// and the plugin is never called.
		m_zapparFinishedDelegate = in_finishedDelegate;
		m_zapparDetectionDelegate = in_codeDetectedDelegate;
		m_zapparMessageDelegate = in_receiveMessageDelegate;

		// Not supported in Unity Engine
		if( Application.isEditor )
		{
			if( m_zapparFinishedDelegate != null )
			{
				m_zapparFinishedDelegate();
			}
			return;
		}

		AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		activity.CallStatic ("StartZappar");
	}


	bool HandleDetectionMessage( string in_message )
	{
		// Any message without a colon, such as "zap_1", goes to the detection delegate and returns
		// true; messages with a colon are left for the caller to parse.
		if ( in_message.Contains(":")) /* This doesn't look like a detection message for Zappar (these don't contain colons). */
		{
			return false;
		}
		
		// Target detection message, not a context message
		LogUtils.WarningLog("PluginHandler::HandleDetectionMessage found detection message: "+in_message);
		m_zapparDetectionDelegate(in_message);
		return true;
	}

	public void ReceiveZapparMessage( string in_nativeMessage )
	{
		if ( in_nativeMessage.Length == 0 )
		{
			LogUtils.ErrorLog("PluginHandler::ReceiveZapparMessage Got empty message!");
			return;
		}
		
		if ( HandleDetectionMessage(in_nativeMessage) ) return;

		// For "zap_1:100" the ID is "zap_1" and progress is 100. The message delegate sees every
		// progress value, including 0, but rewards are added only for nonzero progress with a
		// non-empty list.
		string[] parts = in_nativeMessage.Split(':');
		
		string messageID = parts[0];
		string scorePercentage = parts[1];
		float currentProgress = float.Parse(scorePercentage);

		m_zapparMessageDelegate(messageID, currentProgress);

		// Draw rewards
		LogUtils.WarningLog("PluginHandler::ReceiveZapparMessage messageID "+messageID+", scorePercentage "+currentProgress);
		// The campaign is always k_zapparRewardPackageID; the message ID only reaches the delegate
		// and the logs.
		List<InventoryEconomyMetadata.Resource> resources = ZapparEconomyMetadata.GetRewardForCampaign(k_zapparRewardPackageID, currentProgress);
		if (currentProgress == 0)
		{
			return; //No rewards for 0 progress, don't even bother checking
		}

		LogUtils.WarningLog("PluginHandler::ReceiveZapparMessage rewarded for "+in_nativeMessage);
		if (resources != null && resources.Count > 0)
		{
			AppSingleton<MapDataSystem>.GetInstance().AddZapparRewards(resources);
		}
	}
	
	public void OnZapparClosed( string in_message )
	{
		// Also clears the news block that StartDigimarcIfPermitted set.
		if ( m_zapparFinishedDelegate != null )
		{
			m_zapparFinishedDelegate();
		}
		
		// re-enable ads
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
	}

	public static bool IsDigimarkLevelReached()
	{
		// The pack select scene isn't loaded so we need to get this info using the LevelsListSystem instead.
		if ( AppSingleton<LevelsListSystem>.GetInstance() == null )
		{
			LogUtils.ErrorLog("StartDigimarcIfPermitted - couldn't get island list for level req!");
			return false;
		}
		
		// This won't be working for change IP or other progression packs until they have their own Digimarc as well
		int unlockedLevelsCount = AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount("BirdIsland");
		if ( unlockedLevelsCount < GeneralEconomyMetadata.GetDigimarcTutorialLevel() )
		{
			return false;
		}
		
		return true;
	}
}
