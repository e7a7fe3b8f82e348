using UnityEngine;

/// <summary>
/// One collision as the game sees it, whether from physics, an aim line prediction or an aim line
/// traveller: the other object, where and with which normal it was struck (when known), and the
/// velocity before and after.
/// </summary>
public class SimpleCollisionData
{
	private Maybe<Vector3> m_collisionPoint;
	private Maybe<Vector3> m_collisionNormal;
	/// <summary>
	/// Where the travelling object was at the collision.
	/// </summary>
	public Vector3 m_position;
	private Vector3 m_impactVelocity;
	private Vector3 m_reboundVelocity;
	private GameObject m_object;

	public SimpleCollisionData()
	{
	}

	public SimpleCollisionData(Maybe<Vector3> in_collisionPoint, Maybe<Vector3> in_collisionNormal, Vector3 in_position, Vector3 in_impactVelocity, Vector3 in_reboundVelocity, GameObject in_object)
	{
		m_collisionPoint = in_collisionPoint;
		m_collisionNormal = in_collisionNormal;
		m_position = in_position;
		m_impactVelocity = in_impactVelocity;
		m_reboundVelocity = in_reboundVelocity;
		m_object = in_object;
	}

	public SimpleCollisionData(RaycastHit in_hit, Vector3 in_position, Vector3 in_impactVelocity, Vector3 in_reboundVelocity, GameObject in_object)
	{
		m_collisionPoint = Maybe<Vector3>.Some(in_hit.point);
		m_collisionNormal = Maybe<Vector3>.Some(in_hit.normal);
		m_position = in_position;
		m_impactVelocity = in_impactVelocity;
		m_reboundVelocity = in_reboundVelocity;
		m_object = in_object;
	}

	/// <summary>
	/// Keeps the point and normal of in_other and takes the rest anew.
	/// </summary>
	public SimpleCollisionData(SimpleCollisionData in_other, Vector3 in_position, Vector3 in_impactVelocity, Vector3 in_reboundVelocity, GameObject in_object)
	{
		if (in_other != null)
		{
			m_collisionPoint = in_other.m_collisionPoint;
			m_collisionNormal = in_other.m_collisionNormal;
		}
		m_position = in_position;
		m_impactVelocity = in_impactVelocity;
		m_reboundVelocity = in_reboundVelocity;
		m_object = in_object;
	}

	public GameObject GetObject()
	{
		return m_object;
	}

	/// <summary>
	/// Layer of the other object; 0 (Default) when there is none.
	/// </summary>
	public int GetLayer()
	{
		return m_object != null ? m_object.layer : 0;
	}

	public Maybe<Vector3> GetCollisionPoint()
	{
		return m_collisionPoint;
	}

	public Maybe<Vector3> GetCollisionNormal()
	{
		return m_collisionNormal;
	}

	public Vector3 GetImpactVelocity()
	{
		return m_impactVelocity;
	}

	public Vector3 GetReboundVelocity()
	{
		return m_reboundVelocity;
	}
}
