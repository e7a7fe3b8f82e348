/*
 * Relays hits to subscribers: physical collisions in the active room and aim-line traveller
 * collisions both raise OnShieldHit with the hitting object, while an ice explosion deactivates
 * the shield.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Shield : RoomBehaviour, IAimLineTravellerCollision, IIceExplosionResponder
{
    public delegate void ShieldHit(GameObject hitObject);

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event ShieldHit OnShieldHit = delegate { };

    void OnCollisionEnter(Collision in_collision)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        OnShieldHit(in_collision.gameObject);
    }

    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        // Unlike OnCollisionEnter, this path has no active-room check.
        OnShieldHit(in_traveller.gameObject);
    }

    public bool OnIceExplosionResponse()
    {
        gameObject.SetActive(false);
        return true;
    }
}
