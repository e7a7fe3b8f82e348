using System;
using UnityEngine;

/// <summary>
/// Base of the things a launcher, a cannon or a swingpole can hold and fire. The holder calls
/// NotifyLoaded when it takes the object and NotifyLaunched when it lets go; NotifyReadyToAim marks
/// the object as waiting for the player's aim.
/// </summary>
public class Launchable : MonoBehaviour
{
	/// <summary>
	/// Empty default handlers let the events be raised without null checks.
	/// </summary>
	public event Action OnLoaded = () => { };
	public event Action OnLaunched = () => { };
	public event Action OnReadyToAim = () => { };

	public void NotifyLoaded()
	{
		OnLoaded();
	}

	public void NotifyLaunched()
	{
		OnLaunched();
	}

	public void NotifyReadyToAim()
	{
		OnReadyToAim();
	}
}
