/*
 * Pauses and resumes a scene by holding a game-paused time profile request, raising pause events,
 * switching the scene state to PauseState and back, and pausing any active aim. When the
 * application is sent to the background, it may open the pause UI instead.
 */
using UnityEngine;
using System;

public class PauseSystem : SceneSingleton<PauseSystem>
{
	private bool m_isPaused = false;
	private TimeScaleSystem.TimeProfileRequest m_timeProfileRequest;

	public event Action OnPaused = () => {};
	public event Action OnUnpaused = () => {};

	public void Pause()
	{
		// The flag makes repeated Pause or Unpause calls do nothing, so the request is created and
		// released once per pause.
		if(!m_isPaused)
		{
			m_isPaused = true;
			m_timeProfileRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateGamePausedTimeProfileRequest(gameObject);
			OnPaused();
			SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<PauseState>.GetInstance());

			AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance();
			if(aimingSystem != null && aimingSystem.IsAiming())
			{
				aimingSystem.PauseAiming();
			}
		}
	}

	public void Unpause()
	{
		if(m_isPaused)
		{
			m_isPaused = false;
			m_timeProfileRequest.Unrequest();
			m_timeProfileRequest = null;
			OnUnpaused();
			SceneSingleton<SceneStateSystem>.GetInstance().RestorePreviousState();

			AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance();
			if(aimingSystem != null && aimingSystem.IsAiming())
			{
				aimingSystem.ResumeAiming();
			}
		}
	}

	public bool IsPaused()
	{
		return m_isPaused;
	}

	private void OnApplicationPause(bool in_paused)
	{
		// The pause UI opens only if the cutscene manager allows it, the pause button is visible
		// and no popup is showing; returning to the foreground does nothing here.
		if( in_paused )
		{
			if (!SceneSingleton<CutsceneManager>.GetInstance().ShouldPauseForApplicationBackgrounding())
			{
				return;
			}
			if(!SceneSingleton<PauseUIController>.GetInstance().IsButtonVisible())
			{
				return;
			}
			if(SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
			{
				return;
			}

			FindObjectOfType<PauseUIController>().Show();
		}
	}
}
