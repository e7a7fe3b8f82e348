/*
 * Pushes debris away by giving its own Rigidbody a fixed forward force and then Unity's explosion
 * force from the given point.
 */
using UnityEngine;


//-------------------------------------------------------------------------
public class CollisionBasedLauncher : RoomBehaviour, IDebrisLauncher
{
	private const float k_collisionIndependantForceScalar = 50f;

//-------------------------------------------------------------------------
#region IDebrisLauncher
	public void Launch( Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius )
	{
		Rigidbody rb = GetComponent<Rigidbody>();

		// This push is applied whatever the explosion data is, so a chunk still moves forward even
		// when it lies outside the explosion radius.
		rb.AddForce( transform.forward * k_collisionIndependantForceScalar );

		rb.AddExplosionForce( in_explosionForceScalar, in_explosionPoint, in_explosionRadius );
	}
#endregion // IDebrisLauncher
}
