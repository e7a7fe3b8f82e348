using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(AimLineRenderer))]
[RequireComponent(typeof(AimLine))]
public class Cannon : RoomBehaviour
{
    public enum CannonState
    {
        UNINITIALIZED,
        READY,
        AIMING
    }

    public enum RotationDirection
    {
        LEFT,
        RIGHT,
        NONE
    }

    private float m_swingRotation;
    private CannonState m_state = CannonState.UNINITIALIZED;
    private Cannonball m_loadedCannonball;
    private List<Cannonball> m_closeCannonballs = new List<Cannonball>();
    private Transform m_previousParent;
    private AimLine m_aimLine;
    private AimLineRenderer m_aimLineRenderer;
    private AimLineGenerator.ExtentParameters m_markerExtentParameters;
    private AimLineGenerator.ExtentParameters m_visualExtentParameters;

    // Inspector variables
    // - Parts
    [Header("- Parts (Designers don't touch this!)")]
    [Tooltip("Designers don't touch this!")]
    public GameObject m_pivot;
    [Tooltip("Designers don't touch this!")]
    public GameObject m_barrel;
    [Tooltip("Designers don't touch this!")]
    public GameObject m_cannonballAttachmentNode;

    // - General
    [Range(-90, 90)]
    [Tooltip("The initial swing rotation of the cannnon")]
    public float m_initialSwingRotation;
    [Tooltip("Initial direction of rotation")]
    public RotationDirection m_rotationDirection;
    [Range(1f, 50f)]
    [Tooltip("Speed at which bird will move when launched from cannon.")]
    public float m_launchSpeed;

    // - Swing
    [Header("- Swing")]
    [Range(-90, 0)]
    [Tooltip("Degrees after which we reverse swing, negative for left of start direction")]
    public int m_swingDegreesMin = -30;
    [Tooltip("Degrees after which we reverse swing")]
    [Range(0, 90)]
    public int m_swingDegreesMax = 30;
    [Tooltip("Degrees per second we swing back and forth")]
    [Range(1, 200)]
    public float m_swingSpeed = 30;
    [Range(0, 90)]
    [Tooltip("Angle from the ground at which the cannon's barrel will point.")]
    public float m_pitchAngle = 45;

    // - Testing
    [Header("- Testing")]
    [Tooltip("Show a test aimline in the editor")]
    public bool m_showTestAimLine;
    [Tooltip("Where in cannon's range of oscillation to show current test aimline")]
    [Range(-1, 1)]
    public float m_testOscillation;
    [Tooltip("Radius of cannonball to calculate test aimline with")]
    [Range(0.01f, 1f)]
    public float m_testCannonballRadius = 0.25f;

    protected override sealed void OnRoomAwake()
    {
        m_aimLine = GetComponent<AimLine>();
        m_aimLineRenderer = GetComponent<AimLineRenderer>();
    }

    protected override sealed void OnRoomStart()
    {
        ChangeState(CannonState.READY);
        ClampInitialSwingRotation();
        m_swingRotation = m_initialSwingRotation;
        UpdateModelForRotate();
    }

    public void CancelShootingForLevelEnd()
    {
        m_loadedCannonball = null;
        m_state = CannonState.READY;
        AppSingleton<AudioSystem>.GetInstance().Stop("CannonMovement");
    }

