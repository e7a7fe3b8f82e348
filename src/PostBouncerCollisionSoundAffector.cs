/*
 * Plays a configured clip when a bounce happens and passes velocity through unchanged. It fires
 * for real collisions and for the aimline traveller's collisions, but stays silent for aimline
 * preview collisions. An empty or null clip name plays nothing.
 */
using UnityEngine;

public class PostBouncerCollisionSoundAffector : RoomBehaviour, IPostBouncerCollisionAffector
{
    public string m_audioClip = string.Empty;

    public Vector3 ApplyPostBouncerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
        if (!string.IsNullOrEmpty (m_audioClip))
		{
			AppSingleton<AudioSystem>.GetInstance().Play(m_audioClip);
		}
        return in_velocity;
       
    }

	public Vector3 ApplyPostBouncerAimlineCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
    	return in_velocity;
    }
    
    public Vector3 ApplyPostBouncerAimlineTravellerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
        if (!string.IsNullOrEmpty(m_audioClip))
        {
            AppSingleton<AudioSystem>.GetInstance().Play(m_audioClip);
        }
        return in_velocity;
    }
}
