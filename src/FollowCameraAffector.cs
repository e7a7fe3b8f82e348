/*
 * Moves this object each frame toward a target plus a fixed offset, smoothing the motion, until
 * StopFollowing clears the target.
 */
using UnityEngine;

public class FollowCameraAffector : MonoBehaviour 
{
	private const float k_smoothingTime = 0.1f;

	private Transform m_target;
	private float m_depthOffset;
	private float m_maxSpeed;
	private Vector3 m_targetOffset;
	private Transform m_transform;

	private Vector3 m_currentVelocity;

	public void StartFollowing( Transform in_target, float in_heightOffsetFromTarget, float in_depthOffsetFromTarget, float in_maxSpeed )
	{
		m_target = in_target;
		m_transform = transform;
		// The offset is in world axes (up and z), so it does not turn when the target rotates.
		m_targetOffset = new Vector3( 0f, in_heightOffsetFromTarget, in_depthOffsetFromTarget );
		m_maxSpeed = in_maxSpeed;
	}

	public void StopFollowing()
	{
		m_target = null;
	}

	private void Update()
	{
		if ( m_target == null )
		{
			return;
		}

		// Smoothing takes about 0.1 seconds, is capped at m_maxSpeed and uses unscaled game time.
		m_transform.position = Vector3.SmoothDamp(m_transform.position, m_target.position + m_targetOffset, ref m_currentVelocity, k_smoothingTime, m_maxSpeed, Time.getDeltaTime(Time.Channel.GAME_UNSCALED));
	}
}
