/*
 * Keeps the object turned toward the camera on enable and every frame, either aimed straight at
 * it, rotated about a single world axis, or parallel to the camera's view. The camera comes from
 * the main camera in Awake, and SetCamera can replace it.
 */
using UnityEngine;

public class Billboarder : MonoBehaviour
{
	public enum Type
	{
		SPHERICAL,
		RIGHT_AXIS,
		UP_AXIS,
		INVERSE_CAMERA,
	}

	[Tooltip( "Billboard type for this object, whether it rotates on all axis, etc" )]
	public Type m_type;
	[Tooltip( "Points the forward of the object away from the camera rather than towards" )]
	public bool m_faceAwayFromCamera = false;

	private Transform m_camera;

	void Awake()
	{
		m_camera = Camera.main.transform;
	}

	public void SetCamera( Transform in_camera )
	{
		m_camera = in_camera;
	}

	void OnEnable()
	{
		BillBoard();
	}

	void Update()
	{
		BillBoard();
	}

	void BillBoard()
	{
		Vector3 lookAtPos = Vector3.zero;
		switch( m_type )
		{
			case Type.SPHERICAL:
				{
					lookAtPos = m_camera.position;
					break;
				}
			case Type.RIGHT_AXIS:
				{
					Vector3 direction = ( m_camera.transform.position - transform.position );
					// Keeping only the x offset makes the target share the object's own x, so it
					// turns only about the world x axis; camera (5,2,3) and object (1,0,0) give
					// target (1,2,3).
					direction.y = direction.z = 0.0f;
					lookAtPos = ( m_camera.transform.position - direction );
					break;
				}
			case Type.UP_AXIS:
				{
					Vector3 direction = ( m_camera.transform.position - transform.position );
					// With only the y offset kept, the target sits at the object's height, so the
					// object only turns about the vertical axis.
					direction.x = direction.z = 0.0f;
					lookAtPos = ( m_camera.transform.position - direction );
					break;
				}
			case Type.INVERSE_CAMERA:
				{
					// Aims forward opposite the camera's forward, so the object lies parallel to
					// the view plane.
					lookAtPos = transform.position + ( m_camera.transform.forward * -1 );
					break;
				}
			default:
				break;
		}

		transform.LookAt( lookAtPos );

		if( m_faceAwayFromCamera )
		{
			// The flip is applied after LookAt, so it reverses every type.
			transform.forward *= -1;
		}
	}
}
