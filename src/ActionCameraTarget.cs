/*
 * Camera target that wraps either a Transform or a fixed position and gives the camera a position
 * and a focus point. The focus point sits half the target's renderer height above its position,
 * computed once when the transform is set.
 */
using UnityEngine;

public class ActionCameraTarget
{
	private Transform m_transform;
	private Vector3 m_lastKnownPosition = Vector3.zero;
	private Vector3 m_focusPointOffset = Vector3.zero;

	public ActionCameraTarget( Transform in_transform )
	{
		SetTransform( in_transform );
	}

	public ActionCameraTarget( Vector3 in_position )
	{
		m_transform = null;
		m_lastKnownPosition = in_position;
		m_focusPointOffset = Vector3.zero;
	}

	/// <summary>
	/// A MeshRenderer in the children wins over a SkinnedMeshRenderer; with neither, height is 0
	/// and the focus point equals the position.
	/// </summary>
	private float GetHeight()
	{
		if ( !HasValidGameobject() )
		{
			return 0.0f;
		}

		MeshRenderer meshRenderer = m_transform.gameObject.GetComponentInChildren<MeshRenderer>();
		SkinnedMeshRenderer skinnedMeshRenderer = m_transform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

		if ( meshRenderer != null )
		{
			return meshRenderer.bounds.size.y;
		}
		else if ( skinnedMeshRenderer != null )
		{
			return skinnedMeshRenderer.bounds.size.y;
		}

		return 0.0f;
	}

	public Vector3 GetLastKnownPosition()
	{
		// The cached position is refreshed only while the object is active, so a deactivated
		// target keeps reporting where it was last seen.
		if ( m_transform != null && m_transform.gameObject.activeSelf )
		{
			m_lastKnownPosition = m_transform.position;
		}

		return m_lastKnownPosition;
	}

	public Vector3 GetFocusPoint()
	{
		return GetLastKnownPosition() + m_focusPointOffset;
	}

	public Transform GetTransform()
	{
		return m_transform;
	}

	public bool HasValidGameobject()
	{
		return m_transform != null && m_transform.gameObject != null;
	}

	private void SetTransform( Transform in_transform )
	{
		m_transform = in_transform;

		if ( in_transform != null )
		{
			m_lastKnownPosition = in_transform.position;
			// For example, a mesh 2 units tall gives an offset of (0, 1, 0).
			m_focusPointOffset = Vector3.up * ( GetHeight() * 0.5f );
		}
	}
}
