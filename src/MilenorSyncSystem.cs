/*
 * Runs the startup sequence of the loading scene as a linear state machine: each step starts its
 * work and, on success, calls GoToNextSyncState, which moves to the next SyncState value in
 * declaration order. The steps are splash, one-time initialisation, login, post-session init,
 * manifest and core asset download, version check, an optional start menu, and a save-data pull,
 * after which the next scene loads. Static flags keep first-run initialisation and the asset
 * download from repeating when the scene is entered again. Most network and login failures pause
 * the flow behind a message box whose retry button calls the failing step again. Status is shown
 * through a text label and a fill bar found under the loading canvas in OnAwake.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using Rcs;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One instance per scene. OnAwake caches the UI references, and every later method uses those
/// fields without null checks.
/// </summary>
public class MilenorSyncSystem : SceneSingleton<MilenorSyncSystem>
{
	/// <summary>
	/// The declaration order is the order of the flow, because GoToNextSyncState adds one to the
	/// current value, so inserting or reordering a member changes which step follows which. NONE is
	/// the field's default, so on a first run the advance in Start lands on SPLASH.
	/// </summary>
	private enum SyncState
	{
		NONE,
		SPLASH,
		INITIALISING,
		LOGGING_IN,
		INITIALISING_POST_LOGIN,
		DOWNLOADING_METADATA,
		CHECK_VERSION,
		SHOW_MENU,
		DOWNLOADING_SAVEDATA,
		END
	}

	/// <summary>
	/// Tracks the background bundle download: INITIALISING waits for DownloadManager to become
	/// ready, DOWNLOADING polls key progress, and NONE covers every other time, including while an
	/// error box waits for retry.
	/// </summary>
	private enum DownloadAssetBundleState
	{
		NONE,
		INITIALISING,
		DOWNLOADING
	}

	/// <summary>
	/// GetRequiredStartupKeys adds this many levels of each saga map island as required bundles,
	/// counting from progress number 1.
	/// </summary>
	private const int k_numInitialLevels = 3;

	private TMP_Text m_loadingText;

	private GameObject m_progressBarRoot;
	private RectTransform m_progressBarFill;

	private GameObject m_startButton;
	private CanvasGroup m_startButtonCanvasGroup;
	private RectTransform m_startButtonRect;
	private GameObject m_zapparButton;
	private CanvasGroup m_zapparButtonCanvasGroup;
	private GameObject m_clearButton;

	private RectTransform 	m_titleRect;
	private Image 			m_blurOverlay;

	/// <summary>
	/// Only the callback requested in the SPLASH step sets this. When Start skips that step on
	/// later runs it stays false, and the Zappar button is not shown.
	/// </summary>
	private bool m_zapparCompatibile = false;

	private SyncState m_syncState;

	private DownloadAssetBundleState m_assetBundleDownloadState;

	/// <summary>
	/// The fixed bundle keys needed before the menu. GetRequiredStartupKeys copies them and appends
	/// the UI atlas and early level keys.
	/// </summary>
	private readonly static string[] k_requiredStartupKeys = new string[]
	{
		"appshared",
		"appsharedscenes",
		"sagamapshared",
		"sagamapsharedscenes",
		"sagamapbirdisland",
		"sagamapbirdislandscenes",
		"sagamappigisland",
		"sagamappigislandscenes",
		"islandselection",
		"islandselectionscenes",
		"allresources"
	};

	/// <summary>
	/// Static, so it survives reloads of this scene. Once the manifest step has succeeded, or
	/// failed without blocking, later visits skip the download in DownloadMetadata.
	/// </summary>
	private static bool s_hasAlreadyDownloadedDLC = false;

	/// <summary>
	/// s_isFirstRun gates the first-run splash and MilenorInitSystem.Init, and s_isFirstRunPost
	/// gates InitPostSession; each is cleared the first time its step runs.
	/// </summary>
	private static bool s_isFirstRun = true;
	private static bool s_isFirstRunPost = true;

	private const string k_rootName = "LoadingCanvas";
	private const string k_startButtonName = "StartButton";
	private const string k_startButtonIconName = "PlayIcon";
	private const string k_clearButtonName = "ClearButton";
	private const string k_zapparButtonName = "ZapparButton";
	private const string k_loadingTextName = "LoadingText";
	private const string k_progressRootName = "LoadingBar";
	private const string k_progressFillName = "Fill";
	private const string k_titleName = "Title";

	private const float k_sceneSwitchTime = 3.0f;

	private const string k_coreAssetsNamespace = "core";

	/// <summary>
	/// The name under which the login error code is injected into localised error texts by
	/// NamedFormatter.Inject.
	/// </summary>
	private const string k_errorInjectionKey = "errorCode";

	private const string k_backgroundBlurOverlayPath = "ScreenFit/GameSplashBlurred";
	private const float k_blurFadeInTime = 1f;
	private const float k_buttonFadeInTime = 1f;
	private const float k_additionalZapparFadeInTime = 0.3f;
	private const float k_titleInDuration = 0.5f;

	private const float k_playButtonScaleMax = 1.1f;
	private const float k_startButtonPulseDuration = 0.5f;

	/// <summary>
	/// Finds each UI element by name under the LoadingCanvas root and starts with the buttons,
	/// progress bar and title hidden.
	/// </summary>
	public override void OnAwake()
	{
		GameObject syncRoot = GameObject.Find( k_rootName );

		Maybe<GameObject> startButton = GameObjectUtils.FindChildByName( syncRoot, k_startButtonName );
		m_startButton = startButton.GetValue();
		m_startButtonCanvasGroup = (CanvasGroup)m_startButton.GetComponent( typeof( CanvasGroup ) );
		m_startButtonRect = (RectTransform)m_startButton.GetComponent( typeof( RectTransform ) );

		Maybe<GameObject> clearButton = GameObjectUtils.FindChildByName( syncRoot, k_clearButtonName );
		m_clearButton = clearButton.GetValue();

		Maybe<GameObject> zapparButton = GameObjectUtils.FindChildByName( syncRoot, k_zapparButtonName );
		m_zapparButton = zapparButton.GetValue();
		m_zapparButtonCanvasGroup = (CanvasGroup)m_zapparButton.GetComponent( typeof( CanvasGroup ) );

		m_startButton.SetActive( false );
		m_clearButton.SetActive( false );
		m_zapparButton.SetActive( false );

		Maybe<TMP_Text> loadingText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( syncRoot, k_loadingTextName );
		m_loadingText = loadingText.GetValue();

		Maybe<GameObject> progressRootObject = GameObjectUtils.FindChildByName( syncRoot, k_progressRootName );
		m_progressBarRoot = progressRootObject.GetValue();

		Maybe<RectTransform> progressFillRoot = GameObjectUtils.FindComponentFromChildObject<RectTransform>( syncRoot, k_progressFillName );
		m_progressBarFill = progressFillRoot.GetValue();

		// anchorMax.x is the fill fraction used by SetLoadingBarProgress; setting it to 0 while y
		// stays 1 makes the bar start empty.
		Vector2 anchor = Vector2.one;
		anchor.x = 0f;
		m_progressBarFill.anchorMax = anchor;

		m_progressBarRoot.SetActive( false );

		// Unlike the name searches above, this is a path lookup through ScreenFit; the overlay is
		// faded in at SHOW_MENU.
		Transform blur = syncRoot.transform.FindChild( k_backgroundBlurOverlayPath );
		m_blurOverlay = ( Image )blur.GetComponent( typeof( Image ) );

		Maybe<GameObject> title = GameObjectUtils.FindChildByName( syncRoot, k_titleName );
		m_titleRect = ( RectTransform )title.GetValue().GetComponent( typeof( RectTransform ) );
		m_titleRect.gameObject.SetActive( false );
	}

	private void Start()
	{
		// Only fade from black if no scene came before this one (the app has just started)
		if ( AppSingleton<SceneLoadSystem>.GetInstance().GetPreviousSceneType() ==
				SceneLoadSystem.Scenes.HATCH_SYNC )
		{
			AppSingleton<TransitionSystem>.GetInstance().BanishAsync();
		}

		// On later visits the splash work is skipped: the state is set to SPLASH directly and the
		// game splash is forced on screen. The advance below then lands on INITIALISING, so Update
		// never waits for the splash.
		if ( !s_isFirstRun )
		{
			m_syncState = SyncState.SPLASH;
			SceneSingleton<SplashScreenSystem>.GetInstance().ForceShow( SplashScreenSystem.SplashScreen.GAME );
		}

		// First run: NONE + 1 = SPLASH. Later runs: SPLASH + 1 = INITIALISING.
		GoToNextSyncState();
	}

	/// <summary>
	/// Advances exactly one step in enum order, and END, the last value, is never passed. A step's
	/// async completion calls this, so a step that never calls back halts the flow.
	/// </summary>
	private void GoToNextSyncState()
	{
		if ( m_syncState != SyncState.END )
		{
			GoToSyncState( ( SyncState )( ( int )m_syncState + 1 ) );
		}
	}

	/// <summary>
	/// The state is set before the step runs because steps such as Initialise may call
	/// GoToNextSyncState at once, and that reads m_syncState. NONE and END have no case and do
	/// nothing.
	/// </summary>
	private void GoToSyncState( SyncState in_syncState )
	{
		m_syncState = in_syncState;
		
		switch ( m_syncState )
		{
			case SyncState.SPLASH:
			{
				HideLoadingScreen();
				// The result arrives asynchronously and only sets the flag. The step advances from
				// Update once the splash finishes.
				AppSingleton<PluginHandler>.GetInstance().RequestZapparCompatibility( delegate( bool in_compatible )
				{
					m_zapparCompatibile = in_compatible;
				} );
				break;
			}

			case SyncState.INITIALISING:
			{
				ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_INITIALISING" ) );
				Initialise();
				break;
			}

			case SyncState.LOGGING_IN:
			{
				ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_LOGGING_IN" ) );
				AppSingleton<AchievementSystem>.GetInstance().AttemptAutoConnect();
				LoginToHatch();
				break;
			}

			case SyncState.INITIALISING_POST_LOGIN:
			{
				ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_SESSION_SERVICES" ) );
				InitialisePostSession();
				break;
			}

			case SyncState.DOWNLOADING_METADATA:
			{
				// The second argument shows the progress bar, which the download callbacks then
				// fill.
				ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_DOWNLOADING_ASSETS" ), true );
				DownloadMetadata();

				break;
			}

			case SyncState.CHECK_VERSION:
			{
				CheckVersion();
				break;
			}

			case SyncState.SHOW_MENU:
			{
				// The blur fades in over one second with InCubic easing, whether or not the menu
				// is shown.
				m_blurOverlay.DOFade( 1f, k_blurFadeInTime ).SetEase( Ease.InCubic );
				AppSingleton<AudioSystem>.GetInstance().LoadGlobalBanksPostDownload();
				// If the key is missing or holds 1, the start menu is shown and the flow waits for
				// OnStartPressed. Any other stored value skips straight to DOWNLOADING_SAVEDATA.
				// ShowButtons writes 1 when the key is missing.
				if ( !PlayerPrefs.HasKey( "ZapparShowInitialButton" ) || PlayerPrefs.GetInt( "ZapparShowInitialButton" ) == 1 )
				{
					ShowMenu();
				}
				else
				{
					GoToNextSyncState();
				}
				break;
			}

			case SyncState.DOWNLOADING_SAVEDATA:
			{
				AppSingleton<DigimarcStateSystem>.GetInstance().InitPostAssetDownload();
				ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().
						GetLocalisedText( "LOADING_DOWNLOADING_SAVE_DATA" ) );
				LoadSaveData();
				break;
			}
		}
	}

	/// <summary>
	/// On the first run only, it loads the pre-download audio banks and runs
	/// MilenorInitSystem.Init, which advances through the callback it is given. Later runs advance
	/// immediately.
	/// </summary>
	private void Initialise()
	{
		if ( s_isFirstRun )
		{
			s_isFirstRun = false;
			AppSingleton<AudioSystem>.GetInstance().LoadGlobalBanksPreDownload();
			AppSingleton<MilenorInitSystem>.GetInstance().Init( GoToNextSyncState );
		}
		else
		{
			GoToNextSyncState();
		}
	}

	/// <summary>
	/// Downloads the asset manifest and, on success, the core namespace assets. Blocking errors
	/// show the error text and a retry box that calls this method again. Non-blocking errors go
	/// through the success path. If s_hasAlreadyDownloadedDLC is already set, the whole download is
	/// skipped.
	/// </summary>
	private void DownloadMetadata()
	{
		if ( !s_hasAlreadyDownloadedDLC )
		{
			AppSingleton<AssetsSystem>.GetInstance().DownloadManifest( () =>
			{
				DownloadCoreAssets();
			},
			delegate( StringList assetList, StringList assetsMissing, AssetsSystem.ErrorCode status, string message )
			{
				switch ( status )
				{
					case AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING:
					case AssetsSystem.ErrorCode.OTHER_BLOCKING:
					{
						string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "METADATA_CONNECTION_ERROR_TEXT" );
						AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox( errorMessage,
							AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
							DownloadMetadata );

						ShowLoadingScreen( errorMessage );
						break;
					}
					case AssetsSystem.ErrorCode.ASSET_NOT_FOUND_NON_BLOCKING:
					case AssetsSystem.ErrorCode.OTHER_NON_BLOCKING:
						OnAssetsDownloadSuccess();
						break;
				}
			},
			delegate(StringDict downloaded, StringList loading, double totalToDownload, double nowDownloaded )
			{
				// The bar fraction is the amount downloaded over the total; for example, 2.5 of 10
				// gives 0.25.
				SetLoadingBarProgress( (float)nowDownloaded / (float)totalToDownload );
			} );
		}
		else
		{
			GoToNextSyncState();
		}
	}

	/// <summary>
	/// Handles errors as DownloadMetadata does, but retry restarts only this core asset download,
	/// not the manifest.
	/// </summary>
	private void DownloadCoreAssets()
	{
		AppSingleton<AssetsSystem>.GetInstance().DownloadManifestAssets( k_coreAssetsNamespace,
			delegate( StringDict assets )
			{
				OnAssetsDownloadSuccess();
			},
			delegate( StringList assetList, StringList assetsMissing, AssetsSystem.ErrorCode status, string message )
			{
				switch ( status )
				{
					case AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING:
					case AssetsSystem.ErrorCode.OTHER_BLOCKING:
					{
						string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "ASSETS_CONNECTION_ERROR_TEXT" );
						AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox( errorMessage,
							AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT"),
							DownloadCoreAssets );

						ShowLoadingScreen( errorMessage );
						break;
					}
					case AssetsSystem.ErrorCode.ASSET_NOT_FOUND_NON_BLOCKING:
					case AssetsSystem.ErrorCode.OTHER_NON_BLOCKING:
						OnAssetsDownloadSuccess();
						break;
				}
			},
			delegate(StringDict downloaded, StringList loading, double totalToDownload, double nowDownloaded )
			{
				SetLoadingBarProgress( (float)nowDownloaded / (float)totalToDownload );
			} );
	}

	/// <summary>
	/// Queues each startup key with priority 0 and the true flag. It only makes requests;
	/// DownloadAssetBundleDownloadingStateUpdate polls the progress.
	/// </summary>
	private void DownloadAssetBundles()
	{
		List<string> requiredKeys = GetRequiredStartupKeys();
		
		// Queue all core banks for download in the background
		for ( int i = 0; i < requiredKeys.Count; i++ )
		{
			AppSingleton<DownloadManager>
					.GetInstance()
					.RequestKey( requiredKeys[ i ], 
							0f, 
							true );
		}
	}

	/// <summary>
	/// Clamps the input to 0..1, so 1.3 becomes 1, and writes it to anchorMax.x, which stretches
	/// the fill over that fraction of the bar's width; y keeps the value set in OnAwake.
	/// </summary>
	private void SetLoadingBarProgress( float in_progress )
	{
		float progress = Mathf.Clamp01( in_progress );
		Vector2 anchor = m_progressBarFill.anchorMax;
		anchor.x = progress;
		m_progressBarFill.anchorMax = anchor;
	}

	/// <summary>
	/// The order matters: localised text is reloaded after its cache is cleared, and metadata is
	/// loaded before the advance. From DOWNLOADING_METADATA that advance starts CHECK_VERSION,
	/// which reads GeneralEconomyMetadata.
	/// </summary>
	private void OnAssetsDownloadSuccess()
	{
		// The non-blocking error paths call this method too, so they also set this flag.
		s_hasAlreadyDownloadedDLC = true;
		AppSingleton<TaggedResourceLoadSystem>.GetInstance().ClearLocalisedTextCache();
		AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
		QualityManager.RefreshQualitySettings();
		LoadMetadata();
		HideLoadingScreen();
		GoToNextSyncState();
	}

	/// <summary>
	/// Compares the built-in client version with the two minimums from general economy metadata
	/// using System.Version ordering, field by field. With a hard minimum of 2.7, 2.6.2 is lower
	/// because 6 &lt; 7 in the minor field, so the box sends the player to the store and never
	/// advances. Below only the soft minimum, the OK button continues. A minimum string that is not
	/// a valid version makes the Version constructor throw.
	/// </summary>
	private void CheckVersion()
	{
		Version hardMinVersion = new Version( GeneralEconomyMetadata.GetHardMinVersion() );
		Version softMinVersion = new Version( GeneralEconomyMetadata.GetSoftMinVersion() );
		Version currentVersion = new Version( "2.6.2" );

		if ( currentVersion < hardMinVersion )
		{
			string message = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "ERROR_MUST_UPDATE_VERSION" );
			string ok = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "BUTTON_OK" );

			ShowLoadingScreen( message );
			AppSingleton<MessageBoxSystem>.GetInstance().
					RequestOneButtonMessageBox( message,
									ok,
									delegate()
									{
										UnityEngine.Application.OpenURL( "https://play.google.com/store/apps/details?id=com.cytavik.popcorn" );
									} );
		}
		else if ( currentVersion < softMinVersion )
		{
			string message = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("INFO_UPDATE_VERSION_AVAILABLE");
			string ok = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OK");

			ShowLoadingScreen(message);
			AppSingleton<MessageBoxSystem>.GetInstance().
					RequestOneButtonMessageBox( message,
									ok,
									delegate ()
									{
										GoToNextSyncState();
									} );
        }
		else
		{
			GoToNextSyncState();
		}
	}

	/// <summary>
	/// The start button handler hides the buttons and advances from SHOW_MENU to
	/// DOWNLOADING_SAVEDATA.
	/// </summary>
	public void OnStartPressed()
	{
		AppSingleton<AudioSystem>.GetInstance().Play( "Select" );
		ShowButtons( false );
		GoToNextSyncState();
	}

	/// <summary>
	/// Starts Zappar with the deferred-award text; the sync state does not change.
	/// </summary>
	public void OnZapparPressed()
	{
		AppSingleton<AudioSystem>.GetInstance().Play( "Select" );
		SceneSingleton<ZapparController>.GetInstance().StartZappar( ZapparRewardConfirmController.TextContent.AWARD_DEFERRED );
	}

	/// <summary>
	/// Always activates the title and places it one screen height above its anchor. With true, the
	/// title is then animated in; with false, it stays off screen.
	/// </summary>
	private void ShowButtons( bool in_showButtons )
	{
		m_titleRect.gameObject.SetActive( true );
		m_titleRect.anchoredPosition = Vector3.up * Screen.height;
		m_startButton.SetActive( in_showButtons );
		if ( in_showButtons )
		{
			m_startButtonCanvasGroup.alpha = 0f;

			// Both tweens are inserted at 1 s, so they start after a one-second delay. The start
			// button fades in over 1 s and then pulses to 1.1 scale and back every 0.5 s with no
			// end (-1 loops, Yoyo); the title slides down over 0.5 s.
			Sequence showSequence = DOTween.Sequence();
			showSequence.Insert( k_buttonFadeInTime, m_startButtonCanvasGroup.DOFade( 1f, k_buttonFadeInTime ).OnComplete(
				delegate()
				{
					m_startButtonRect.DOScale( Vector3.one * k_playButtonScaleMax, k_startButtonPulseDuration )
					.SetLoops( -1, LoopType.Yoyo ).SetEase( Ease.InOutSine );
				} ) );
			showSequence.Insert( k_buttonFadeInTime, m_titleRect.DOAnchorPos( Vector2.zero, k_titleInDuration ).SetEase( Ease.OutSine ) );
		}

		// The Zappar button is suppressed only when the stored value exists and is not 1. A
		// missing key counts as enabled and is written as 1 and saved.
		bool zapparInitialStuffDisabled = false;
		if ( PlayerPrefs.HasKey( "ZapparShowInitialButton" ) )
		{
			zapparInitialStuffDisabled = PlayerPrefs.GetInt( "ZapparShowInitialButton" ) == 1 ? false : true;
		}
		else
		{
			PlayerPrefs.SetInt( "ZapparShowInitialButton", 1 );
			PlayerPrefs.Save();
		}

		// The Zappar button also needs the compatibility result from the splash step. It fades in
		// at 1.3 s, 0.3 s after the start button.
		if ( in_showButtons && !zapparInitialStuffDisabled && m_zapparCompatibile )
		{
			m_zapparButtonCanvasGroup.alpha = 0f;
			m_zapparButton.SetActive( true );

			Sequence zapparShowSequence = DOTween.Sequence();
			zapparShowSequence.Insert( k_buttonFadeInTime + k_additionalZapparFadeInTime,
										m_zapparButtonCanvasGroup.DOFade( 1f, k_buttonFadeInTime ) );
		}
		else
		{
			m_zapparButton.SetActive( false );
		}
	}

	/// <summary>
	/// Hides the buttons, clears all messages and deletes every PlayerPrefs key, including the
	/// Zappar flag, which ShowButtons recreates as 1. The sync state does not advance.
	/// </summary>
	public void OnResetStartPressed()
	{
		ShowButtons( false );
		AppSingleton<AudioSystem>.GetInstance().Play( "Select" );

		AppSingleton<MessageCenter>.GetInstance().ClearAllMessages();

		// Clear PlayerPrefs
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

	}

	/// <summary>
	/// Clears the status text, hides the progress bar and shows the buttons; the flow then waits
	/// for OnStartPressed.
	/// </summary>
	private void ShowMenu()
	{
		ShowLoadingScreen( string.Empty );
		ShowButtons( true );
	}

	/// <summary>
	/// Loads each economy table from the downloaded data; OnAssetsDownloadSuccess calls it once the
	/// download step is done.
	/// </summary>
	public static void LoadMetadata()
	{
		InventoryEconomyMetadata.Load();
		WoFEconomyMetadata.Load();
		IAPEconomyMetadata.Load();
		LootDropEconomyMetadata.Load();
		LevelEconomyMetadata.Load();
		SocialChallengeEconomyMetadata.Load();
		SocialXPEconomyMetadata.Load();
		SocialFakeAccountEconData.Load();
		MysteryBoxEconomyMetadata.Load();
		DifficultyEconomyMetadata.Load();
		SpeedEconomyMetadata.Load();
		GiftingEconomyMetadata.Load();
		ZapparEconomyMetadata.Load();
		GeneralEconomyMetadata.Load();
		GoldChestEconomyMetadata.Load();
		RebuildingEconomyMetadata.Load();
		TestGroupEconomyMetadata.Load();
		RoomRewardsEconomyMetadata.Load();
		UnlockEconomyMetadata.Load();
		BossLevelsMetadata.Load();
		BirdXPEconomyMetadata.Load();
		TimedRewardsEconomyMetadata.Load();
		BuildingsEconomyMetadata.Load();
	}

	/// <summary>
	/// Runs LoginAuto only when the account status is UNKNOWN_USER. Its first handler advances on
	/// success. In the second handler, blocking codes offer retry and non-blocking codes offer to
	/// continue offline. Any other code only shows the injected code on the loading text, with no
	/// box, so the flow stops.
	/// </summary>
	private void LoginToHatch()
	{
		// Otherwise DownloadMetadata runs while the state is still LOGGING_IN, so its success
		// advances to INITIALISING_POST_LOGIN. The later DOWNLOADING_METADATA step then finds
		// s_hasAlreadyDownloadedDLC set and passes straight through.
		if ( AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.UNKNOWN_USER )
		{
			AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(
					delegate()
					{
						GoToNextSyncState();
					},
					delegate( LocalUserSystem.ErrorCode in_errorCode )
					{
						switch( in_errorCode )
						{
							case LocalUserSystem.ErrorCode.NOT_AVAILABLE_BLOCKING:
							case LocalUserSystem.ErrorCode.NETWORK_FAILURE_BLOCKING:
								AppSingleton<MessageBoxSystem>.GetInstance().
									RequestOneButtonMessageBox( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "HATCH_ACCESS_ERROR_TEXT" ),
											AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
												LoginToHatch );
								break;
							case LocalUserSystem.ErrorCode.NOT_AVAILABLE_NON_BLOCKING:
							case LocalUserSystem.ErrorCode.NETWORK_FAILURE_NON_BLOCKING:
								AppSingleton<MessageBoxSystem>.GetInstance().
									RequestOneButtonMessageBox( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "HATCH_OFFLINE_WARNING" ),
											AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "BUTTON_OKAY" ),
												GoToNextSyncState );
								break;
							default:
								string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_LOGIN_ERROR_TEXT" );
								errorMessage = NamedFormatter.Inject( errorMessage, k_errorInjectionKey, in_errorCode );
								ShowLoadingScreen( errorMessage );
								break;
						}
					},
					delegate( LocalUserSystem.ErrorCode in_errorCode )
					{
						switch( in_errorCode )
						{
							case LocalUserSystem.ErrorCode.NOT_AVAILABLE_BLOCKING:
							case LocalUserSystem.ErrorCode.NOT_AVAILABLE_NON_BLOCKING:
							case LocalUserSystem.ErrorCode.NETWORK_FAILURE_BLOCKING:
							case LocalUserSystem.ErrorCode.NETWORK_FAILURE_NON_BLOCKING:
								AppSingleton<MessageBoxSystem>.GetInstance().
									RequestOneButtonMessageBox( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "HATCH_ACCESS_ERROR_TEXT" ),
											AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
												LoginToHatch );
								break;
							default:
								string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_CREATE_ACCOUNT_ERROR_TEXT" );
								errorMessage = NamedFormatter.Inject( errorMessage, k_errorInjectionKey, in_errorCode );
								AppSingleton<MessageBoxSystem>.GetInstance().
										RequestOneButtonMessageBox( errorMessage,
												AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
													LoginToHatch );
								ShowLoadingScreen( errorMessage );
								break;
						}
					} );
		}
		else
		{
			// Already logged in
			DownloadMetadata();
		}
	}

	/// <summary>
	/// On the first run only, it reads saved notifications and runs InitPostSession. The callback
	/// starts DownloadManager initialisation, so bundle setup overlaps the manifest and core asset
	/// download, and then advances. Later runs advance immediately.
	/// </summary>
	private void InitialisePostSession()
	{
		if ( s_isFirstRunPost )
		{
			s_isFirstRunPost = false;
			AppSingleton<NotificationSystem>.GetInstance().ReadSavedNotifications();
			AppSingleton<MilenorInitSystem>.GetInstance().InitPostSession( delegate()
				{
					// Whilst downloading core assets, start
					// init of asset bundles and AssetBundle download.
					DownloadAssetBundlesInitStateStart();
					GoToNextSyncState();
				}
			);
		}
		else
		{
			GoToNextSyncState();
		}
	}

	/// <summary>
	/// For an UNKNOWN_USER this only shows a message and sets no callback, so the flow stops.
	/// Otherwise it pulls all private online storage, and OnMilenorDataLoaded continues.
	/// </summary>
	private void LoadSaveData()
	{
		LocalUserSystem.AccountStatus accountStatus = AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus();
		if ( accountStatus == LocalUserSystem.AccountStatus.UNKNOWN_USER )
		{
			ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_UNKNOWN_USER_DATA_TEXT" ) );
		}
		else
		{
			AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate( OnMilenorDataLoaded );
		}
	}

	/// <summary>
	/// Runs once save data is loaded. If any level is unlocked, notifications start with the count
	/// of unlocked levels on that level's island; then the scene is left.
	/// </summary>
	private void OnMilenorDataLoaded()
	{
		HideLoadingScreen();
		AppSingleton<LevelsListSystem>.GetInstance().Refresh();
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData( AnalyticMicroEvents.SESSION_START, new string[0] );
		AppSingleton<PlayerInventory>.GetInstance().InitHasSeen( null );
		AppSingleton<SalesProgressSystem>.GetInstance().UpdateTimedIAPs();

		Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();
		if ( highestUnlockedLevel.HasValue() )
		{
			AppSingleton<NotificationSystem>.GetInstance().TryStartNotifications(
					AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount( highestUnlockedLevel.GetValue().IslandName ) );
		}

		GoToNextScene();
	}

	/// <summary>
	/// Loads the resources and UI atlas bundles and requests the unlock movie at background
	/// priority. Digimarc starts only if the mic permission decision was already made. Players who
	/// finished the named tutorial go to the map; others start at BirdIsland level 1.
	/// </summary>
	private void GoToNextScene()
	{
		AssetBundleLoaderSystem.LoadResourcesBundle( "allresources" );
		AssetBundleLoaderSystem.LoadResourcesBundle( AssetBundleLoaderSystem.GetUIAtlasesBundleKey() );

		AppSingleton<DownloadManager>.GetInstance().RequestKey( "PigUnlockMovie", DownloadPriority.k_movieTrailerBackgroundDownloadPriority, false );

		if ( ( AppSingleton<DigimarcStateSystem>.GetInstance() != null ) &&
				AppSingleton<DigimarcStateSystem>.GetInstance().HasMicPermissionDecisionBeenMade() )
		{
			AppSingleton<DigimarcStateSystem>.GetInstance().InitDigimarcAndTryGetMicPermission();
		}

		if ( AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted( "BasicGameplayTutorialLevel1Room3" ) )
		{
			AppSingleton<SceneLoadSystem>.GetInstance().LoadScene( SceneLoadSystem.Scenes.MAP );
		}
		else
		{
			LevelsListSystem.LevelInfo level = AppSingleton<LevelsListSystem>.GetInstance()
					.GetLevelInfoForProgressNumber( "BirdIsland", 
													1 );
			AppSingleton<SceneLoadSystem>.GetInstance().LoadLevel( level.LevelName );
		}
	}

	/// <summary>
	/// The progress bar is hidden unless true is passed, so any message shown without it also hides
	/// the bar.
	/// </summary>
	private void ShowLoadingScreen( string in_message, bool in_showProgressBar = false )
	{
		m_loadingText.text = in_message;
		m_progressBarRoot.SetActive( in_showProgressBar );
	}

	/// <summary>
	/// Clears the status text and hides the bar, with the same effect as an empty message.
	/// </summary>
	private void HideLoadingScreen()
	{
		m_loadingText.text = string.Empty;
		m_progressBarRoot.SetActive( false );
	}

	/// <summary>
	/// Only the SPLASH state is polled; the flow waits here for the splash screen to finish before
	/// moving to INITIALISING.
	/// </summary>
	private void Update()
	{
		switch ( m_syncState )
		{
			case SyncState.SPLASH:
			{
				if ( SceneSingleton<SplashScreenSystem>.GetInstance().IsFinished() )
				{
					GoToNextSyncState();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Starts DownloadManager initialisation and marks the bundle download as INITIALISING, the
	/// state whose update waits for READY or ERROR.
	/// </summary>
	private void DownloadAssetBundlesInitStateStart()
	{
		AppSingleton<DownloadManager>.GetInstance().Init();
		m_assetBundleDownloadState = DownloadAssetBundleState.INITIALISING;
	}

	/// <summary>
	/// READY moves to DOWNLOADING and queues the keys. ERROR sets NONE, which stops this polling,
	/// and shows a retry box that restarts the init with the progress bar visible. Any other state
	/// keeps waiting.
	/// </summary>
	private void DownloadAssetBundlesInitStateUpdate()
	{
		DownloadManager.InitState state = AppSingleton<DownloadManager>.GetInstance().GetInitState();
		if ( state == DownloadManager.InitState.READY )
		{
			m_assetBundleDownloadState = DownloadAssetBundleState.DOWNLOADING;
			DownloadAssetBundles();
		}
		else if ( state == DownloadManager.InitState.ERROR )
		{
			string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().
					GetLocalisedText( "ASSETS_CONNECTION_ERROR_TEXT" );
			AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox( errorMessage,
					AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
					delegate()
					{
						ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().
								GetLocalisedText( "LOADING_DOWNLOADING_CORE_DLC" ), true );
						DownloadAssetBundlesInitStateStart();
					} );

			ShowLoadingScreen( errorMessage );
			m_assetBundleDownloadState = DownloadAssetBundleState.NONE;
		}
	}

	/// <summary>
	/// A multi-part download error sets NONE and shows a retry box that calls RetryNow and returns
	/// to DOWNLOADING. Otherwise progress is the mean over all required keys: 12 keys with 6 done
	/// and 6 at 0.5 give 9 / 12 = 0.75. The overall status keeps the last key that is not READY, so
	/// the state advances only when every key is READY.
	/// </summary>
	private void DownloadAssetBundleDownloadingStateUpdate()
	{
		if ( AppSingleton<MultiPartDownloadSystem>.GetInstance().GetDownloadState() ==
				MultiPartDownloadSystem.DownloadState.ERROR )
		{
			m_assetBundleDownloadState = DownloadAssetBundleState.NONE;
			string errorMessage = AppSingleton<LocalisationSystem>.GetInstance().
					GetLocalisedText( "ASSETS_CONNECTION_ERROR_TEXT" );
			AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox( errorMessage,
					AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "RETRY_TEXT" ),
					delegate()
					{
						ShowLoadingScreen( AppSingleton<LocalisationSystem>.GetInstance().
								GetLocalisedText( "LOADING_DOWNLOADING_CORE_DLC" ), true );
						AppSingleton<MultiPartDownloadSystem>.GetInstance().RetryNow();
						m_assetBundleDownloadState = DownloadAssetBundleState.DOWNLOADING;
					} );

			ShowLoadingScreen( errorMessage );
			return;

		}

		List<string> requiredKeys = GetRequiredStartupKeys();

		float totalProgress = 0f;
		DownloadManager.KeyStatus overallStatus = DownloadManager.KeyStatus.READY;
		for ( int i = 0; i < requiredKeys.Count; i++ )
		{
			float progress = 0;
			DownloadManager.KeyStatus stat = AppSingleton<DownloadManager>
					.GetInstance()
					.GetDetailedKeyStatus( requiredKeys[ i ], out progress, true );
			if ( stat != DownloadManager.KeyStatus.READY )
			{
				overallStatus = stat;
			}

			totalProgress += progress;
		}

		// The count is at least 12 (11 fixed keys plus the atlas key), so this never divides by
		// zero.
		float overallProgress = totalProgress / requiredKeys.Count;

		SetLoadingBarProgress( overallProgress );

		if ( overallStatus == DownloadManager.KeyStatus.READY )
		{
			GoToNextSyncState();
		}
	}

	/// <summary>
	/// Gets the list of AssetBundle keys needed to show the menu, including first level contents.
	/// </summary>
	/// <returns>list</returns>
	private List<string> GetRequiredStartupKeys()
	{
		// Builds a new list on each call. It holds the fixed keys, then the UI atlas key, then
		// levels 1 to 3 of each saga map island that the base application lacks. With two such
		// islands and none of those levels built in, that gives 11 + 1 + 6 = 18 keys.
		List<string> allRequiredKeys = new List<string>();
		allRequiredKeys.AddRange( k_requiredStartupKeys );
		allRequiredKeys.Add( AssetBundleLoaderSystem.GetUIAtlasesBundleKey() );

		// Add all keys for initial levels
		List<string> islandList = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList( LevelsListSystem.IslandType.SAGA_MAP_ISLAND );
		for ( int i = 0; i < islandList.Count; i++ )
		{
			for ( int j = 0; j < k_numInitialLevels; j++ )
			{
				LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance()
						.GetLevelInfoForProgressNumber( islandList[ i ], j + 1 );

				// Levels already in the base application need no bundle. Only the others are
				// added, keyed by their lowercased level name.
				if ( !LevelsListSystem.BaseApplicationContainsLevel( levelInfo.LevelName ) )
				{
					allRequiredKeys.Add( levelInfo.LevelName.ToLower() );
				}
			}
		}

		return allRequiredKeys;
	}
}
