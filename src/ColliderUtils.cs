using UnityEngine;


public static class ColliderUtils
{
	public static Bounds GetBounds(this Collider in_collider)
	{
		// If the collider is disabled then it still returns it's last known bounds so let's force it on

		bool isEnabled = in_collider.enabled;
		in_collider.enabled = true;
		Bounds bounds = in_collider.bounds;
		// Restores the caller's enabled state, so the method leaves no lasting change.
		in_collider.enabled = isEnabled;

		return bounds;
	}
}
