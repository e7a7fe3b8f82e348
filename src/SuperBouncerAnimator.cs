/*
 * Plays a hit animation by setting the ToHit trigger on the child Animator cached at room awake,
 * both for physics collisions in the active room that no aim-line traveller has handled and for
 * every aim-line traveller collision.
 */
using UnityEngine;

public class SuperBouncerAnimator : RoomBehaviour, IAimLineTravellerCollision
{
    private Animator                                m_animator;
    private const string                            k_toHit = "ToHit";



    protected override sealed void OnRoomAwake()
    {
        m_animator = GetComponentInChildren<Animator>();
    }

    private void OnCollisionEnter(Collision in_collision)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        if (!AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller(in_collision, false))
        {
            m_animator.SetTrigger(k_toHit);
        }
    }

    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        m_animator.SetTrigger(k_toHit);
    }
}
