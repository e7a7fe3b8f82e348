using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

// This class is responsible for creation, access, and updating of the Digimarc part 
// of the flow, which goes as follows:
//
// 1) User taps the Digimarc Indicator button on the map
//    - this calls StartTutorialFlow()
// 2) UI shows the Reward Info General page
// 3) User taps the Yes! button
// 4) UI shows the How To Digimarc page
// 5) User taps the Next button
//    - this falls into two cases:
//      a) If the app has never asked for mic permissions, the flow goes here:
//         - UI shows the Request Mic Permissions page
//         - User taps the Yes! button
//           - Mic hasn't been asked before, so the operating system native permissions popup
//             is shown, and the flow ends here
//      b) If the app has asked for mic permissions in the past, the flow goes here:
//         - UI shows the Microphone Permissions page
//         - User taps the Close button
//           - Flow ends here
//
// Additional Notes:
//  - At any point, the user can tap the In-app Close button, or in the case of Android
//    the back button, to exit the flow
//  - At the first Reward Info page (Reward Info General), the user can tap the
//    Zappar Logo button to read up on the DeLaSoul band, which was the first act
//    of using a Digimarc-embedded image to unlock content!

public class DigimarcStateSystem : AppSingleton<DigimarcStateSystem>, IPopup
{
	const string k_persistentFileName = "DigimarcSettings_";
	string m_persistentFileName = string.Empty;

	private Stack<State> m_stateStack = new Stack<State>();
	private Stack<State> m_futureStateStack = new Stack<State>();
	private State m_currentState;
	private UIDigimarcController m_UIController;

	
	private OSVersion m_OSVersion = OSVersion.IOS_8_PLUS;

	// For De La Soul band song playback
	private string m_prevMapMusic = string.Empty;

	// Used for android permissions control
	private AndroidPermissionsControllerDigimarc m_androidPermissionsDigimarc;
	private bool m_digimarcEnableLock;
	/// <summary>
	/// Runtime only and never saved. It is false at launch until a permissions response arrives.
	/// </summary>
	private bool m_digimarcActive;
	static PluginHandler.PermissionsResponse s_permissionsResponse;

	// For clarity in save file - new version should increase IOS_8_PLUS
	public enum OSVersion
	{
		/// <summary>
		/// Values are implicit and run in order from 0, so inserting a member shifts every later
		/// value.
		/// </summary>
		IOS_7 = 0,
		IOS_8_PLUS,
		ANDROID_OLD,
		ANDROID_NEW,
		COUNT
	}

	// For clarity in save file - new version should increase EXIT_FLOW
	public enum State
	{
		/// <summary>
		/// Values are implicit and run in order from 0, so inserting a member shifts every later
		/// value.
		/// </summary>
		UNINITIALIZED = 0,
		READY,
		REWARD_INFO_GENERAL,
		REWARD_INFO_HATCHLINGS_LOCKED,
		REWARD_INFO_MIGHTYEAGLE_LOCKED,
		REWARD_INFO_MOVIECLIP_LOCKED,

		HOW_TO_DIGIMARC,

		MIC_PERMISSION_REQUEST,
		MIC_PERMISSION_MORE_INFO,
		MIC_PERMISSION_YES_PREVIOUSLY_ASKED,

		REWARD_INFO_HATCHLINGS_UNLOCKED,
		REWARD_INFO_MIGHTYEAGLE_UNLOCKED,
		REWARD_INFO_MOVIECLIP_UNLOCKED,

		// This is different from the locked state in that the content is actually unlocked,
		// but the client hasn't downloaded it by the time the user tries to play
		REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY,

		DE_LA_SOUL_INFO,

		EXIT_FLOW
	}

	// For saving to device
	[Serializable]
	public class PersistentLocalData
	{
		// When the user first begins the flow, call this!
		public bool UserHasEnteredTutorialFlow = false;

		// To prevent the user from being re-prompted for mic permissions every time he/she tries to use Digimarc
		// Assigned when the prompt for OS Digimarc mic permissions is shown
		public bool PermissionAsked = false;
		// When the prompt is accepted, call this! Saves client side availability for Digimarc image detection
		public bool PermissionGranted = false;
		// Call this when you encounter the PermissionGranted = true/false issue, i.e. User has made a decision either way
		public bool UserDecisionMade = false;
		// Used to differentiate easily between in-app failure and OS failure
		public bool AppPermissionGranted = false;
	}

