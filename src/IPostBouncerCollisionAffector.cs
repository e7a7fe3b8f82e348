/*
 * Three hooks, each taking a velocity and a SimpleCollisionData and returning a velocity, for a
 * body, an aim line and an aim-line traveller.
 */
using UnityEngine;

public interface IPostBouncerCollisionAffector
{
	Vector3 ApplyPostBouncerCollisionEffect( Vector3 in_velocity, SimpleCollisionData in_collision );
	
	Vector3 ApplyPostBouncerAimlineCollisionEffect( Vector3 in_velocity, SimpleCollisionData in_collision );
	Vector3 ApplyPostBouncerAimlineTravellerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision);
}
