/*
 * Catches a Swingball that is moving toward the pole, arriving either through a physics trigger or
 * an aim-line traveller hit. It pins the ball at the pole's center, spins it about the vertical
 * axis until the launch event fires, then sends it off along its facing direction. OnLoaded
 * records the spin direction and derives speed limits from the ball's SpeedData. OnRoomUpdate
 * eases the spin and release speeds down over m_slowDownTime. OnFireTriggered restores the ball's
 * parent and collider, sets its velocity and clears the loaded references, so only one ball is
 * held at a time while an aim arrow follows its facing.
 */
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class Swingpole : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
    [Header("Exit Speed")]
    [Range(0, 300)]
    [Tooltip("Determines the MAX spin and launch speed on the pole")]
    public float m_maxExitSpeedPercent;
    [Range(0, 300)]
    [Tooltip("Determines the MIN spin and launch speed on the pole")]
    public float m_minExitSpeedPercent;

    [Header("Spin Speed")]
    [Range(0, 300)]
    [Tooltip("Percentage of the birds max speed that determines the MAX spin speed on the pole")]
    public float m_maxSpinSpeedPercent;

    [Range(0, 300)]
    [Tooltip("Percentage of the birds max speed that determines the MIN spin speed on the pole")]
    public float m_minSpinSpeedPercent;

    [Tooltip("Time taken for swinging object to decelerate to the min speed from the max speed")]
    public float m_slowDownTime = 5.0f;


    /// <summary>
    /// The radius used for speed conversion is the larger of the two constants, so it is currently
    /// 1.0.
    /// </summary>
    private const float k_visualRotateRadius = 0.5f;
    private const float k_minRotateRadius = 1.0f;

    /// <summary>
    /// Degrees per second about the pole; recomputed every frame while a ball is loaded.
    /// </summary>
    private float m_swingballPerimeterTurnSpeed = 0.0f;
    private float m_swingballReleaseSpeed = 0.0f;

    private Swingball m_loadedSwingball = null;
    private Rigidbody m_loadedSwingballBody = null;
    private Transform m_loadedSwingballTransform = null;
    /// <summary>
    /// +1 or -1, chosen once on entry and multiplied into each frame's angle so the spin keeps its
    /// sense for the whole swing.
    /// </summary>
    private float m_rotationDirection = 1.0f;
    private Transform m_transform = null;
    private float m_maxExitSpeed = 0.0f;
    private float m_minExitSpeed = 0.0f;

    private float m_maxRotationSpeed = 0.0f;
    private float m_minRotationSpeed = 0.0f;

    private float m_swingTimer = 0.0f;

    /// <summary>
    /// Holds the ball's original sphere-collider center, which is zeroed while it spins and put
    /// back on launch.
    /// </summary>
    private Vector3 m_cacheSphereColliderPosition = Vector3.zero;

    /// <summary>
    /// World position the ball is snapped back to each frame, so the spin never drifts it off the
    /// pole.
    /// </summary>
    private Vector3 m_swingPosition = Vector3.zero;

    HealthController m_healthController = null;

    AimArrowController m_aimArrowController = null;

    GameObject m_aimArrow = null;

    /// <summary>
    /// Parent the ball had before loading; it is restored on launch or cancel.
    /// </summary>
    Transform m_oldParent;
    readonly Vector3 k_AimArrowScale = new Vector3(0.7f, 1f, 0.7f);

    protected sealed override void OnRoomStart()
    {
        m_transform = transform;
        m_healthController = GetComponent<HealthController>();

        // The arrow is created once and kept hidden until a ball is loaded.
        CreateAimArrow();
        HideAimArrow();
    }

    void CreateAimArrow()
    {
        var go = AssetBundleLoaderSystem.LoadResource<GameObject>("Aimline/AimLineArrow", ".prefab");
        m_aimArrow = Object.Instantiate(go);
        m_aimArrow.transform.SetParent(this.gameObject.transform);
        m_aimArrow.transform.localPosition = Vector3.zero;
        m_aimArrow.transform.localScale = k_AimArrowScale;
    }

    private void OnTriggerEnter(Collider in_collider)
    {
        // Collisions in rooms other than the active one are ignored.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        // Objects travelling along an aim line are handled by OnAimLineTravellerCollision instead,
        // so only free physics bodies take this path, and only if they have an attached rigidbody
        // to supply a velocity.
        if (AimLineTraveller.IsGameObjectAimLineTravelling(in_collider.gameObject) == false)
        {
            Rigidbody velocityBody = in_collider.attachedRigidbody;
            if (velocityBody != null)
            {
                TryStartSwinging(in_collider.gameObject, velocityBody.velocity); // Physics based
            }
        }
    }

    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        TryStartSwinging(in_traveller.gameObject, in_data.GetImpactVelocity()); // aim line based
    }

    void TryStartSwinging(GameObject in_swinger, Vector3 in_velocity)
    {
        // Only one ball can be held, so later arrivals pass by while the pole is occupied.
        if (m_loadedSwingball != null)
        {
            return;
        }

        BirdController birdController = in_swinger.GetComponent<BirdController>();
        if (birdController != null)
        {
            // Birds in their stuck state cannot be caught.
            if (birdController.IsInStuckState())
            {
                return;
            }
        }

        Swingball swingball = in_swinger.GetComponent<Swingball>();
        if (swingball == null || !swingball.enabled)
        {
            return;
        }

        // The entry test uses only horizontal components. With the pole at the origin, a ball at
        // (-2,0,0) moving (1,0,0) gives a dot of 2 and is caught, while the same ball moving
        // (-1,0,0) gives -2 and is rejected. A ball moving tangentially gives 0 and is also
        // rejected.
        Vector3 tocenter = (this.transform.position - in_swinger.transform.position);
        tocenter.y = 0;
        Vector3 vel = in_velocity.normalized;
        vel.y = 0;

        float dot = Vector3.Dot(tocenter, vel);
        if (dot <= 0)
        {
            return;
        }

        OnLoaded(swingball);
    }

    /// IAimLineCollision
    public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        // Marking the terminus as BREAK ends the predicted aim line at the pole.
        out_new.m_terminus = AimLine.TerminusType.BREAK;
        return true;
    }

    public bool CollisionShouldCreateAimLineInteractionHistory()
    {
        return false;
    }

    private void OnLoaded(Swingball in_swingball)
    {
        AppSingleton<AudioSystem>.GetInstance().Play("SpinPoleGrab");
        AppSingleton<AudioSystem>.GetInstance().Play("SpinPoleSpin");

        m_swingTimer = 0.0f;

        m_oldParent = in_swingball.transform.parent;
        // Parenting to the pole makes the ball move with it; the previous parent is stored just
        // before so it can be restored.
        in_swingball.transform.SetParent(transform);
        // These references must be set before CalculateEntrySpinDirection, which reads the body's
        // velocity and the transform's position.
        m_loadedSwingballBody = in_swingball.GetComponent<Rigidbody>();
        m_loadedSwingball = in_swingball;
        m_loadedSwingballTransform = in_swingball.transform;
        m_loadedSwingball.NotifyLoaded();

        ShowAimArrow();

        // Make sure the rotation direction is persistent through the swing
        m_rotationDirection = CalculateEntrySpinDirection(in_swingball);
        float desiredAngle = ((m_rotationDirection > 0) ? 0 : 180);

        //move swinging objects collider sphere back to center of transform
        m_cacheSphereColliderPosition = m_loadedSwingballTransform.GetComponent<SphereCollider>().center;
        // Centering the collider keeps the ball's collision shape on its own origin while it spins
        // in place.
        m_loadedSwingballTransform.GetComponent<SphereCollider>().center = Vector3.zero;

        // Move the position up to the center of the swing-ball.
        Vector3 pos = m_transform.position;
        SkinnedMeshRenderer meshrenderer = m_loadedSwingball.GetComponentInChildren<SkinnedMeshRenderer>();
        // Raises the hold point by half the ball's skinned mesh height so the ball sits centered
        // on the pole, not sunk into its base. A SkinnedMeshRenderer is required in the ball's
        // children.
        pos.y += meshrenderer.bounds.extents.y;
        m_swingPosition = m_loadedSwingballTransform.position = pos;

        // Rotate the swingball to the desired angle such that it is facing the direction of travel. 
        m_loadedSwingballTransform.RotateAround(m_loadedSwingballTransform.position, m_transform.forward, desiredAngle);
        m_loadedSwingballTransform.up = Vector3.up;

        // Rotational speed calculation...
        m_aimArrow.transform.forward = m_loadedSwingballTransform.forward;
        Vector3 ballVelocity = m_loadedSwingballBody.velocity;
        float linearSpeed = ballVelocity.magnitude;
        float radius = Mathf.Max(k_visualRotateRadius, k_minRotateRadius);
        SpeedData speeddata = in_swingball.GetComponent<SpeedData>();
        float maxSpeed = speeddata.GetMaxSpeed();
        // Converts the spin limits to degrees per second at radius 1. For example, a max speed of
        // 10 at 100 percent gives 10 * 360 / (2π) ≈ 573 deg/s.
        m_maxRotationSpeed = LinearToAngularSpeed(maxSpeed * 0.01f * m_maxSpinSpeedPercent, radius);
        m_minRotationSpeed = LinearToAngularSpeed(maxSpeed * 0.01f * m_minSpinSpeedPercent, radius);

        m_maxExitSpeed = maxSpeed * 0.01f * m_maxExitSpeedPercent;
        m_minExitSpeed = maxSpeed * 0.01f * m_minExitSpeedPercent;

        m_swingballPerimeterTurnSpeed = LinearToAngularSpeed(linearSpeed, radius);
        // The entry speed is converted the same way and kept within the min/max spin range.
        m_swingballPerimeterTurnSpeed = Mathf.Clamp(m_swingballPerimeterTurnSpeed, m_minRotationSpeed, m_maxRotationSpeed);

        // Begin tracking launch-fire events...
        SceneSingleton<InLaunchableState>.GetInstance().OnLaunch += OnFireTriggered;
        SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<InLaunchableState>.GetInstance());
    }

    /// <summary>
    /// Distance per second divided by the circumference gives turns per second, times 360 gives
    /// degrees per second.
    /// </summary>
    private float LinearToAngularSpeed(float in_linear, float in_rotationRadius)
    {
        // deg/second - Linear(unity/sec) * (360(deg) / Perimeter(distance))
        return in_linear * (360f / (in_rotationRadius * 2f * Mathf.PI));
    }

    /// <summary>
    /// Inverse of LinearToAngularSpeed; at radius 1, 360 deg/s converts back to 2π ≈ 6.28 units/s.
    /// </summary>
    private float AngularToLinearSpeed(float in_angular, float in_rotationRadius)
    {
        // unity/sec - Angular(deg/sec) / (360(deg) / Perimeter(distance))
        return in_angular / (360f / (in_rotationRadius * 2f * Mathf.PI));
    }

    private float CalculateEntrySpinDirection(Swingball in_swingball)
    {
        Vector3 dir = m_loadedSwingballBody.velocity;
        dir.y = 0;
        Vector3 rel = m_loadedSwingballTransform.position - m_transform.position;
        rel.y = 0;

        // Positive value indicates clockwise;
        // Use of 'y' here is determined by the axis constraints set on both the rigidbody and the pole,
        // which causes the object to stay crunched at the bottom of the cylinder instead of sliding up and around.
        return Vector3.Cross(dir, rel).y > 0 ? -1 : 1;
    }

    protected sealed override void OnRoomUpdate()
    {
        if (m_loadedSwingball == null)
        {
            return;
        }

        var dt = Time.getDeltaTime(Time.Channel.GAME_NONDEFERRABLE);
        m_swingTimer += dt;

        // Both speeds share one progress value: with m_slowDownTime 5 and the timer at 2.5,
        // progress is 0.5, and it is capped at 1 from 5 seconds on.
        m_swingballPerimeterTurnSpeed = EasingUtils.QuadEaseOut(m_maxRotationSpeed, m_minRotationSpeed, Mathf.Min(m_swingTimer / m_slowDownTime, 1f));
        m_swingballReleaseSpeed = EasingUtils.QuadEaseOut(m_maxExitSpeed, m_minExitSpeed, Mathf.Min(m_swingTimer / m_slowDownTime, 1f));

        // Do the rotation of the object about the pole...
        float angle = m_swingballPerimeterTurnSpeed * dt * m_rotationDirection;
        m_loadedSwingballTransform.Rotate(Vector3.up, angle);
        // Re-pinning after the rotation keeps the ball exactly at the hold point.
        m_loadedSwingballTransform.position = m_swingPosition;

        // Update the aim-arrow rotation
        m_aimArrow.transform.RotateAround(transform.position, Vector3.up, angle);
    }

    private void HideAimArrow()
    {
        m_aimArrow.SetActive(false);
    }

    private void ShowAimArrow()
    {
        m_aimArrow.SetActive(true);
    }

    public void CancelAimingForLevelEnd()
    {
        AppSingleton<AudioSystem>.GetInstance().Stop("SpinPoleSpin");
        // Clearing the loaded ball stops the per-frame spin; the launch handler stays subscribed
        // and returns early once nothing is loaded.
        m_loadedSwingball.transform.SetParent(m_oldParent);
        m_loadedSwingball = null;
    }

    private void OnFireTriggered()
    {
        // Returns early if no ball is loaded, for example after CancelAimingForLevelEnd has
        // cleared it.
        if (m_loadedSwingball == null)
        {
            return;
        }

        m_loadedSwingball.transform.SetParent(m_oldParent);

        AppSingleton<AudioSystem>.GetInstance().Stop("SpinPoleSpin");
        AppSingleton<AudioSystem>.GetInstance().Play("SpinPoleRelease");
        // Restores the collider center that was zeroed in OnLoaded.
        m_loadedSwingball.GetComponent<SphereCollider>().center = m_cacheSphereColliderPosition;
        m_loadedSwingball.NotifyLaunched();
        SceneSingleton<InLaunchableState>.GetInstance().OnLaunch -= OnFireTriggered;

        // The ball leaves along its current facing at the eased release speed, which is between
        // the min and max exit speeds depending on how long it spun.
        m_loadedSwingballBody.velocity = m_loadedSwingballTransform.forward * m_swingballReleaseSpeed;
        VelocityChangedEvent eventReceiver = m_loadedSwingball.GetComponent<VelocityChangedEvent>();
        if (eventReceiver != null)
        {
            eventReceiver.NotifyVelocityChanged(m_loadedSwingballBody.velocity);
        }
        // Clearing these lets TryStartSwinging accept the next ball.
        m_loadedSwingball = null;
        m_loadedSwingballBody = null;
        m_loadedSwingballTransform = null;

        if (m_healthController != null)
        {
            // When the pole has a HealthController, each launch costs it one point of health.
            m_healthController.RequestHealthDecrease(1, HealthAffectorInfo.CreateUnknownInfo());
        }

        HideAimArrow();
    }
}