	// The persistent data for a given user
	private PersistentLocalData m_persistentLocalData = new PersistentLocalData();
	
	public enum DigimarcReward
	{
		MOVIE_CLIP,
		MIGHTY_EAGLE,
		HATCHLINGS,
	}

	public void InitPostAssetDownload()
	{
	    // One settings file per account on the device. For example, account id 123 gives
	    // "DigimarcSettings_123.json". The account id must be known before this runs.
	    m_persistentFileName = string.Format("{0}{1}{2}", k_persistentFileName, AppSingleton<LocalUserSystem>.GetInstance().GetAccountId(), ".json");
		
		ResetState();
		// If the file is missing or does not parse, the data already in memory is kept as it is.
		LoadPersistentLocalData();
		MovieReleaseMetadata.Load();
		
		// ANDROID_OLD has no case of its own in OnEnterCurrentState, so the previously-asked page
		// falls to the default branch and shows the IOS7 panel. The IOS_8_PLUS default above
		// applies only until this runs.
		m_OSVersion = OSVersion.ANDROID_OLD;
	}

	bool TryGetUI()
	{
		// Each successful call subscribes to OnDestruction, so destroying the UI always drops the
		// flow back to READY.
		m_UIController = UnityEngine.Object.FindObjectOfType<UIDigimarcController>();
		if (m_UIController != null)
		{
			m_UIController.OnDestruction += OnUIControllerDestroyed;
			return true;
		}

		return false;
	}

	void OnUIControllerDestroyed(UIDigimarcController in_controller)
	{
		// Destruction events from any controller other than the current one are ignored, so they
		// cannot reset a flow that is running.
		if (in_controller != m_UIController)
		{
			return;
		}
		
		m_UIController = null;
		ResetState();
	}

	bool DisconnectFromUI()
	{
		if (m_UIController == null)
		{
			return false;
		}
		
		// These are a bit funky, but they prevent a few sorts of bugs & race conditions
		m_UIController.OnDestruction -= OnUIControllerDestroyed;
		m_UIController = null;

		return true;
	}

