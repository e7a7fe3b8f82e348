/*
 * Scene state for launcher aiming, whose start and activation hooks are empty.
 */
using UnityEngine;

public class LauncherAimingState : SceneState<LauncherAimingState>
{

	void Start () 
	{
	}

	protected override void OnActive()
	{
	}
}