    private void UpdateSwing()
    {
        if (m_rotationDirection == RotationDirection.LEFT)
        {
            m_pivot.transform.Rotate(0, -m_swingSpeed * Time.getDeltaTime(Time.Channel.GAME_NONDEFERRABLE), 0, Space.Self);
            m_swingRotation -= m_swingSpeed * Time.getDeltaTime(Time.Channel.GAME_NONDEFERRABLE);

            if (m_swingRotation < m_swingDegreesMin) //crossed the min swing line, turn around
            {
                m_swingRotation = m_swingDegreesMin;
                m_rotationDirection = RotationDirection.RIGHT;
                AppSingleton<AudioSystem>.GetInstance().Play("CannonChangeDirection");
            }

            UpdateModelForRotate();
        }
        else if (m_rotationDirection == RotationDirection.RIGHT)
        {
            m_pivot.transform.Rotate(0, m_swingSpeed * Time.getDeltaTime(Time.Channel.GAME_NONDEFERRABLE), 0, Space.Self);
            m_swingRotation += m_swingSpeed * Time.getDeltaTime(Time.Channel.GAME_NONDEFERRABLE);

            if (m_swingRotation > m_swingDegreesMax)    //crossed the max swing line, turn around
            {
                m_swingRotation = m_swingDegreesMax;
                m_rotationDirection = RotationDirection.LEFT;
                AppSingleton<AudioSystem>.GetInstance().Play("CannonChangeDirection");
            }

            UpdateModelForRotate();
        }
    }

#if UNITY_EDITOR
    private void Update()
    {
        if (m_showTestAimLine)
        {
            UpdateAimLineForEditor();
        }
    }
#endif

    protected override sealed void OnRoomUpdate()
    {
        switch (m_state)
        {
            case CannonState.AIMING:
                UpdateSwing();
                UpdateModelForPitch();
                UpdateAimLineForCannonball();
                m_loadedCannonball.transform.localPosition = Vector3.zero;
                m_loadedCannonball.transform.localRotation = Quaternion.identity;
                break;
        }
    }

