using UnityEngine;

/// <summary>
/// This is the state where the user CAN activate their Rage Ability at any time (if they are selected)
/// </summary>
public class RageAvailableState : SceneState<RageAvailableState>
{
	/// <summary>
	/// Entering this state does nothing beyond the base state change.
	/// </summary>
	protected override void OnActive()
	{
	}
}
