/*
 * Scene state for pausing, whose activation, update and deactivation hooks are all empty.
 */
using UnityEngine;

public class PauseState : SceneState<PauseState>
{
	protected override void OnActive()
	{
	}

	protected override void OnUpdate () 
	{
	}
	
	protected override void OnInactive()
	{
	}
}
