/*
 * Scene state that does nothing when it is activated or deactivated.
 */
using UnityEngine;

public class StickyAimingState : SceneState<StickyAimingState>
{
	protected override void OnActive()
	{
	}

	protected override void OnInactive()
	{
	}
}
