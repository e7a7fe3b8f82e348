/*
 * Launches debris from an explosion point using a force scalar and a radius.
 */
using UnityEngine;

public interface IDebrisLauncher
{
	void Launch( Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius );
}
