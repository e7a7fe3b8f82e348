/*
 * Keeps a camera inside a box-shaped arena by nudging it back whenever a sphere around it, sized
 * by the near clip distance, crosses a face of the box. SetupBounds captures the arena box, its
 * centre and the camera data once. StartBounding must come after it, since Update reads those
 * cached values. Update then runs each frame until StopBounding clears the flag.
 */
using UnityEngine;

public class BoundsCameraAffector : MonoBehaviour 
{
	private const float k_smoothingTime = 0.3f;

	private Bounds m_arenaBounds;
	private Camera m_camera;
	private Vector3 m_arenaBoundsCentre;
	/// <summary>
	/// Taken from the near clip plane, so the near plane itself stays inside the arena.
	/// </summary>
	private float m_cameraSphereRadius;
	private Transform m_transform;
	private float m_maxSpeed;
	private bool m_isActive;

	private Vector3 m_currentVelocity;

	public void SetupBounds( GameObject in_boundsObj )
	{
		BoxCollider boundingCollider = in_boundsObj.GetComponent<BoxCollider>();
		m_arenaBounds = boundingCollider.bounds;
		m_arenaBoundsCentre = in_boundsObj.transform.position;
		m_camera = GetComponent<Camera>();
		m_cameraSphereRadius = m_camera.nearClipPlane;
		m_transform = transform;
	}

	public void StartBounding( float in_maxSpeed )
	{
		m_maxSpeed = in_maxSpeed;
		m_isActive = true;
	}

	private void Update()
	{
		if (!m_isActive)
		{
			return;
		}
		// Each pushIn is negative only when the sphere passes the max face, and each pushOut is
		// positive only past the min face. Example with centre.x 0, extents.x 10 and radius 0.3:
		// at x 10 pushInX is 10 - 10.3 = -0.3; at x -10 pushOutX is -10 - (-10.3) = 0.3; anywhere
		// inside, both are 0.
		float pushInX = Mathf.Min( m_arenaBoundsCentre.x + m_arenaBounds.extents.x - (m_transform.position.x + m_cameraSphereRadius ), 0f );
		float pushOutX = Mathf.Max( m_arenaBoundsCentre.x - m_arenaBounds.extents.x - (m_transform.position.x - m_cameraSphereRadius ), 0f );
		float pushInY = Mathf.Min( m_arenaBoundsCentre.y + m_arenaBounds.extents.y - (m_transform.position.y + m_cameraSphereRadius ), 0f );
		float pushOutY = Mathf.Max( m_arenaBoundsCentre.y - m_arenaBounds.extents.y - (m_transform.position.y - m_cameraSphereRadius ), 0f );
		float pushInZ = Mathf.Min( m_arenaBoundsCentre.z + m_arenaBounds.extents.z - (m_transform.position.z + m_cameraSphereRadius ), 0f );
		float pushOutZ = Mathf.Max( m_arenaBoundsCentre.z - m_arenaBounds.extents.z - (m_transform.position.z - m_cameraSphereRadius ), 0f );

		Vector3 targetLocation = m_transform.localPosition + new Vector3(pushInX + pushOutX, pushInY + pushOutY, pushInZ + pushOutZ);
		// Eases toward the corrected position over roughly 0.3 seconds, capped at m_maxSpeed,
		// using unscaled game time so slowed time doesn't slow the correction.
		m_transform.position = Vector3.SmoothDamp(m_transform.position, targetLocation, ref m_currentVelocity, k_smoothingTime, m_maxSpeed, Time.getDeltaTime(Time.Channel.GAME_UNSCALED));
	}

	public void StopBounding()
	{
		m_isActive = false;
	}
}
