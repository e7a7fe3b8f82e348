/*
 * Each frame, polls whether the content is unlocked and whether one movie asset is downloaded,
 * switches the padlock, play and progress-bar indicators to match, and passes the download
 * progress to the bar. OnPressed branches on the flags cached by the latest Update: it plays the
 * trailer, starts the not-ready flow, or starts the tutorial and logs an analytics event.
 */
using UnityEngine;

public class DigimarcMovieButton : MonoBehaviour
{
	public GameObject m_movieImage;
	public GameObject m_playEnabledImage;
	public GameObject m_playDisabledImage;
	public GameObject m_padlockImage;

	public GameObject m_progressBar;

	bool m_isUnlocked = false;
	bool m_isDownloaded = false;

	// Update is called once per frame
	private void Update()
	{
		UpdateAvailability();
	}

	private void UpdateAvailability()
	{
		m_isUnlocked = AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked();

		var asset = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfo("PigUnlockMovie.mp4");
		// An asset counts as downloaded once it is ready or only awaiting assembly; a missing
		// asset counts as not downloaded.
		m_isDownloaded = asset != null && (asset.IsReady() || asset.CurrentState == MultiPartDownloadSystem.Asset.State.READY_TO_ASSEMBLE);

		// turn on and off the movie option indicators for locked/playable/downloading
		m_padlockImage.SetActive(!m_isUnlocked);
		m_playEnabledImage.SetActive(m_isUnlocked && m_isDownloaded);
		// Reads the image state set just above, so exactly one of the two play images is shown.
		m_playDisabledImage.SetActive(!m_playEnabledImage.activeSelf);
		// For example, when unlocked but not downloaded, the padlock is off, the disabled play
		// image is on and the bar is on.
		m_progressBar.SetActive(m_isUnlocked && !m_isDownloaded);

		if (m_progressBar.activeSelf)
		{
			float progress = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetProgressFractionForAsset( "PigUnlockMovie.mp4" );
			m_progressBar.GetComponent<UIProgressBar>().SetProgress(progress);
		}
	}

	public void OnPressed()
	{
		// Uses the flags from the most recent Update, not a fresh query.
		if (m_isUnlocked)
		{
			if (m_isDownloaded)
			{
				AppSingleton<PluginHandler>.GetInstance().TryPlayMovieTrailer(true);
			}
			else
			{
				AppSingleton<DigimarcStateSystem>.GetInstance().StartContentNotReadyFlow();
			}
		}
		else
		{
			AppSingleton<DigimarcStateSystem>.GetInstance().StartTutorialFlow();

			// analytic: log first tutorial progress event
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData( AnalyticMicroEvents.DIGIMARC_TUTORIAL_PROGRESS, new string[] { DigimarcTutorialProgressEvent.k_buttonMovie } );
		}
	}
}
