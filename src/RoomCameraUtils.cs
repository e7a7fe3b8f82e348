/*
 * Computes a fixed camera position and look-at point for a room arena. It first intersects the
 * left and right frustum edges, tilted by in_angle about the x axis, with lines through the
 * arena's near bottom corners. It then retilts the view down by half the vertical FOV and tests
 * whether the far frustum edge meets the far top edge. If that fails, it re-solves the position
 * from the near and far frustum edges through the near bottom and far top points.
 */
using UnityEngine;

public static class RoomCameraUtils
{
	public struct RoomFixedViewData
	{
		public Vector3 m_lookAtTarget;

		public Vector3 m_position;
	}

	private const int k_forwardIndex = 2;

	private const int k_backwardIndex = 3;

	private const float k_horizontalBounds = 0f;

	public static RoomCameraUtils.RoomFixedViewData CalculateRoomFixedCameraData(Vector3 in_cameraOffset, float in_angle, Vector3 in_target, float in_horzitonalFOV, float in_verticalFOV, Bounds in_arenaBounds)
	{
		// Scales the direction vectors passed to LineLineIntersection.
		float segmentLength = 100f;
		RoomCameraUtils.RoomFixedViewData result = default(RoomCameraUtils.RoomFixedViewData);
		// x is zeroed, so these two points lie on the x = 0 plane.
		Vector3 nearBottom = new Vector3(0f, in_arenaBounds.min.y, in_arenaBounds.min.z);
		Vector3 farTop = new Vector3(0f, in_arenaBounds.max.y, in_arenaBounds.max.z);
		Vector3 nearBottomLeft = in_arenaBounds.min;
		Vector3 nearBottomRight = new Vector3(in_arenaBounds.max.x, in_arenaBounds.min.y, in_arenaBounds.min.z);
		// Example: an in_angle of 0 leaves Vector3.back; 30 tilts it 30 degrees about x.
		Vector3 backDirection = Quaternion.AngleAxis(in_angle, Vector3.right) * Vector3.back;
		FrustumData frustumData = CameraUtils.CalculateFrustumDirections(in_verticalFOV, in_horzitonalFOV, backDirection);
		Vector3 directionLeft = frustumData.m_directionLeft;
		Vector3 directionRight = frustumData.m_directionRight;
		MathUtils.LineLineIntersection(directionLeft * -segmentLength, nearBottomLeft, directionRight * -segmentLength, nearBottomRight, out result.m_position);
		// This equals rotating by in_angle minus half the vertical FOV. For example, angle 30 and
		// FOV 40 give 370, the same as 10 degrees.
		backDirection = Quaternion.AngleAxis(360f + (in_angle - in_verticalFOV / 2f), Vector3.right) * Vector3.back;
		frustumData = CameraUtils.CalculateFrustumDirections(in_verticalFOV, in_horzitonalFOV, backDirection);
		// The look-at point is one unit from the camera opposite backDirection.
		result.m_lookAtTarget = result.m_position + -1f * backDirection;
		Vector3 farIntersection = Vector3.zero;
		// A false result from the far-edge intersection selects the fallback solve.
		if(!MathUtils.LineLineIntersection(Vector3.forward * segmentLength, farTop, -frustumData.GetDirectionVectorFar() * segmentLength, result.m_position, out farIntersection))
		{
			Vector3 solvedPosition;
			MathUtils.LineLineIntersection(frustumData.GetDirectionVectorNear() * segmentLength, nearBottom, frustumData.GetDirectionVectorFar() * segmentLength, farTop, out solvedPosition);
			result.m_position = solvedPosition;
			result.m_lookAtTarget = result.m_position + -1f * backDirection;
		}
		return result;
	}
}
