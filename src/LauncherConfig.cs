/*
 * Holds the aiming arc for one launcher, limited in the inspector to 10 to 360 degrees, and hands
 * it to callers.
 */
using UnityEngine;
using System;

public class LauncherConfig : MonoBehaviour
{
	[Tooltip("Angle, in degrees, that the player is allowed to aim. (360 is any direction, 180 is forward or sideways, etc)")]
	[Range( 10f, 360f )]
	public float m_maxLaunchAngle = 360f;

	public float GetMaxLaunchAngle()
	{
		return m_maxLaunchAngle;
	}
}
