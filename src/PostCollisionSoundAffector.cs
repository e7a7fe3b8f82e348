/*
 * Plays the named clip through the shared audio system when it is non-empty, and returns the
 * velocity unchanged.
 */
using UnityEngine;

public class PostCollisionSoundAffector : MonoBehaviour, IPostCollisionAffector 
{
	public string m_audioClip = string.Empty;

	public Vector3 ApplyEffect(Vector3 in_velocity)
	{
		if (!string.IsNullOrEmpty(m_audioClip))
		{
			AppSingleton<AudioSystem>.GetInstance().Play(m_audioClip);
		}

		return in_velocity;
	}
}
