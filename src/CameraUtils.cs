/*
 * Static camera math for a top-down view: frustum edge directions from field-of-view angles,
 * horizontal field of view from vertical field of view and aspect ratio, a camera position whose
 * view spans a given width, and picking screen points on the y = 0 ground plane.
 * SetFixedWidthCameraHeight relies on GetHorizontalFieldOfView for its distance.
 */
using UnityEngine;

public static class CameraUtils {
	private const float k_focalPointMovement = -0.25f;
	/// <summary>
	/// Plane through the origin with an upward normal, so y = 0; it is shared by every ray cast in
	/// GetZeroPlaneIntersection.
	/// </summary>
	private static readonly Plane s_plane = new Plane(Vector3.up, Vector3.zero);

	public static FrustumData CalculateFrustumDirections(float in_vertAngle, float in_horizAngle, Vector3 in_lookDirection) {
		FrustumData localData = new FrustumData();

		Vector3 downVector = in_lookDirection;
		Vector3 leftRightAxis = Vector3.Cross(downVector, Vector3.down).normalized;
		Vector3 vertTiltAxis = Vector3.one;
		// Rotating the look direction by half the vertical angle each way, around a horizontal
		// axis at right angles to it, gives the far and near edges.
		Vector3 aboveLookDirection = (Quaternion.AngleAxis(in_vertAngle/2, leftRightAxis) * downVector).normalized;
		Vector3 belowLookDirection = (Quaternion.AngleAxis(-(in_vertAngle/2), leftRightAxis) * downVector).normalized;
		localData.SetDirectionFar(aboveLookDirection);
		localData.SetDirectionNear(belowLookDirection);

		downVector *= -1.0f;
  		// The side rotation axis is built from the reversed look direction, so the left and right
  		// edges are rotated from that flipped vector.
  		vertTiltAxis = Vector3.Cross(downVector, leftRightAxis).normalized;

		Vector3 rightLookDirection = (Quaternion.AngleAxis(in_horizAngle/2, vertTiltAxis) * downVector).normalized;
		Vector3 leftLookDirection = (Quaternion.AngleAxis(-(in_horizAngle/2), vertTiltAxis) * downVector).normalized;
		localData.m_directionLeft = rightLookDirection;
		localData.m_directionRight = leftLookDirection;

		return localData;
	}

	public static float GetHorizontalFieldOfView(this Camera in_camera) {
		float vertFOVInRadians = in_camera.fieldOfView * Mathf.Deg2Rad;
		float ratio = Mathf.Tan(vertFOVInRadians * 0.5f);
		// Uses hFOV = 2·atan(tan(vFOV/2)·aspect); for 60° at 16:9, tan 30° ≈ 0.577, times 1.778 ≈
		// 1.026, and the result is about 91.5°.
		float horizFOVInRadians = Mathf.Atan(ratio * in_camera.aspect) * 2f;

		float horizFOVInDegrees = horizFOVInRadians * Mathf.Rad2Deg;
		return horizFOVInDegrees;
	}

	public static Vector3 SetFixedWidthCameraHeight(this Camera in_camera, Vector3 in_startingPosition, Vector3 in_lookAt, float in_width, float in_focusOffset) {
		float spanInHalf = in_width / 2;
		float _horizontalFOVhalved = GetHorizontalFieldOfView(in_camera) / 2 * Mathf.Deg2Rad;
		// The camera sits where half the width fills half the horizontal angle; for width 10 at
		// 90°, the distance is 5 / tan 45° = 5.
		float distance = spanInHalf / Mathf.Tan(_horizontalFOVhalved);
		// in_startingPosition must differ from in_lookAt, or this direction has no length.
		Vector3 directionBack = (in_startingPosition - in_lookAt).normalized;
		Vector3 newPos = in_lookAt + directionBack * distance;

		Vector3 startOffset = newPos - in_startingPosition;
		// Shifting in_lookAt by the camera's move makes toFocus equal to the original back
		// direction.
		Vector3 focusPoint = in_lookAt + startOffset;

		Vector3 toFocus = (newPos - focusPoint).normalized;
		Vector3 axis = Vector3.Cross(toFocus, Vector3.Cross(toFocus, Vector3.up));//Cross between toFocus and idealUp

		// The axis is at right angles to toFocus, in the plane of toFocus and world up. It is
		// scaled by in_focusOffset times -0.25 and added to the position.
		return newPos + axis * in_focusOffset * k_focalPointMovement;
	}

	public static Maybe<Vector3> GetZeroPlaneIntersection(this Camera in_camera, Vector2 in_inputPos) {
		Ray ray = in_camera.ScreenPointToRay(in_inputPos);
		float rayDist = 0.0f;
		// Raycast fails when the ray is parallel to the plane or points away from it, so None is
		// returned.
		if (s_plane.Raycast(ray, out rayDist)) {
			Vector3 hitPosition = ray.GetPoint(rayDist);
			return Maybe<Vector3>.Some(hitPosition);
		}
		return Maybe<Vector3>.None();
	}
}
