using UnityEngine;

//
// Tiny trigger inside the roamer to detect when it has hit a wall
//

[RequireComponent(typeof(SphereCollider))]
public class CentrePodTrigger : RoomBehaviour
{
    private RoamerController m_roamerController;
    private int m_activeCollisions;
    private SphereCollider m_collider;
    /// <summary>
    /// The mask is built once per instance, at field initialisation.
    /// </summary>
    private int m_modifiedMask = LayerUtils.AddLayersToMask(LayerMaskConstants.k_roamerCollisionWhitelist,LayerConstant.ROAMER_DETECTION);

    protected sealed override void OnRoomAwake()
    {
        m_roamerController = GetComponentInParent<RoamerController>();
        m_collider = GetComponent<SphereCollider>();
    }


    protected sealed override void OnRoomUpdate()
    {
        // Centrepod detects whether it's hit any walls or not - encoderballs are count as walls on the roamer too.
        var colliders = Physics.OverlapSphere(transform.position + m_collider.center, m_collider.radius, m_modifiedMask);

        int prevActiveCollisions = m_activeCollisions;
        // Ignore the 4 wheel colliders
        m_activeCollisions = colliders.Length - 4;

        // Only an increase is reported, so one wall contact calls OnCentrePodHit once rather than
        // every frame.
        if (m_activeCollisions > prevActiveCollisions)
        {
            m_roamerController.OnCentrePodHit();
        }
    }

    public int GetNumActiveCollisions()
    {
        return m_activeCollisions;
    }
}
