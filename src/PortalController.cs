/*
 * Teleports rigidbodies between linked portals: an object entering this portal's trigger, or an
 * aim line traveller hitting it, is moved to the destination portal's teleport node and launched
 * with its speed and its entry angle relative to the portal's facing. The receiving portal records
 * each arrival in m_incomingObjects, so the trigger event that arrival causes is used up instead
 * of sending the object straight back. A static count shared by every portal starts the idle sound
 * with the first and stops it after the last is destroyed. Aim lines end at a portal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//
// A portal is a pair of objects that transport anything entering one to exit ther other
//
[SelectionBase]
public class PortalController : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
    private const string k_teleportNodeName = "TeleportNode";
    /// <summary>
    /// Half-width of the accepted entry cone, measured from straight against the portal's forward.
    /// </summary>
    private const float k_validHalfAngleDegrees = 80f;

    [Tooltip("The destination portal")]
    public PortalController m_destinationPortal = null;

    /// <summary>
    /// Shared by all portals; counts instances that have started and not yet been destroyed.
    /// </summary>
    private static int s_instanceCount = 0;
    private Transform m_teleportNodeTransform;
    private Transform m_portalTransform;
    private readonly float k_speedThreshold = 1f;

    /// <summary>
    /// Bodies this portal has just delivered; each blocks one TryTeleport and is then removed.
    /// </summary>
    private HashSet<Rigidbody> m_incomingObjects = new HashSet<Rigidbody>();

    protected sealed override void OnRoomAwake()
    {
        m_portalTransform = transform;
        m_teleportNodeTransform = m_portalTransform.FindChild(k_teleportNodeName);
    }

    protected sealed override void OnRoomStart()
    {
        if (s_instanceCount == 0)
        {
            AppSingleton<AudioSystem>.GetInstance().Play("PortalIdle");
        }
        ++s_instanceCount;
    }

    protected sealed override void OnObjectDestroy()
    {
        if (--s_instanceCount == 0 && AppSingleton<AudioSystem>.GetInstance() != null)
        {
            AppSingleton<AudioSystem>.GetInstance().Stop("PortalIdle", 0.2f);
        }
    }

    private void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        // Trigger colliders and aim line travellers are skipped; travellers go through
        // OnAimLineTravellerCollision instead.
        if(in_collider.isTrigger || AimLineTraveller.IsGameObjectAimLineTravelling(in_collider.gameObject))
        {
            return;
        }
        Rigidbody rigidBody = in_collider.attachedRigidbody;
        if(rigidBody != null)
        {
            TryTeleport(rigidBody, rigidBody.velocity);
        }
    }

    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        Rigidbody rigidBody = in_traveller.gameObject.GetComponent<Rigidbody>();
        if (rigidBody != null)
        {
            TryTeleport(rigidBody, in_data.GetImpactVelocity().normalized);
        }
    }

    private bool TryTeleport(Rigidbody in_rigidBody, Vector3 in_impactDirection)
    {
        if (m_destinationPortal != null)
        {
            Rigidbody objectToTeleport = in_rigidBody;
            // The first contact after an arrival only clears the mark, so the object is not
            // bounced back.
            if (m_incomingObjects.Contains(objectToTeleport))
            {
                m_incomingObjects.Remove(objectToTeleport);
            }
            else
            {
                Vector3 normalizedImpactDirection = in_impactDirection.normalized;
                normalizedImpactDirection.y = 0f;

                Vector3 normalizedPortalForward = m_portalTransform.forward.normalized;
                normalizedPortalForward.y = 0f;
                
                float dotResult = Vector3.Dot(normalizedImpactDirection, normalizedPortalForward);

                const float k_maxValidHalfAngle = 180f + k_validHalfAngleDegrees;
                const float k_minValidHalfAngle = 180f - k_validHalfAngleDegrees;

                // Acos returns 0 to 180, so in effect only the lower bound applies: a head-on
                // entry against forward gives 180 and passes, a grazing 90 fails.
                float angleBetween = Mathf.Abs(Mathf.Acos(dotResult)) * Mathf.Rad2Deg;

                if (angleBetween > k_minValidHalfAngle && angleBetween < k_maxValidHalfAngle)
                {
                    // Vector3.Angle is unsigned; the sign is set negative when the impact points
                    // against the portal's right.
                    float angleFromForward            = Vector3.Angle(m_portalTransform.forward, in_impactDirection);
                    float dotPosRightWithImpactDir    = Vector3.Dot(m_portalTransform.right, in_impactDirection);

                    if (dotPosRightWithImpactDir < 0f)
                    {
                        angleFromForward *= -1f;
                    }

                    // Speed comes from the body's current velocity, since a traveller's impact
                    // direction was normalised.
                    m_destinationPortal.ReceiveObject(objectToTeleport, objectToTeleport.velocity, angleFromForward);
                    AppSingleton<AudioSystem>.GetInstance().Play("PortalEntry");
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Ends the aim line at the portal and reports the collision as handled.
    /// </summary>
    public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        out_new.m_terminus = AimLine.TerminusType.BREAK;
        return true;
    }

    public bool CollisionShouldCreateAimLineInteractionHistory()
    {
        return false;
    }

    /// <summary>
    /// Speed is floored at k_speedThreshold, so 0.3 becomes 1. The body is placed at the teleport
    /// node, offset along forward by half its collider's bounds depth, then aimed and launched.
    /// </summary>
    public void ReceiveObject(Rigidbody in_objectToTeleport, Vector3 in_velocity, float in_angleFromForward)
    {
        if (in_objectToTeleport != null)
        {
            float magnitude = in_velocity.magnitude;

            if(magnitude < k_speedThreshold)
            {
                magnitude = k_speedThreshold;
            }

            // Change position first before we rotate it, so it will rotate around its corner instead of the centre
            in_objectToTeleport.transform.position = m_teleportNodeTransform.position;

            Collider collider = in_objectToTeleport.GetComponent<Collider>();
            if(collider != null)
            {
                // Give a bit of space between the object and portal before teleporting, to further encourage it to fly our rather than re-enter the collider.
                // Collider size cannot be zero for this to work.
                in_objectToTeleport.transform.position += m_portalTransform.forward * (collider.bounds.size.z * 0.5f);
            }

            // The exit is -forward turned by the entry angle about world up; an entry angle of 30
            // turns it 30 degrees.
            Vector3 dir                             = (Quaternion.AngleAxis(in_angleFromForward, Vector3.up) * (-m_portalTransform.forward)).normalized;
            in_objectToTeleport.transform.forward   = dir.normalized;
            in_objectToTeleport.velocity            = dir * magnitude;
            // Marks the arrival so this portal's trigger ignores the body once.
            m_incomingObjects.Add(in_objectToTeleport);
        }
    }

}
