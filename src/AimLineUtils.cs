using UnityEngine;
using System.Collections.Generic;

public class AimLineUtils : MonoBehaviour
{
	/// <summary>
	/// Projects a vector onto the plane of the normal and flips it to stay within 90 degrees of the
	/// input; the length is kept unless in_discardPerpendicular scales it by the cosine.
	/// </summary>
	public static Vector3 GetEquivalentVectorParallelToSurface( Vector3 in_vector, Vector3 in_surfaceNormal, bool in_discardPerpendicular = false )
	{
		Vector3 unitVector = in_vector.normalized;

		// Find a unit vector perpendicular to normal and original unit vector
		Vector3 crossPositive = Vector3.Cross( in_surfaceNormal, unitVector );

		// Find a vector parallel to surface using the vector above
		Vector3 parallel = Vector3.Cross( in_surfaceNormal, crossPositive ).normalized;

		// Make sure the new vector is in the same general direction, otherwise flip it
		float dot = Vector3.Dot( parallel, unitVector );

		// The double cross product points against the input, so this flip nearly always happens,
		// and dot becomes positive for the scaling below.
		if( dot < 0f )
		{
			parallel *= -1;
			dot *= -1;
		}

		// Example: (1,1,0) on normal up gives (1,0,0) direction; length 1.414, or 1.0 when
		// discarding.
		return ( parallel * ( ( in_discardPerpendicular ? dot : 1f ) * in_vector.magnitude ) );
	}

	/// <summary>
	/// Shortens out_new to in_distance along the segment from in_prev, scaling its time and
	/// distance by the same fraction; a shortened step can't rebound and stays airborne if the
	/// previous one was.
	/// </summary>
	public static void ChopAimLineStep( AimLine in_aimLine, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, float in_distance, float in_distanceFraction, bool in_changeVelocity = true )
	{
		if( in_changeVelocity )
		{
			// Velocity is sampled before the position is cut, because the iterator is built from
			// the steps' node links.
			AimLineIterator iterator = AimLineUtils.GetAimLineIteratorForFractionBetweenGeneratorSteps( in_aimLine, in_prev, out_new, in_distanceFraction );

			out_new.m_velocity = iterator.GetVelocity();
		}
		
		out_new.m_position = in_prev.m_position + ( out_new.m_position - in_prev.m_position ).normalized * in_distance;
		out_new.m_step.m_time *= in_distanceFraction;
		out_new.m_step.m_distance *= in_distanceFraction;

		if( in_prev.m_airborne && in_distanceFraction < 1f )
		{
			out_new.m_airborne = true;
		}

		if( in_distanceFraction < 1f )
		{
			out_new.m_rebound = false;
		}
	}
	
	public static bool ModifyAimLineForGenericCollision( RaycastHit in_hit, GameObject in_object, float in_distanceFraction, AimLine in_aimLine, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, float in_radius )
	{
		// Modify velocity to reflect between (but don't necessarily use) the surface normal
		Vector3 reflectedVelocity = Vector3.Reflect( ( in_prev.m_velocity ).normalized, in_hit.normal.normalized );

		// Calculate changes in velocity by determining how far properly along the points we would have been at this point
		AimLineIterator iterator = AimLineUtils.GetAimLineIteratorForFractionBetweenGeneratorSteps( in_aimLine, in_prev, out_new, in_distanceFraction );

		// Take the magnitude from the shortened velocity but the direction from the reflected one
		out_new.m_velocity = iterator.GetVelocity().magnitude * reflectedVelocity;

		// If is not airborne then try to constrain the velocity to be parallel to the world xz plane
		if( !out_new.m_airborne && out_new.m_velocity != Vector3.zero )
		{
			// Grounded results lose their vertical part but keep their full speed.
			out_new.m_velocity = AimLineUtils.GetEquivalentVectorParallelToSurface( out_new.m_velocity, Vector3.up, true );
		}

		out_new.m_rebound = true;

		return true;
	}
	
	public static AimLineIterator GetAimLineIteratorForFractionBetweenGeneratorSteps( AimLine in_aimLine, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep in_new, float in_distanceFraction )
	{
		AimLine.AimLineNode prev = in_aimLine.GetNodeAtIndex( in_prev.m_nodeLink );
		AimLine.AimLineNode node = in_aimLine.GetNodeAtIndex( in_new.m_nodeLink );
		int nodes = in_new.m_nodeLink - in_prev.m_nodeLink;
		float distance = node.m_distance - prev.m_distance;

		// Starting node estimated linearly across node indices; SeekDistance then moves to the
		// exact distance fraction.
		int middleNode = Mathf.FloorToInt( in_prev.m_nodeLink + ( nodes * in_distanceFraction ) );

		AimLineIterator iterator = new AimLineIterator( in_aimLine, middleNode );
		// Re-wind to previous generation step appropriately for a rebound
		iterator.SeekDistance( prev.m_distance + ( in_distanceFraction * distance), null );

		return iterator;
	}

