/*
 * Tuning values for the final-objective camera and its timing. The heights, radius and wall
 * threshold are in world units, and ActionCameraDirector clamps and lifts the camera with them.
 */
using UnityEngine;

public static class FinalObjectiveConstants
{
	public const float k_heightAboveObjects = 0.5f;
	public const float k_colliderRadius = 0.001f;
	public const float k_wallProximityThreshold = 3.0f;
	public const float k_camHeightOnWall = 2.0f;
	public const float k_minimumHeight = 0.2f;
	public const float k_maxHeight = 15.0f;
	public const float k_cooldownTime = 2.0f;
	public const float k_delayOnComplete = 2.0f;
	public const float k_waitTime = 1.5f;
	public const float k_maxTimeForUnverifiedNearCondition = 2.0f;
	public const float k_unverifiedSpeedThreshold = 5.0f;

	/// <summary>
	/// A single instance is shared by every reader: 45 degrees off the line of action, 4 units from
	/// the near target, restricted height and a midpoint look-at.
	/// </summary>
	public static readonly ActionCameraSettings k_finalObjectiveActionCamSettings = new ActionCameraSettings(
		45.0f,
		4.0f,
		true,
		ActionCameraSettings.LookAtPolicy.LOOK_AT_MIDPOINT);

	public static readonly AimLineGenerator.ExtentParameters k_nearTriggerExtents = new AimLineGenerator.ExtentParameters(4.0f, 1.0f, 3);
	public static readonly AimLineGenerator.ExtentParameters k_finalObjectiveOriginExtents = new AimLineGenerator.ExtentParameters(1000.0f, 2.0f, 3);
}
