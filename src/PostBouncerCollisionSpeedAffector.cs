/*
 * Scales velocity after a bouncer collision by a percentage, for real bounces and for the
 * aimline's preview of them, while the aimline traveller keeps its velocity. Example: with 150, a
 * velocity of (2, 4, 0) leaves as (3, 6, 0); with 0 it becomes zero.
 */
using UnityEngine;

public class PostBouncerCollisionSpeedAffector : RoomBehaviour, IPostBouncerCollisionAffector
{
    float m_percentageSpeedEffect = 100.0f; //0 = 0%, 100 = 100%, 150 = 150% etc

    public Vector3 ApplyPostBouncerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
        return (in_velocity *= (m_percentageSpeedEffect / 100.0f));
    }

    public Vector3 ApplyPostBouncerAimlineCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
        return (in_velocity *= (m_percentageSpeedEffect / 100.0f));
    }
    
    public Vector3 ApplyPostBouncerAimlineTravellerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
    {
        return in_velocity;
    }

    /// <summary>
    /// Write-only; BouncyPowerUp sets it from its level config right after adding this component.
    /// </summary>
    public float PercentageSpeedEffect
    {
        set{ m_percentageSpeedEffect = value; }    
    }
}
