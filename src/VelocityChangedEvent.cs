/*
 * Relays a velocity to every subscriber of OnVelocityChanged; with none attached, the call does
 * nothing.
 */
using UnityEngine;

public class VelocityChangedEvent : MonoBehaviour
{
	public event System.Action<Vector3> OnVelocityChanged;

	public void NotifyVelocityChanged(Vector3 in_velocity)
	{
		if(OnVelocityChanged != null)
		{
			OnVelocityChanged(in_velocity);
		}
	}
}
