/*
 * A child sphere trigger that copies its parent's sphere collider. While WarpDrive enables it, it
 * reports geometry overlap and damages characters it passes through. Entering or staying in
 * WORLD_GEOMETRY raises the inside event and restarts a two-fixed-update countdown, and
 * OnRoomFixedUpdate raises the outside event when the countdown runs out. Entering a character,
 * bird or additional bird slot applies the set damage or damages a totem, plays an impact effect
 * and adds the warp score. Trigger colliders, GROUND, CHARACTER_WARPING and inactive-room events
 * are ignored.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class WarpMockBirdTrigger : RoomBehaviour
{
    private const string k_scoreFileId = "WarpScores";
    /// <summary>
    /// Each overlap resets the counter to 2. With no further overlap, the next fixed update takes
    /// it to 1 and the one after to 0, which raises the outside event.
    /// </summary>
    private const int k_outOfTriggerMaxFrames = 2;

    private SphereCollider m_collider;
    private int m_damageToSend;
    private ImpactView m_parentImpactView;
    private LevelScoreSystem.GeneralScoreData m_score;

    private int m_outOfTriggerFrameCounter = 0;

    public delegate void CollisionDelegate(Collider in_collider);
    public CollisionDelegate OnCollisionWithIndestructableWorldGeometry;

    public delegate void InsideDelegate();
    public InsideDelegate OnInsideIndestructableWorldGeometry;

    public delegate void OutsideDelegate();
    public OutsideDelegate OnOutsideIndestructableWorldGeometry;

    protected sealed override void OnRoomAwake()
    {
        m_collider = this.gameObject.GetComponent<SphereCollider>();
        // Stays disabled until SetMockBirdActive(true) is called.
        m_collider.enabled = false;

        SphereCollider parentCollider = this.transform.parent.GetComponent<SphereCollider>();
        m_collider.center = parentCollider.center;
        m_collider.radius = parentCollider.radius;

        // With the parent's center and radius copied and the local position zeroed, this trigger
        // covers the same sphere as the parent's collider.
        this.transform.localPosition = Vector3.zero;

        if(this.transform.parent != null)
        {
            m_parentImpactView = this.transform.parent.gameObject.GetComponent<ImpactView>();
        }

        // Score data is fetched once here and reused for every hit.
        m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData(k_scoreFileId);
    }

    public void SetDamageToSend(int in_damage)
    {
        m_damageToSend = in_damage;
    }

    public void SetMockBirdActive(bool in_active)
    {
        m_collider.enabled = in_active;
    }

 
    private void OnTriggerStay(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        if(in_collider.isTrigger)
        {
            return;
        }   

        if(LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.GROUND))
        {
            return;
        }

        if (LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.CHARACTER_WARPING))
        {
            return;
        }

        // Only WORLD_GEOMETRY keeps the inside state alive. The layer is compared as a raw integer
        // here, not through IsSameLayer.
        if(in_collider.gameObject.layer == (int)(LayerConstant.WORLD_GEOMETRY))
        {
            if( OnInsideIndestructableWorldGeometry != null )
            {
                OnInsideIndestructableWorldGeometry(); 
            }

            m_outOfTriggerFrameCounter = k_outOfTriggerMaxFrames;
        }
    }

    private void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        if(in_collider.isTrigger)
        {
            return;
        }   

        if (LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.GROUND))
        {
            return;
        }

        if (LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.CHARACTER_WARPING))
        {
            return;
        }

        if(in_collider.gameObject.layer == (int)(LayerConstant.WORLD_GEOMETRY))
        {
            if( OnInsideIndestructableWorldGeometry != null )
            {
                OnInsideIndestructableWorldGeometry(); 
            }

            m_outOfTriggerFrameCounter = k_outOfTriggerMaxFrames;

            Mailbox mailbox = in_collider.GetComponent<Mailbox>();
            if(mailbox != null)
            {
                // A mailbox on the geometry receives the parent object, not this trigger.
                mailbox.TryReceive(this.transform.parent.gameObject);
            }

            AppSingleton<AudioSystem>.GetInstance().Play("GhostThroughObject");
        }

        // A separate if from the geometry block above. The else branch then raises the collision
        // event for WORLD_GEOMETRY, which has already raised the inside event, and for
        // WORLD_GEOMETRY_PASS_THROUGH, which raises only the collision event.
        if(in_collider.gameObject.layer == (int)(LayerConstant.CHARACTER) || 
           in_collider.gameObject.layer == (int)(LayerConstant.BIRD) ||
           in_collider.gameObject.layer == (int)(LayerConstant.ADDITIONAL_BIRD_SLOT))
        {
            HealthController controller = in_collider.GetComponent<HealthController>();        
            if(controller != null)
            {
                // Applies the summed damage from WarpDrive, with empty collision data.
                controller.RequestHealthDecrease(m_damageToSend, HealthAffectorInfo.CreateCollisionInfo(new SimpleCollisionData()));
            }
            else
            {
                // The totem is damaged only when the hit object has no HealthController.
                TotemPoleController totemController = in_collider.GetComponent<TotemPoleController>();
                if(totemController != null)
                {
                    totemController.DamageBottomOfTotem(this.gameObject.GetComponent<Collider>());
                }
            }

            if(m_parentImpactView != null)
            {
                // The effect plays halfway between the two positions. With this trigger at (0,0,0)
                // and the target at (2,0,0), it plays at (1,0,0).
                m_parentImpactView.PlayImpactEffect(((in_collider.transform.position - this.transform.position) * 0.5f) + this.transform.position);
            }

            AppSingleton<AudioSystem>.GetInstance().Play("GhostThroughObject");
            // Score is added for every character-layer hit, whether or not a damage component was
            // found.
            SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(m_score.General, this.transform.position, true, default(Vector3));
        }
        else if(in_collider.gameObject.layer == (int)(LayerConstant.WORLD_GEOMETRY) ||
                in_collider.gameObject.layer == (int)(LayerConstant.WORLD_GEOMETRY_PASS_THROUGH))               
        {
            if( OnCollisionWithIndestructableWorldGeometry != null )
            {
                OnCollisionWithIndestructableWorldGeometry( in_collider ); 
            }

            m_outOfTriggerFrameCounter = k_outOfTriggerMaxFrames;
        }
    }

    protected override void OnRoomFixedUpdate()
    {
        // Counts down only while above zero, so the outside event fires once per run-out instead
        // of every update.
        if(m_outOfTriggerFrameCounter > 0)
        {
            m_outOfTriggerFrameCounter--;

            if ( m_outOfTriggerFrameCounter <= 0 && OnOutsideIndestructableWorldGeometry != null )
            {
                OnOutsideIndestructableWorldGeometry(); 
            }
        }
    }
}