	// For when would be passable walls are becoming blockers simultaneously with the aim line origin - the original point leads to a simple away trajectory so better to get the first relevant surface. It might suck but that's the best way.
	public static bool FindSurfaceCollisionPointForEmbeddedCollision( ref RaycastHit out_original, Vector3 in_objectPos, float in_objectRadius, Vector3 in_objectVelocity )
	{
		Vector3 correctedVelocity = in_objectVelocity;
		correctedVelocity.y = 0f;
		Bounds objectBounds = ColliderUtils.GetBounds( out_original.collider );
		// Reaches past the collider's largest extent plus the sphere diameter from either side;
		// e.g. extents up to 2 with radius 0.5 gives 5, cast 6 long.
		float boundDimension = Mathf.Max( new float[] { objectBounds.extents.x, objectBounds.extents.y, objectBounds.extents.z } ) * 2f + in_objectRadius * 2f; // Another hack...

		RaycastHit forward = out_original;
		RaycastHit backwards = out_original;
		bool forwardCollision = false;
		bool backwardsCollision = false;

		// Only the hit collider's own layer is cast against.
		int layerMask = ( 1 << out_original.collider.gameObject.layer );

		// To avoid selecting the back face of an object we established whether there is a point facing towards the aim line
		// However we want to select the front face, In the case we didn't find a forward facing point, we return null
		Ray raycast = new Ray( in_objectPos + ( correctedVelocity.normalized * -boundDimension ), correctedVelocity.normalized );

		// A bit longer because the Linetests are flimsy without padding
		RaycastHit[] hits = Physics.SphereCastAll( raycast, in_objectRadius, boundDimension + 1f, layerMask );
		
		for( int i = 0; i < hits.Length; ++i )
		{
			if( hits[ i ].collider == out_original.collider )
			{
				forward = hits[ i ];
				forwardCollision = true;
				break;
			}
		}

		// If we found a forward pointing collision then we also look for the front surface or return null
		raycast = new Ray( in_objectPos + ( correctedVelocity.normalized * boundDimension ), -correctedVelocity.normalized );
		hits = Physics.SphereCastAll( raycast, in_objectRadius, boundDimension + 1f, layerMask );

		for( int i = 0; i < hits.Length; ++i )
		{
			if( hits[ i ].collider == out_original.collider )
			{
				backwards = hits[ i ];
				backwardsCollision = true;


				break;
			}
		}

		

		// Is a collision with surface and no issues

		// Is not a collision with surface
		if( !forwardCollision )
		{
			if( !backwardsCollision )
			{
				return false;
			}
			else
			{
				out_original = backwards;
				out_original.distance = 0;
				return true;
			}											
		}
		

		// Is a collision with surface but it is a back facing surface if the step isn't inside

		if( backwardsCollision )
		{
			Vector3 atForward = forward.point - in_objectPos;
			Vector3 atBackwards = backwards.point - in_objectPos;
			
			// Only use the forwards value if it is closer or it will give forward facing directions when it shouldn't
			if( atForward.sqrMagnitude <= atBackwards.sqrMagnitude )
			{
				out_original = forward;
			}else
			{
				out_original = backwards;
			}

			out_original.distance = 0;
			
			return true;
		}

		// Is a collision with surface but only forward - We don't need to apply hack, but it won't hurt and confirm code is doing what we want
		out_original = forward;
		out_original.distance = 0;
			
		return true;
	}

	/// <summary>
	/// Combines steps produced at the same instant: differing velocities are averaged, the last
	/// differing position wins, the greatest terminus wins and rebound is ORed.
	/// </summary>
	public static AimLineGenerator.GenerationStep MergeSimultaneousCollisions( AimLineGenerator.GenerationStep in_original, List< AimLineGenerator.GenerationStep > in_news )
	{
		AimLineGenerator.GenerationStep merged = new AimLineGenerator.GenerationStep( in_original );

		// Average the velocity of all merged collisions because they theoretically all occur simultaneously and so could be expected to have an average velocity
		Vector3 averageVelocity = Vector3.zero;
		int averageMerges = 0;
		int positionChanges = 0;

		for( int i = 0; i < in_news.Count; ++i )
		{
			// Steps that left velocity unchanged are left out, so one changed step keeps its
			// velocity in full instead of being averaged down.
			if( in_news[ i ].m_velocity != in_original.m_velocity )
			{
				averageVelocity += in_news[ i ].m_velocity;
				++averageMerges;
			}

			if( in_news[ i ].m_position != in_original.m_position || in_news[ i ].m_airborne != in_original.m_airborne )
			{
				merged.m_position = in_news[ i ].m_position;
				merged.m_airborne = in_news[ i ].m_airborne;
				++positionChanges;
			}

			// New positions are natural if the collision is further along the line. This also means that we are allowing travel towards a target to have the same effect as a collision
			if( in_news[ i ].m_terminus > merged.m_terminus )
			{
				merged.m_terminus = in_news[ i ].m_terminus;

				// Correct terminus info
				if( merged.m_terminus == AimLine.TerminusType.TARGET )
				{
					merged.m_terminusObject = in_news[ i ].m_terminusObject;
				}
			}

			merged.m_rebound |= in_news[ i ].m_rebound;
		}

		// Apply modified velocity
		if( averageMerges > 0 )
		{
			merged.m_velocity = averageVelocity / averageMerges;
		}

		if( positionChanges > 1 )
		{
			LogUtils.WarningLog( "more than one new position set from simultaneous collisions, some " );
		}

		return merged;
	}

	static void DebugPlotPoint( Vector3 in_pos, float in_size, Color in_color )
	{
		for( int i = 0; i < 8; ++i )
		{
			Debug.DrawLine( in_pos, in_pos + new Vector3( in_size * ( ( i & 1 ) == 0 ? 1f : -1f ), in_size * ( ( i & 2 ) == 0 ? 1f : -1f ), in_size * ( ( i & 4 ) == 0 ? 1f : -1f ) ), in_color );
		}
	}
}
