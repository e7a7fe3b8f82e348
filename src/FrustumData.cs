/*
 * Holds four direction vectors. The Far and Near accessors read and write the private top and
 * bottom fields.
 */
using UnityEngine;

public struct FrustumData
{
	private Vector3 m_directionTop;
	private Vector3 m_directionBottom;
	public Vector3 m_directionLeft;
	public Vector3 m_directionRight;

	public void SetDirectionFar( Vector3 in_direction )
	{
		m_directionTop = in_direction;
	}
	public void SetDirectionNear( Vector3 in_direction )
	{
		m_directionBottom = in_direction;
	}
	
	public Vector3 GetDirectionVectorFar()
	{
		return m_directionTop;
	}
	public Vector3 GetDirectionVectorNear()
	{
		return m_directionBottom;
	}
}
