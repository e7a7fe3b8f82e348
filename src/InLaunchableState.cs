/*
 * Waits for a single tap while the launch-ready state is active. Activation subscribes a tap
 * handler, and the first tap raises OnLaunch, unsubscribes and moves the scene to LaunchedState.
 */
using System;
using UnityEngine;

public class InLaunchableState : SceneState<InLaunchableState>
{
	public delegate void LaunchDelegate();

	public LaunchDelegate OnLaunch;
	private bool m_touchesRegistered;


	protected override void OnActive()
	{
		this.RegisterTouchCallbacks(true);
	}

	private void RegisterTouchCallbacks(bool in_register)
	{
		if (m_touchesRegistered && in_register)
		{
			return;
		}

		if (InputSystem.GetInstance() != null)
		{
			if (in_register)
			{
				InputSystem.GetInstance().Subscribe(InputSubscribers.k_launchable, null, null, this.NotifyLaunch);
			}
			else
			{
				InputSystem.GetInstance().Unsubscribe(InputSubscribers.k_launchable);
			}

			// The flag is left unchanged when the input system is missing, so it tracks only
			// registrations that took effect.
			m_touchesRegistered = in_register;
		}
	}

	private void NotifyLaunch(Vector2 in_pointerLocation)
	{
		if (this.OnLaunch != null)
		{
			this.OnLaunch.Invoke();
		}

		RegisterTouchCallbacks(false);

		SceneStateSystem.GetInstance().SetActiveState(LaunchedState.GetInstance());
	}
}
