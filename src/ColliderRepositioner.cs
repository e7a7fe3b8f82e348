/*
 * Switches every child sphere collider between the grounded and airborne centre and radius set in
 * the inspector. OnRoomAwake caches the colliders and builds both centre vectors, so OnTakeOff and
 * OnLanding need it to have run first. Editing the x, y and z settings after awake leaves the
 * cached centres stale, while the radius is read live on each switch.
 */
using UnityEngine;

public class ColliderRepositioner : RoomBehaviour
{
	[System.Serializable]
	public struct ColliderSetting
	{
		//Position
		[Tooltip("Vector position of center of collider")]
		public float m_x;
		public float m_y;
		public float m_z;

		//Radius
		[Tooltip("Radius of collider")]
		public float m_radius;
	}

	[Tooltip("Collider attributes while on ground")]
	public ColliderSetting m_grounded = new ColliderSetting();
	[Tooltip("Collider attributes while in air")]
	public ColliderSetting m_airbourne = new ColliderSetting();

	SphereCollider[] m_sphereColliders = null;
	Vector3 m_groundedPosition = new Vector3();
	Vector3 m_airbournePosition = new Vector3();


	protected override sealed void OnRoomAwake()
	{
		// Only colliders present at awake are switched; ones added later are not picked up.
		m_sphereColliders = GetComponentsInChildren<SphereCollider>();
		m_groundedPosition = new Vector3(m_grounded.m_x, m_grounded.m_y, m_grounded.m_z);
		m_airbournePosition = new Vector3(m_airbourne.m_x, m_airbourne.m_y, m_airbourne.m_z);
	}

	public void OnTakeOff()
	{
		for (int index = 0; index < m_sphereColliders.Length; index++)
		{
			m_sphereColliders[index].center = m_airbournePosition;
			m_sphereColliders[index].radius = m_airbourne.m_radius;
		}
	}

	public void OnLanding()
	{
		for (int index = 0; index < m_sphereColliders.Length; index++)
		{
			m_sphereColliders[index].center = m_groundedPosition;
			m_sphereColliders[index].radius = m_grounded.m_radius;
		}
	}
}
