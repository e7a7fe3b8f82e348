/*
 * Works out which local axis face of this object a collision normal belongs to, then reports
 * whether that face is enabled for collisions. Faces are judged against this transform's right, up
 * and forward axes.
 */
using UnityEngine;

public class SlopeFaceCollisionFilter : MonoBehaviour 
{
	public enum SlopeFace
	{
		X_POSITIVE,
		X_NEGATIVE,
		Y_POSITIVE,
		Y_NEGATIVE,
		Z_POSITIVE,
		Z_NEGATIVE,
		NO_FACE
	}

	public bool m_XPositive;
	public bool m_XNegative;
	public bool m_YPositive;
	public bool m_YNegative;
	public bool m_ZPositive;
	public bool m_ZNegative;

	public SlopeFace GetSlopeFaceForCollisionNormal( Vector3 in_normal, Vector3 in_inwardDirection )
	{
		SlopeFace closestFace = SlopeFace.NO_FACE;
		// A zero normal matches no face.
		if (in_normal.sqrMagnitude == 0f)
		{
			return closestFace;
		}
		float closestValue = 0f;

		float normalToRightAxis = Vector3.Dot( in_normal, transform.right );
		float inwardToRightAxis = Vector3.Dot( in_inwardDirection, transform.right );
		if (normalToRightAxis != 0f)
		{
			SlopeFace xFace = ( normalToRightAxis > 0f ) ? SlopeFace.X_POSITIVE : SlopeFace.X_NEGATIVE;
			// An axis counts only when the inward direction runs against the normal along it,
			// meaning the contact comes from outside that face.
			if( ( xFace == SlopeFace.X_POSITIVE && inwardToRightAxis < 0f ) ||
				( xFace == SlopeFace.X_NEGATIVE && inwardToRightAxis > 0f ) )
			{
				closestFace = xFace;
				closestValue = normalToRightAxis;
			}
		}
		
		float normalToUpAxis = Vector3.Dot( in_normal, transform.up );
		float inwardToUpAxis = Vector3.Dot( in_inwardDirection, transform.up );
		// A later axis wins only if its dot product is strictly larger in magnitude, so ties keep
		// the earlier axis. If the x axis was rejected, closestValue is still 0 and any nonzero y
		// is enough. Example with an unrotated transform, normal (0.6, 0.8, 0) and inward (-1, -1,
		// 0): x gives X_POSITIVE at 0.6, then y gives 0.8 > 0.6 and replaces it with Y_POSITIVE.
		if (Mathf.Abs( normalToUpAxis ) > Mathf.Abs( closestValue ))
		{
			SlopeFace yFace = ( normalToUpAxis > 0f ) ? SlopeFace.Y_POSITIVE : SlopeFace.Y_NEGATIVE;
			if( ( yFace == SlopeFace.Y_POSITIVE && inwardToUpAxis < 0f ) ||
				( yFace == SlopeFace.Y_NEGATIVE && inwardToUpAxis > 0f ) )
			{
				closestFace = yFace;
				closestValue = normalToUpAxis;
			}
		}

		float normalToForwardAxis = Vector3.Dot( in_normal, transform.forward );
		float inwardToForwardAxis = Vector3.Dot( in_inwardDirection, transform.forward );
		if (Mathf.Abs( normalToForwardAxis ) > Mathf.Abs( closestValue ))
		{
			SlopeFace zFace = ( normalToForwardAxis > 0f ) ? SlopeFace.Z_POSITIVE : SlopeFace.Z_NEGATIVE;
			if( ( zFace == SlopeFace.Z_POSITIVE && inwardToForwardAxis < 0f ) ||
				( zFace == SlopeFace.Z_NEGATIVE && inwardToForwardAxis > 0f ) )
			{
				closestFace = zFace;
				closestValue = normalToForwardAxis;
			}
		}

		return closestFace;
	}

	public bool IsFaceCollidable( SlopeFace in_face )
	{
		switch( in_face )
		{
		case SlopeFace.NO_FACE: 	return false;
		case SlopeFace.X_POSITIVE: 	return m_XPositive;
		case SlopeFace.X_NEGATIVE: 	return m_XNegative;
		case SlopeFace.Y_POSITIVE: 	return m_YPositive;
		case SlopeFace.Y_NEGATIVE: 	return m_YNegative;
		case SlopeFace.Z_POSITIVE: 	return m_ZPositive;
		case SlopeFace.Z_NEGATIVE: 	return m_ZNegative;
		}

		return false;
	}

	public bool IsCollisionEffectiveOnNormal( Vector3 in_normal, Vector3 in_inwardDirection )
	{
		// Combines face selection with the per-face flags; an unmatched face is never collidable.
		SlopeFace face = GetSlopeFaceForCollisionNormal( in_normal, in_inwardDirection);

		return IsFaceCollidable( face );
	}
}
