/*
 * TNT explosion hook that takes the point, a force scalar, a radius and a delay.
 */
using UnityEngine;

public interface ITNTExplosionResponder
{
	void OnTNTExplosionResponse(Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius, float in_delay);
}
