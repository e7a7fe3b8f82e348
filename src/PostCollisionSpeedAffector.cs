/*
 * Scales post-collision velocity by a settable percentage.
 */
using UnityEngine;

public class PostCollisionSpeedAffector : MonoBehaviour, IPostCollisionAffector
{
	/// <summary>
	/// The default of 100 leaves velocity unchanged.
	/// </summary>
	private float m_percentageSpeedEffect = 100.0f;

 	public float PercentageSpeedEffect
	{
		set 
		{
			m_percentageSpeedEffect = value;
		}
	}

	public Vector3 ApplyEffect (Vector3 in_velocity) 
	{
		// For example, 50 turns (4,0,0) into (2,0,0).
		in_velocity = in_velocity * (m_percentageSpeedEffect / 100.0f);

		return in_velocity;
	}
}