    private void ChangeState(CannonState in_state)
    {
        if (in_state != m_state)
        {
            switch (m_state)
            {
                case CannonState.AIMING:
                    AppSingleton<AudioSystem>.GetInstance().Stop("CannonMovement");
                    m_aimLineRenderer.SetRevealed(false);
                    m_aimLineRenderer.SetRendering(false);
                    break;
            }

            m_state = in_state;

            switch(m_state)
            {
                case CannonState.AIMING:
                    m_markerExtentParameters = SceneSingleton<AimingSystem>.GetInstance().GetAimlineMarkerExtentParameters();
                    m_visualExtentParameters = SceneSingleton<AimingSystem>.GetInstance().GetAimlineVisualExtentParameters();

                    UpdateAimLineForCannonball();
                    m_aimLineRenderer.Init(m_aimLine, m_loadedCannonball.gameObject, m_visualExtentParameters, m_markerExtentParameters);
                    m_aimLineRenderer.SetRevealed(true);
                    m_aimLineRenderer.SetRendering(true);
                    SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<InLaunchableState>.GetInstance());
                    AppSingleton<AudioSystem>.GetInstance().Play("CannonMovement");
                    break;
            }
        }
    }

    private void ClampInitialSwingRotation()
    {
        m_initialSwingRotation = Mathf.Clamp(m_initialSwingRotation, m_swingDegreesMin, m_swingDegreesMax);
    }

    private void UpdateModelForRotate()
    {
        //rotate the base by m_swingRotationAngle while making sure the initial rotation and the swing axes are normalized
        var fromBeakZtoBeakY = Quaternion.AngleAxis(-90, Vector3.right);
        var swing = Quaternion.AngleAxis(m_swingRotation, Vector3.forward);
        m_pivot.transform.localRotation = fromBeakZtoBeakY * swing;
    }

    private void UpdateModelForPitch()
    {
        m_barrel.transform.localRotation = Quaternion.AngleAxis(m_pitchAngle, Vector3.right);
    }

    private Vector3 GetFiringVelocityVector()
    {
        return m_barrel.transform.forward * m_launchSpeed;
    }

    private void UpdateAimLineForCannonball()
    {
        AimLineGenerator.GenerateAimLineForObject(m_loadedCannonball.gameObject, GetFiringVelocityVector(), true, m_markerExtentParameters, m_aimLine);
    }

    private void UpdateAimLineForEditor()
    {
        AimLineGenerator.GenerateAimLine(new AimLineGenerator.GenerationParameters
        {
            m_objectPosition = m_cannonballAttachmentNode.transform.position,
            m_objectRadius = m_testCannonballRadius,
            m_startAirborne = true,
            m_startVelocity = GetFiringVelocityVector(),
            m_maxSpeed = 100,
            m_extent = new AimLineGenerator.ExtentParameters(20, 10, AimLineGenerator.k_defaultMaxBounces)
        }, m_aimLine);
    }

    public void OnCannonballEntersNearTrigger(Cannonball in_cannonball)
    {
        if (!m_closeCannonballs.Contains(in_cannonball))
        {
            m_closeCannonballs.Add(in_cannonball);
        }
    }

    public void OnCannonballTouchesActivationTrigger(Cannonball in_cannonball)
    {
        if (m_loadedCannonball != null)
        {
            return;
        }

        switch (m_state)
        {
            case CannonState.READY:
                AppSingleton<AudioSystem>.GetInstance().Play("CannonEntry");

                m_loadedCannonball = in_cannonball;
                m_previousParent = m_loadedCannonball.transform.parent;
                m_loadedCannonball.NotifyLoaded();

                m_loadedCannonball.transform.SetParent(m_cannonballAttachmentNode.transform);
                m_loadedCannonball.transform.localPosition = Vector3.zero;
                m_loadedCannonball.transform.localRotation = Quaternion.identity;
                ChangeState(CannonState.AIMING);
                SceneSingleton<InLaunchableState>.GetInstance().OnLaunch += OnCannonFireTriggered;
                break;
            default:
                LogUtils.WarningLog("Cannon wasn't in preferred state for cannonball loading");
                break;
        }
    }

    public void OnCannonballExitsNearTrigger(Cannonball in_cannonball)
    {
        if (m_closeCannonballs.Contains(in_cannonball))
        {
            m_closeCannonballs.Remove(in_cannonball);
        }
    }

    private bool AreAnyCloseCannonballsHeadingTowardsCannon()
    {
        //remove destroyed ones
        for (int i = m_closeCannonballs.Count - 1; i >= 0; i--)
        {
            if (m_closeCannonballs[i] == null)
            {
                m_closeCannonballs.RemoveAt(i);
            }
        }

        foreach (var cannonball in m_closeCannonballs)
        {
            var cannonballPhysics = cannonball.GetComponent<Rigidbody>();
            if (cannonballPhysics != null)
            {
                //if it isn't moving at all, it is not heading towards the cannon
                Vector3 cannonballVelocity = cannonballPhysics.velocity;
                if (cannonballVelocity.sqrMagnitude == 0)
                {
                    continue;
                }
                cannonballVelocity.y = 0;
                cannonballVelocity.Normalize();

                //if it's moving away from the cannon, disregard it
                Vector3 cannonballToCannonVector = transform.position - cannonball.transform.position;
                cannonballToCannonVector.y = 0;
                cannonballToCannonVector.Normalize();

                float cosineSimilarity = Vector3.Dot(cannonballVelocity, cannonballToCannonVector);

                //the cannonVector and the velocity vector are less than 90 degrees from each other
                // (cos(x) > 0 for abs(x) < 90 degrees)
                if (cosineSimilarity > 0)
                {
                    return true; //the cannonball is moving towards the cannon
                }
            }
        }

        return false; //none of the cannonballs are moving towards me
    }

    public void OnCannonFireTriggered()
    {
        bool fired = FireCannonball();
        if (fired)
        {
            SceneSingleton<InLaunchableState>.GetInstance().OnLaunch -= OnCannonFireTriggered;
            AppSingleton<AudioSystem>.GetInstance().Play("CannonFire");
            ChangeState(CannonState.READY);
        }
    }

    private bool FireCannonball()
    {
        switch (m_state)
        {
            case CannonState.AIMING:
                if (m_loadedCannonball != null)
                {
                    GameObject cannonballObject = m_loadedCannonball.gameObject;
                    cannonballObject.transform.SetParent(m_previousParent);
                    cannonballObject.transform.up = Vector3.up; //align it to the previous parent
                    var aimLineTraveller = m_loadedCannonball.gameObject.GetComponent<AimLineTraveller>();
                    aimLineTraveller.SetAimLine(m_aimLine);
                    aimLineTraveller.StartTravelling();
                    m_loadedCannonball.NotifyLaunched();
                    m_loadedCannonball = null;
                    return true;
                }
                break;
        }
        return false;
    }
}
