using UnityEngine;

/// <summary>
/// This is the state where the user has activated their Rage Ability and the screen is taken over with the Ability UI.
/// But we are waiting for damage.
/// </summary>
public class RageActiveState : SceneState<RageActiveState>
{
	/// <summary>
	/// Entering this state does nothing beyond the base state change.
	/// </summary>
	protected override void OnActive()
	{
	}
}
