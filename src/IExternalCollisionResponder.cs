/*
 * Receives collisions and trigger contacts from outside, as a Collision or as the impeding
 * Collider.
 */
using UnityEngine;

public interface IExternalCollisionResponder
{
	void OnExternalCollisionResponse( Collision in_collision );
	void OnExternalTriggerResponse( Collider in_impedingCollider); 
}