	// This line is separate in case I want to add any additional analytics log calls
	// or additional loading pre-flow before showing the popup.
	public void StartTutorialFlow()
	{
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS, new string[]{"dm_startPressed"});
		SceneSingleton<PopupManager>.GetInstance().Push(this, PopupManager.Priority.MEDIUM);
	}

	/// <summary>
	/// Opens the flow straight on the movie page, which shows the download progress.
	/// </summary>
	public void StartContentNotReadyFlow()
	{
		StartTutorialFlow();
		if (m_currentState == State.REWARD_INFO_GENERAL)
		{
			OnMoviePressed();
		}
	}

	/// <summary>
	/// Returns to READY and empties both stacks. OnShow refuses to start from any other state.
	/// </summary>
	void ResetState()
	{
		m_currentState = State.READY;

		if (m_UIController != null)
		{
			m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.COUNT);
		}

		m_stateStack.Clear();
		m_futureStateStack.Clear();
	}

	void SetState(State in_state)
	{
		// Re-entering the same state is a no-op, so the panel is not set again. SetState never
		// touches the back stack.
		if (m_currentState == in_state)
		{
			return;
		}

		m_currentState = in_state;
		OnEnterCurrentState();
	}

	/// <summary>
	/// The current state is saved so PopState can return to it. Reward pages, De La Soul info and
	/// more info are entered this way.
	/// </summary>
	void PushState(State in_state)
	{
		m_stateStack.Push(m_currentState);
		m_currentState = in_state;
		OnEnterCurrentState();
	}

	void PushFutureState(State in_state)
	{
		m_futureStateStack.Push(in_state);
	}

	void PopNextStateAndSet()
	{
		// Stack.Pop throws InvalidOperationException when the stack is empty, so a future state
		// must be pushed first.
		SetState(m_futureStateStack.Pop());

	}

	void PopNextStateAndPush()
	{
		PushState(m_futureStateStack.Pop());
	}

	void PopState()
	{
		// This throws if nothing was pushed. Only states entered through PushState may pop.
		m_currentState = m_stateStack.Pop();
		OnEnterCurrentState();
	}

	void OnEnterCurrentState()
	{
		// Every state except READY, UNINITIALIZED and EXIT_FLOW needs m_UIController to be set.
		switch (m_currentState)
		{
			case State.REWARD_INFO_GENERAL:
			{
				m_UIController.UpdateRewardButtonStatus();
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_GENERAL);
				break;
			}
			case State.DE_LA_SOUL_INFO:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.DE_LA_SOUL_INFO);
				break;
			}
			case State.REWARD_INFO_HATCHLINGS_LOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_HATCHLINGS_LOCKED);
				break;
			}
			case State.REWARD_INFO_MIGHTYEAGLE_LOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_MIGHTYEAGLE_LOCKED);
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_LOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_MOVIECLIP_LOCKED);
				break;
			}
			case State.HOW_TO_DIGIMARC:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.HOW_TO_DIGIMARC);
				break;
			}
			case State.MIC_PERMISSION_REQUEST:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.MIC_PERMISSION_REQUEST);
				break;
			}
			case State.MIC_PERMISSION_MORE_INFO:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.MIC_PERMISSION_MORE_INFO);
				break;
			}
			case State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED:
			{
				switch (m_OSVersion)
				{
					case OSVersion.IOS_7:
					default:
					{
						m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.MIC_PERMISSION_YES_PREVIOUSLY_ASKED_IOS7);
						break;
					}
					case OSVersion.IOS_8_PLUS:
					{
						m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.MIC_PERMISSION_YES_PREVIOUSLY_ASKED_IOS8);
						break;
					}
				}

				break;
			}
			case State.REWARD_INFO_HATCHLINGS_UNLOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_HATCHLINGS_UNLOCKED);
				break;
			}
			case State.REWARD_INFO_MIGHTYEAGLE_UNLOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_MIGHTYEAGLE_UNLOCKED);
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_MOVIECLIP_UNLOCKED);
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY:
			{
				m_UIController.SetActiveContentPanel(UIDigimarcController.ContentPanel.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY);
				break;
			}
			case State.EXIT_FLOW:
			{
				// Dismissing this popup leads to OnDismiss, which resets the state to READY.
				SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
				break;
			}
		}
	}

	void Update()
	{
		// Only the progress bar is refreshed. The page stays NOT_READY until the player leaves it,
		// even after the download finishes. m_UIController is non-null here because its
		// destruction resets the state to READY.
		if (m_currentState == State.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY)
		{
			m_UIController.SetMovieClipDownloadProgress(
					AppSingleton<MultiPartDownloadSystem>.GetInstance().GetProgressFractionForAsset("PigUnlockMovie.mp4"));
		}
	}

	public void OnPositivePressed()
	{
		switch (m_currentState)
		{
			case State.DE_LA_SOUL_INFO:
			{
				// Change back to old music
				AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(m_prevMapMusic);
				PopState();
				break;
			}
			case State.REWARD_INFO_GENERAL:
			{
				SetState(State.HOW_TO_DIGIMARC);
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_initNext"});
				break;
			}
			case State.HOW_TO_DIGIMARC:
			{
				// Mic permissions not asked yet, ask for them :D
				if (!m_persistentLocalData.PermissionAsked)
				{
					// NOTE When transitioning, the state is One BUT the fact that I should warn
					// about the OS actually asking is handled in the OnEnter function above and
					// therefore shows up a state Two here.
					SetState(State.MIC_PERMISSION_REQUEST);
				}
				else // Mic permissions already received, show message
				{
					SetState(State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED);
				}
					
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_howToNext"});
				break;
			}
			case State.MIC_PERMISSION_REQUEST:
			{
				// Save that we made a decision
				m_persistentLocalData.UserDecisionMade = true;
				m_persistentLocalData.AppPermissionGranted = true;
				SavePersistentLocalData();

				if (!m_persistentLocalData.PermissionAsked)
				{
					// So I start up Digimarc the first time in tutorial flow!
					InitDigimarcAndTryGetMicPermission();
					SetState(State.EXIT_FLOW);
				}
				else
				{
					SetState(State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED);
				}

				break;
			}
			case State.MIC_PERMISSION_MORE_INFO:
			{
				PopState();
				break;
			}
			case State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_settingsNext"});
				SetState(State.EXIT_FLOW);
				break;
			}
			case State.REWARD_INFO_HATCHLINGS_LOCKED:
			case State.REWARD_INFO_MIGHTYEAGLE_LOCKED:
			case State.REWARD_INFO_MOVIECLIP_LOCKED:
			case State.REWARD_INFO_HATCHLINGS_UNLOCKED:
			case State.REWARD_INFO_MIGHTYEAGLE_UNLOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED:
			{
				AppSingleton<PluginHandler>.GetInstance().TryPlayMovieTrailer(true);
				break;
			}
		}
	}

	public void OnNegativePressed()
	{
		if (m_currentState == State.MIC_PERMISSION_REQUEST)
		{
			// Save that we made a decision
			m_persistentLocalData.UserDecisionMade = true;
			// The refusal is recorded in-app only, keeping it apart from an OS denial, which sets
			// PermissionGranted. PermissionAsked is left untouched.
			m_persistentLocalData.AppPermissionGranted = false;
			SavePersistentLocalData();
			
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																	    new string[]{"dm_permisExit"});
			SetState(State.EXIT_FLOW);
		}
	}

	public void OnInfoPressed()
	{
		switch (m_currentState)
		{
			case State.MIC_PERMISSION_REQUEST:
			case State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED:
			{
				// It is pushed so that leaving more info returns to whichever permission page
				// opened it.
				PushState(State.MIC_PERMISSION_MORE_INFO);
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_permisInfo"});
				break;
			}
		}
	}

	public void OnSettingsPressed()
	{
		// "app-settings:" is the iOS scheme for the app's own page in Settings.
		Application.OpenURL("app-settings:");
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																    new string[]{"dm_permisSettings"});
	}

	public void OnClosePressed()
	{
		switch (m_currentState)
		{
			case State.REWARD_INFO_GENERAL:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_initExit"});
				SetState(State.EXIT_FLOW);
				break;
			}
			case State.DE_LA_SOUL_INFO:
			{
				// Change back to old music
				AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(m_prevMapMusic);
				// The map music is restored before popping, because the track was changed on
				// entry.
				PopState();
				break;
			}
			case State.REWARD_INFO_HATCHLINGS_LOCKED:
			case State.REWARD_INFO_HATCHLINGS_UNLOCKED:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_htchExit"});
				PopState();
				break;
			}
			case State.REWARD_INFO_MIGHTYEAGLE_LOCKED:
			case State.REWARD_INFO_MIGHTYEAGLE_UNLOCKED:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
				                                                            new string[]{"dm_mtyElgExit"});
				PopState();
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_LOCKED:
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED:
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																            new string[]{"dm_movieExit"});
				PopState();
				break;
			}
			case State.HOW_TO_DIGIMARC:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																            new string[]{"dm_howToExit"});
				SetState(State.EXIT_FLOW);
				break;
			}
			case State.MIC_PERMISSION_REQUEST:
			{
				// Unlike the negative button, closing here records no decision, so
				// UserDecisionMade is not set.
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_permisExit"});
				SetState(State.EXIT_FLOW);
				break;
			}
			case State.MIC_PERMISSION_MORE_INFO:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_infoExit"});
				PopState();
				break;
			}
			case State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED:
			{
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																		    new string[]{"dm_settingsExit"});
				SetState(State.EXIT_FLOW);
				break;
			}
		}
	}

	public void OnDeLaSoulPressed()
	{
		// Press on the white logo to check out the De La Soul song :)
		m_prevMapMusic = AppSingleton<AudioSystem>.GetInstance().GetCurrentMusicTrack();
		AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack("DeLaSoulTrack");

		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																    new string[]{"dm_delASoulPressed"});
		
		PushState(State.DE_LA_SOUL_INFO);
	}

	public void OnHatchlingsPressed()
	{
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																    new string[]{"dm_htchPressed"});

		if (IsDigimarcContentUnlocked(DigimarcReward.HATCHLINGS))
		{
			PushState(State.REWARD_INFO_HATCHLINGS_UNLOCKED);
		}
		else
		{
			PushState(State.REWARD_INFO_HATCHLINGS_LOCKED);
		}
	}

	public void OnMightyEaglePressed()
	{
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS,
																    new string[]{"dm_mtyEglPressed"});
		if (IsDigimarcContentUnlocked(DigimarcReward.MIGHTY_EAGLE))
		{
			PushState(State.REWARD_INFO_MIGHTYEAGLE_UNLOCKED);
		}
		else
		{
			PushState(State.REWARD_INFO_MIGHTYEAGLE_LOCKED);
		}
	}

	public void OnMoviePressed()
	{
		// If I actually got the TAC somehow...
		if (IsDigimarcContentUnlocked(DigimarcReward.MOVIE_CLIP))
		{
			if (IsMovieClipDownloaded())
			{
				PushState(State.REWARD_INFO_MOVIECLIP_UNLOCKED);
			}
			else
			{
				PushState(State.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY);
			}
		}
		// ...else...
		else
		{
			PushState(State.REWARD_INFO_MOVIECLIP_LOCKED);
		}
	}

	// Request permissions and try to set up digimarc if the user chooses to do so.
	public void InitDigimarcAndTryGetMicPermission()
	{
		// Set up Android permission handling
		if (m_androidPermissionsDigimarc != null)
		{
			// Don't permit enabling Digimarc multiple times
			if (m_digimarcEnableLock)
			{
				return;
			}

			// The lock is cleared only by the denied delegate. After a grant it stays set, so
			// later calls return early, including the one made on every resume.
			m_digimarcEnableLock = true;
			AndroidPermissionsControllerBase.SetActiveAndroidPermissionListener(AndroidPermissionsControllerBase.AndroidPermissionType.DIGIMARC);
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

			// Both delegates are set before StartPermissionsHandling so that any answer from the
			// dialog finds them in place. Each outcome lifts the news block set just above.
			m_androidPermissionsDigimarc.SetPermissionsGrantedDelegate(delegate
				{ 
					AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
					StartDigimarcAfterPermissions();
				}
			);

			m_androidPermissionsDigimarc.SetAnyPermissionsDeniedDelegate(delegate(string in_perm)
				{					
					m_digimarcEnableLock = false;
					AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
					OnDigimarcPermissionsResponse(PluginHandler.PermissionType.DENIED);
				}
			);

			// Start the permissions dialog
			m_androidPermissionsDigimarc.StartPermissionsHandling();
		}
	}

	// Separate method so I can call normally after permissions complete OR jump straight
	// here from the init method when permissions are already handled ;)
	void StartDigimarcAfterPermissions()
	{		
		// The callback is empty, so whatever StartDigimarcIfPermitted reports is ignored. This
		// path always records GRANTED below.
		AppSingleton<PluginHandler>.GetInstance().StartDigimarcIfPermitted((PluginHandler.PermissionType in_response) => {});
		
		// Post-hoc to keep the analytics with what used to be the behavior :)
		if (AppSingleton<DigimarcStateSystem>.GetInstance() != null)
		{
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIGIMARC_PERMISSIONS_RESPONSE,
																	    new string[]{"success"});
		}

		// Since the user hasn't had a chance to set it false, it's granted!
		OnDigimarcPermissionsResponse(PluginHandler.PermissionType.GRANTED);
	}

	public void RestartDigimarceAfterZappar()
	{
		AppSingleton<PluginHandler>.GetInstance().RestartDigimarcIfStarted();
	}


	// Since we expect a generic PluginHandler.PermissionsResponse signature, but
	// we may also want to check our custom responses like REQUISITES_NOT_MET and
	// ALREADY_STARTED, began using an overload that takes in the enum directly!
	void OnDigimarcPermissionsResponse(PluginHandler.PermissionType in_response)
	{
		if (in_response == PluginHandler.PermissionType.GRANTED)
		{
			m_persistentLocalData.PermissionAsked = true;
			m_persistentLocalData.PermissionGranted = true;
			m_digimarcActive = true;
			
			SavePersistentLocalData();
		}
		else if (in_response == PluginHandler.PermissionType.DENIED)
		{
			m_persistentLocalData.PermissionAsked = true;
			m_persistentLocalData.PermissionGranted = false;
			m_digimarcActive = false;
			
			SavePersistentLocalData();
		}
		else if (in_response == PluginHandler.PermissionType.ALREADY_STARTED)
		{
			// ALREADY_STARTED only sets PermissionGranted and leaves PermissionAsked alone.
			// Because of that, the save below happens only when PermissionGranted was false
			// before.
			bool old_PermissionAsked = m_persistentLocalData.PermissionAsked;
			bool old_PermissionGranted = m_persistentLocalData.PermissionGranted;
			
			m_persistentLocalData.PermissionGranted = true;
			m_digimarcActive = true;
			// Edge case safeguard, don't save unless it's changed :)
			if (old_PermissionAsked != m_persistentLocalData.PermissionAsked
			 || old_PermissionGranted != m_persistentLocalData.PermissionGranted)
			{
				SavePersistentLocalData();
			}
		}
		else if (in_response == PluginHandler.PermissionType.REQUISITES_NOT_MET)
		{
			// REQUISITES_NOT_MET changes only the runtime flag and writes nothing to disk. Any
			// other response value changes nothing here except the indicator refresh.
			m_digimarcActive = false;
		}

		// Need to refresh mic indicator!
		if (SceneSingleton<UIMapHudController>.GetInstance() != null)
		{
			SceneSingleton<UIMapHudController>.GetInstance().UpdateDigimarcMicIndicatorStatus();
		}
	}

	// =================================================================================
	//                                  Helper methods :)
	// =================================================================================
	public bool HasUserEnteredTutorialFlow()
	{
		return m_persistentLocalData.UserHasEnteredTutorialFlow;
	}

	// Refactored to just check availability
	public bool IsDigimarcActive()
	{
		return m_digimarcActive;
	}

	// Accessor, just to enforce getter use
	public bool IsDigimarcContentUnlocked(DigimarcReward in_rewardType = DigimarcReward.MOVIE_CLIP)
	{
		return AppSingleton<MiscellaneousStorage>.GetInstance().GetDigimarcPayloadSuccessfullyDetected(in_rewardType);
	}

	public bool HasMicPermissionBeenAsked()
	{
		return m_persistentLocalData.PermissionAsked;
	}

	public bool HasMicPermissionBeenGranted()
	{
		return m_persistentLocalData.PermissionGranted;
	}

	public bool HasMicPermissionDecisionBeenMade()
	{
		return m_persistentLocalData.UserDecisionMade;
	}

	public bool HasAppMicPermissionBeenGranted()
	{
		return m_persistentLocalData.AppPermissionGranted;
	}

	// =================================================================================
	//                             File I/O methods
	// =================================================================================
	private bool LoadPersistentLocalData()
	{
		// Returns true only when the file exists and parses. Otherwise m_persistentLocalData is
		// left unchanged.
		if (TextFileUtils.DoesFileExist(m_persistentFileName, TextFileUtils.Location.PERSISTENT))
		{
			string buffer = TextFileUtils.ReadFromFilePossiblyEncrypted(m_persistentFileName, TextFileUtils.Location.PERSISTENT);
			Maybe<PersistentLocalData> maybeData = JsonUtils.ParseJsonFileFromBuffer<PersistentLocalData>(buffer);
			
			if (maybeData.HasValue())
			{
				m_persistentLocalData = maybeData.GetValue();
				return true;
			}
		}
		else
		{
			// The file doesn't exist! This RARELY can/will happen. Either way, move on!
		}
		return false;
	}

	// Wrapped up saving code given that I use in a number of contexts :)
	private void SavePersistentLocalData()
	{
		// The whole object is written each time, so every flag is saved together.
		string buffer = JsonUtils.SerialiseDataToJson(m_persistentLocalData, false);
		TextFileUtils.SaveToFilePossiblyEncrypted(buffer, m_persistentFileName, TextFileUtils.Location.PERSISTENT);
	}

	// Helper methods to do stuff! :D
	bool IsMovieClipDownloaded()
	{
		var assetInfo = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfo("PigUnlockMovie.mp4");

		// A missing asset counts as not downloaded. READY_TO_ASSEMBLE counts as downloaded even
		// before IsReady.
		if (assetInfo != null && (assetInfo.IsReady() || assetInfo.CurrentState == MultiPartDownloadSystem.Asset.State.READY_TO_ASSEMBLE))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public void OnGainFocus()
	{
	}

	public void OnLoseFocus()
	{
	}

	public bool AllowDismissal()
	{
		return true;
	}

	public bool AllowShow()
	{
		return true;
	}

	public void OnDismiss()
	{
		ResetState();
		
		if (m_UIController != null)
		{
			m_UIController.SetBlur(false);
		}
	}

	public void OnShow()
	{
		// Showing the popup while a flow is already running is refused. The state is left as it
		// is.
		if (m_currentState != State.READY)
		{
			LogUtils.WarningLog("Can't start tutorial flow when in state " + m_currentState.ToString());
			return;
		}

		TryGetUI();
		// Without a controller, the state stays READY and nothing is saved, so the flow can be
		// shown again later.
		if (m_UIController == null)
		{
			LogUtils.WarningLog("Couldn't start Digimarc Tutorial Flow - no UI Controller found");
			return;
		}
		m_UIController.SetBlur(true);

		// Handle UI
		SetState(State.REWARD_INFO_GENERAL);

		// Save that the user has run through the flow!
		m_persistentLocalData.UserHasEnteredTutorialFlow = true;
		SavePersistentLocalData();
	}

	public bool HandleBackButtonPress()
	{
		switch (m_currentState)
		{
			case State.REWARD_INFO_GENERAL:
			{
				OnClosePressed();
				break;
			}
			case State.REWARD_INFO_HATCHLINGS_LOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MIGHTYEAGLE_LOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_LOCKED:
			{
				PopState();
				break;
			}
			case State.HOW_TO_DIGIMARC:
			{
				// The main pages are set, not pushed, so back steps to the previous main page by
				// name. It does not pop the stack.
				SetState(State.REWARD_INFO_GENERAL);
				break;
			}
			case State.MIC_PERMISSION_REQUEST:
			{
				// Back here returns to the how-to page, while Close exits the flow.
				SetState(State.HOW_TO_DIGIMARC);
				break;
			}
			case State.MIC_PERMISSION_MORE_INFO:
			{
				PopState();
				break;
			}
			case State.MIC_PERMISSION_YES_PREVIOUSLY_ASKED:
			{
				SetState(State.HOW_TO_DIGIMARC);
				break;
			}
			case State.REWARD_INFO_HATCHLINGS_UNLOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MIGHTYEAGLE_UNLOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED:
			{
				PopState();
				break;
			}
			case State.REWARD_INFO_MOVIECLIP_UNLOCKED_NOT_READY:
			{
				PopState();
				break;
			}
			case State.DE_LA_SOUL_INFO:
			{
				PopState();
				break;
			}
			// Default behavior - bad!!!
			default:
			{
				break;
			}
		}

		// Always returns true, for every state including READY and EXIT_FLOW.
		return true;
	}

	public void SetPermissionReceiverListening(bool in_enablePluginListening)
	{
		// With no permissions controller in the scene, this does nothing.
		if (m_androidPermissionsDigimarc != null)
		{
			m_androidPermissionsDigimarc.EnablePluginSubscriptions(in_enablePluginListening);
		}
	}

	// Digimarc-specific routine for finding AndroidPermissionsDigimarc
	private AndroidPermissionsControllerDigimarc FindAndroidDigimarcPermissions()
	{
		var go = GameObject.Find("AndroidPermissionsDigimarc");
		if (go != null)
		{
			var controller = go.GetComponent<AndroidPermissionsControllerDigimarc>();
			return controller;
		}
		
		return null;
	}

	private void OnLevelWasLoaded(int in_sceneIndex)
	{
		// Find Android Digimarc Permissions handler
		m_androidPermissionsDigimarc = FindAndroidDigimarcPermissions();
	}

	// Restart handling on unpause if we've started before!
	private void OnApplicationPause(bool in_paused)
	{
		// This retries only after the user has decided in-app. After
		// a grant, the enable lock turns the call into a no-op.
		if (!in_paused && HasMicPermissionDecisionBeenMade())
		{
			InitDigimarcAndTryGetMicPermission();
		}
	}
}
