/*
 * Reports ground contact: each physics step clears a flag that ground-layer OnCollisionStay sets
 * again, and Update drops the grounded state when no such contact came since the last step.
 */
using UnityEngine;

[RequireComponent(typeof (Rigidbody))]
public class GroundContactMonitor : MonoBehaviour
{
	private bool m_onGround;
	private bool m_onCollisionStayCalled;

	public bool isOnGround
	{
		get { return m_onGround; }
		private set { m_onGround = value; }
	}

	private void FixedUpdate()
	{
		m_onCollisionStayCalled = false;
	}

	private void Update()
	{
		if (!m_onCollisionStayCalled)
		{
			m_onGround = false;
		}
	}

	private void OnCollisionStay(Collision in_collision)
	{
		if(LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_groundLayerMask))
		{
			m_onCollisionStayCalled = true;
			m_onGround = true;
		}
	}
}
