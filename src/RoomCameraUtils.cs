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

	/// <summary>
	/// First solves the position where the left and right frustum edges pass through the arena's
	/// near bottom corners; if the far frustum edge then misses the top far edge, it re-solves from
	/// the near and far edges instead.
	/// </summary>
	public static RoomCameraUtils.RoomFixedViewData CalculateRoomFixedCameraData(Vector3 in_cameraOffset, float in_angle, Vector3 in_target, float in_horzitonalFOV, float in_verticalFOV, Bounds in_arenaBounds)
	{
		// Length of the direction segments given to the intersection test; it has to reach past
		// the arena in scene units.
		float num = 100f;
		RoomCameraUtils.RoomFixedViewData result = default(RoomCameraUtils.RoomFixedViewData);
		Vector3 vector = new Vector3(0f, in_arenaBounds.min.y, in_arenaBounds.min.z);
		Vector3 b = new Vector3(0f, in_arenaBounds.max.y, in_arenaBounds.max.z);
		Vector3 min = in_arenaBounds.min;
		Vector3 vector2 = new Vector3(in_arenaBounds.max.x, in_arenaBounds.min.y, in_arenaBounds.min.z);
		Vector3 rhs = Quaternion.AngleAxis(in_angle, Vector3.right) * Vector3.back;
		FrustumData frustumData = CameraUtils.CalculateFrustumDirections(in_verticalFOV, in_horzitonalFOV, rhs);
		Vector3 directionLeft = frustumData.m_directionLeft;
		Vector3 directionRight = frustumData.m_directionRight;
		MathUtils.LineLineIntersection(directionLeft * -num, min, directionRight * -num, vector2, out result.m_position);
		// Adding 360 keeps the angle positive and gives the same rotation; the tilt is lowered by
		// half the vertical FOV.
		rhs = Quaternion.AngleAxis(360f + (in_angle - in_verticalFOV / 2f), Vector3.right) * Vector3.back;
		frustumData = CameraUtils.CalculateFrustumDirections(in_verticalFOV, in_horzitonalFOV, rhs);
		result.m_lookAtTarget = result.m_position + -1f * rhs;
		Vector3 zero = Vector3.zero;
		if(!MathUtils.LineLineIntersection(Vector3.forward * num, b, -frustumData.GetDirectionVectorFar() * num, result.m_position, out zero))
		{
			Vector3 vector3;
			MathUtils.LineLineIntersection(frustumData.GetDirectionVectorNear() * num, vector, frustumData.GetDirectionVectorFar() * num, b, out vector3);
			result.m_position = vector3;
			result.m_lookAtTarget = result.m_position + -1f * rhs;
		}
		return result;
	}
}
