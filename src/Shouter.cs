/*
 * Turns a timed toy's active phase into a shout that pushes physics bodies horizontally away from
 * the toy. A parent TimedToyController drives it: its OnActivated event starts a shout and its
 * OnDeactivated event stops one. While shouting, the prism-shaped trigger collider and the blast
 * particles are enabled, and bodies entering the trigger get their velocity replaced. The same
 * speed calculation bends predicted aim lines, so the preview matches the push. A shout also ends
 * when its own timer runs out or when an ice explosion freezes the toy.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]
public class Shouter : RoomBehaviour, IAimLineTrigger, IIceExplosionResponder
{
    private const string k_blastParticlesName = "ShoutRays";

    private bool m_shouting = false;
    /// <summary>
    /// Counts down from m_shoutTime while shouting and is reset to m_shoutTime whenever a shout
    /// stops.
    /// </summary>
    private float m_shoutTimer = 0.0f;
    private MeshCollider m_collider;

    private TimedToyController m_timedParent;
    [Tooltip("The time in seconds for which the toy will continuously shout before stopping")]
    public float m_shoutTime = 1.0f;
    [Tooltip("The amplitude of the prism collider")]
    public float m_prismWidth = 1.0f;
    [Tooltip("The distance the prism collider extends out from the origin point")]
    public float m_prismLength = 1.0f;
    [Tooltip("The height of the prism collider")]
    public float m_prismHeight = 1.0f;

    [Header("- Designers Testing")]
    [Tooltip("The way the bird speed reacts to the shout")]
    public SpeedPolicy m_speedPolicy = SpeedPolicy.OVERRIDE;
    [Tooltip("The velocity given to the object when shouted at. NOTE: Applied only once")]
    public float m_overrideSpeed = 100.0f;
    [Tooltip("The velocity given to the object when shouted at. NOTE: Applied only once")]
    public float m_conserveMinSpeed = 10.0f;
    public InteractionRestricter m_interactionRestrictor;
    private AimLineInvalidator m_animLineInvalidator;

    private bool m_isFrozen = false;

    private GameObject m_blastParticles = null;

    protected sealed override void OnRoomStart()
    {
        // The particle child is looked up once and hidden here, then shown only between
        // StartShouting and StopShouting.
        Maybe<GameObject> blastParticles = GameObjectUtils.FindChildByName(gameObject, k_blastParticlesName);
        m_blastParticles = blastParticles.GetValue();
        m_blastParticles.SetActive(false);

        m_collider = gameObject.GetComponent<MeshCollider>();

        // Must run before StopShouting, which disables the collider this builds.
        SetupTrigger();

        m_timedParent = gameObject.GetComponentInParent<TimedToyController>();
        // Starts silent: collider off, particles hidden, timer full.
        StopShouting();

        // The controller raises OnActivated when it enters its ACTIVE state and OnDeactivated when
        // it enters INACTIVE.
        m_timedParent.OnActivated += StartShouting;
        m_timedParent.OnDeactivated += StopShouting;
        m_animLineInvalidator = GetComponent<AimLineInvalidator>();
    }

    protected sealed override void OnRoomUpdate()
    {
        if (m_shouting)
        {
            m_shoutTimer -= Time.getDeltaTime(Time.Channel.GAME);

            // A freeze during a shout ends it on the next update, even with time left on the
            // timer.
            if (m_isFrozen || m_shoutTimer <= 0.0f)
            {
                StopShouting();
            }
        }
    }

    protected sealed override void OnObjectDestroy()
    {
        // The field stays null if OnRoomStart never ran, so there would be nothing to unsubscribe.
        if (m_timedParent != null)
        {
            m_timedParent.OnActivated -= StartShouting;
            m_timedParent.OnDeactivated -= StopShouting;
        }
    }

    void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        Rigidbody rigidBody = in_collider.GetComponent<Rigidbody>();
        // Skips bodies that are currently following an aim line and tags the restrictor rejects.
        if (rigidBody != null &&
            AimLineTraveller.IsGameObjectAimLineTravelling(rigidBody.gameObject) == false &&
            m_interactionRestrictor.ShouldInteract(in_collider.tag))
        {
            Vector3 shoutSpeed = CalculateShoutSpeed(rigidBody.transform.position, rigidBody.velocity);
            // The velocity is replaced outright rather than added to, so the body's earlier
            // direction is lost.
            rigidBody.velocity = shoutSpeed;
            VelocityChangedEvent velocityChanged = rigidBody.gameObject.GetComponent<VelocityChangedEvent>();
            if (velocityChanged != null)
            {
                velocityChanged.NotifyVelocityChanged(shoutSpeed);
            }
        }
    }

    public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        bool updated = false;
        // The predicted path is bent only while a shout is live and deferred time is off, so it
        // matches what OnTriggerEnter will do.
        if (m_shouting && !SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled())
        {
            out_new.m_velocity = CalculateShoutSpeed(out_new.m_position, out_new.m_velocity);
            updated = true;
        }

        return updated;
    }

    public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        return false;
    }

    public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        return false;
    }

    public bool TriggerShouldCreateAimLineInteractionHistory()
    {
        return false;
    }

    void SetupTrigger()
    {
        // The old mesh is destroyed first so that regenerating the prism does not leave it behind.
        if (m_collider.sharedMesh != null)
        {
            Object.Destroy(m_collider.sharedMesh);
            m_collider.sharedMesh = null;
        }
        // The offset is half the height up and half the length forward, passed with the three
        // prism sizes.
        Mesh prismMesh = GeometryUtils.GeneratePrismMesh(m_prismWidth, m_prismLength, m_prismHeight, new Vector3(0.0f, m_prismHeight * 0.5f, m_prismLength * 0.5f));
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        meshFilter.sharedMesh = prismMesh;
        m_collider.sharedMesh = prismMesh;
        // Unity only lets a MeshCollider act as a trigger when it is convex.
        m_collider.convex = true;
        m_collider.isTrigger = true;
    }

    public enum SpeedPolicy
    {
        CONSERVE,
        OVERRIDE
    };

    /// <summary>
    /// Direction is horizontal only. Example: toy at (1,5,0), body at (4,7,4) gives (3,2,4),
    /// flattened to (3,0,4) and normalized to (0.6,0,0.8); under CONSERVE with speed 4 and a
    /// minimum of 10 the result is (6,0,8).
    /// </summary>
    Vector3 CalculateShoutSpeed(Vector3 in_position, Vector3 in_velocity)
    {
        Vector3 shoutDirection = in_position - gameObject.transform.position;
        shoutDirection.y = 0.0f;
        // If the body sits directly above or below the toy, Normalize yields a zero vector and the
        // result is zero.
        shoutDirection.Normalize();

        float shoutSpeed = 0.0f;
        switch (m_speedPolicy)
        {
            case SpeedPolicy.CONSERVE:
                shoutSpeed = in_velocity.magnitude;
                if (shoutSpeed < m_conserveMinSpeed)
                {
                    shoutSpeed = m_conserveMinSpeed;
                }
                break;
            case SpeedPolicy.OVERRIDE:
                shoutSpeed = m_overrideSpeed;
                break;
            // An unlisted policy leaves the speed at 0, so the body is stopped.
            default:
                break;
        }

        return (shoutDirection * shoutSpeed);
    }

    private void StartShouting()
    {
        // Once frozen, the toy can no longer start shouting.
        if (!m_isFrozen)
        {
            m_shouting = true;
            m_shoutTimer = m_shoutTime;
            m_collider.enabled = true;
            m_blastParticles.SetActive(true);

            if (m_animLineInvalidator)
            {
                m_animLineInvalidator.Invalidate();
            }
        }
    }

    private void StopShouting()
    {
        m_shouting = false;
        m_shoutTimer = m_shoutTime;
        m_collider.enabled = false;
        m_blastParticles.SetActive(false);

        if (m_animLineInvalidator)
        {
            m_animLineInvalidator.Invalidate();
        }
    }

    /// <summary>
    /// Nothing in this class clears the flag, so the freeze is permanent; returning true reports
    /// the explosion as handled.
    /// </summary>
    public bool OnIceExplosionResponse()
    {
        m_isFrozen = true;
        return true;
    }
}
