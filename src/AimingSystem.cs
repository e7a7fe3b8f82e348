/*
 * Runs a pull-back aiming session for a launching object. A caller starts it with StartAiming,
 * which subscribes three input callbacks. The touch start, drag and release handlers project
 * screen positions onto the world zero plane and turn them into a target position opposite the
 * pull. Each frame Update eases a smoothed target toward the raw one, builds a launch velocity,
 * regenerates the aim line, plays movement sounds from the launcher's yaw change and reports to
 * the caller's update delegate. On release the session either succeeds, with a final line built
 * from the actual extents or corrected to a guide, or is cancelled; then input is unsubscribed and
 * the release delegate and OnAimingFinished fire. An optional guide line, chosen by ID from
 * registered AimLineGuide objects, shows the intended shot and colours the player's line by
 * whether it adheres.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AimingSystem : SceneSingleton<AimingSystem>
{
    /// <summary>
    /// Carries a guide ID for ExecuteCommand: an empty string clears the active guide, and any
    /// other value selects the guide with that ID.
    /// </summary>
    public class Command
    {
        public string GuideToShow;
    }

    /// <summary>
    /// Signature for the start and update callbacks; AimingSystem passes its own aim line and the
    /// world distance from the current raw target to the launching object.
    /// </summary>
    public delegate void AimDelegate(AimLine aimLine, float in_distance);
    /// <summary>
    /// Release callback signature; when the result is SUCCEEDED the aim line has already been
    /// regenerated for the launch.
    /// </summary>
    public delegate void AimReleaseDelegate(AimingResult in_result, AimLine aimLine, float in_distance);
    
    public enum AimingResult 
    {
        SUCCEEDED,
        CANCELLED
    }
    
    public enum AimingType 
    {
        FULL_POWER,
        VARIABLE_POWER
    }
    
    /// <summary>
    /// One drag sample: the screen-space movement since the previous drag event and the unscaled
    /// time at which it was recorded.
    /// </summary>
    private class DragHistory 
    {
        public Vector2 m_delta;
        public float m_time;

        public DragHistory(Vector2 in_delta, float in_time) 
        {
            m_delta = in_delta;
            m_time = in_time;
        }
    }
    
    // Maximum number of drag samples kept for the drag velocity estimate.
    const int k_maxSamplesInDragVelocityEstimate = 20;

    // Disables aiming in a small region of the screen to prevent any noise at its edge.
    const float k_screenEdgeDeadZoneWidthFraction = 0.05f;

    // Time window in seconds used to predict the next drag delta.
    const float k_predictionWindowSize = 0.2f;

    // Time above which we do not consider the past drag positions for a prediction.
    // This is useful if the player e.g. drags the finger somewhere and then hesitates for a while before releasing it.
    //
    const float k_dragDeltaTimeThreshold = 0.5f;
    
    /// <summary>
    /// Magnitude of the velocity handed to the generator for the guide line, whose direction points
    /// horizontally at the guide object.
    /// </summary>
    const float k_guideAimLineGenerationSpeed = 20;
    const float k_guideAdherenceDotThreshold = 0.995f;

    // The default length of the aimline.
    const float k_normalAimlineLength = 6.0f;

    const float k_quasiInfiniteAimlineLength = 1000.0f; // Should be more than the distance between the wall and the launch ground.
    const float k_quasiInfiniteAimlineTime = 10.0f; // Beyond just long enough to reach the wall.

    /// <summary>
    /// Pull distance in world units from the first touch at which VARIABLE_POWER reaches full
    /// launch speed.
    /// </summary>
    const float k_maxTouchDist = 5.0f;
    /// <summary>
    /// World-space radius around the first touch inside which the aim counts as dead: the line is
    /// hidden and a release there is cancelled.
    /// </summary>
    const float k_deadZoneRadius = 1.0f;

    /// <summary>
    /// Seconds after input subscription over which the Update easing factor ramps up; Update shows
    /// the resulting numbers.
    /// </summary>
    const float k_aimingSmoothingTime = 0.05f;

    const string k_aimlineGeneratorResourcePath = "Aimline/AimLineGenerator";
    const string k_aimLineGuideGameObject = "Guide";

    /// <summary>
    /// Audio ID played when the touch leaves the dead zone and the line is revealed; it defaults to
    /// the value held in m_aimExtendAudio.
    /// </summary>
    public string AimlineExtendAudioID
    {
        get { return m_aimExtendAudio; }
        set { m_aimExtendAudio = value; }
    }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public event System.Action OnAimingStarted = () => {};
    public event Action<AimingResult> OnAimingFinished = (AimingResult a) => {};

    AimDelegate m_startAimDelegate;
    AimDelegate m_updateAimDelegate;
    AimReleaseDelegate m_releaseAimDelegate;
    
    /// <summary>
    /// Only the most recent delegate passed to AddAimlineEventListener is kept here, and OnRelease
    /// removes just that one from the aim line.
    /// </summary>
    AimLine.EventChangedDelegate m_aimlineEventCallback;

    /// <summary>
    /// Used for the actual line when SetDefaultAimlineExtents asks for extended actual extents, and
    /// by CorrectAimLine when the guide wants the full travel.
    /// </summary>
    AimLineGenerator.ExtentParameters m_extendedExtentParams = new AimLineGenerator.ExtentParameters(k_quasiInfiniteAimlineLength,
                                                                                                k_quasiInfiniteAimlineTime,
                                                                                                100);

    string m_aimExtendAudio = "AimlineExtend";
    /// <summary>
    /// Serves both as a yaw threshold in degrees in Update and as a time offset in seconds in
    /// PredictNextDragDelta.
    /// </summary>
    const float k_minMovementThreshold = 0.1f;
    /// <summary>
    /// Yaw change from the previous Update while outside the dead zone; compared with the new
    /// change to start or stop the AimMove sound.
    /// </summary>
    float m_previousMovement;
    /// <summary>
    /// Signed yaw change in degrees of the launching transform during the last Update; zeroed when
    /// below the threshold or when not aiming.
    /// </summary>
    float m_currentRotation;
    /// <summary>
    /// The launching transform's yaw at the previous Update.
    /// </summary>
    float m_cacheAngle;

    /// <summary>
    /// Full cone in degrees around the launcher's forward axis within which a drag produces a
    /// target; the default of 360 allows nearly any direction.
    /// </summary>
    float m_maxAngle;
    
    Transform m_launchingTransform;

    /// <summary>
    /// realtimeSinceStartup at input subscription; it drives the easing factor in Update.
    /// </summary>
    private float m_aimingStartTime;

    /// <summary>
    /// Smoothed target that Update moves toward m_currTargetPos each frame; the launch direction is
    /// derived from it, not from the raw target.
    /// </summary>
    Vector3 m_prevTargetPos;
    /// <summary>
    /// Raw target from the latest drag, and the point from which the delegate distances are
    /// measured.
    /// </summary>
    Vector3 m_currTargetPos;
    /// <summary>
    /// World position of the touch that began the drag; the dead zone, launch speed and target
    /// direction are all measured from it.
    /// </summary>
    Vector3 m_firstTouchPos;
    
    float m_maxLaunchSpeed;
    float m_currentLaunchSpeed;
    Vector3 m_launchVelocity;

    /// <summary>
    /// World position of the latest touch on the zero plane.
    /// </summary>
    Vector3 m_worldtouchPos;
    
    /// <summary>
    /// True while the touch is within the world dead zone around the first touch or in the screen
    /// edge band; it hides the line and silences movement sounds.
    /// </summary>
    bool m_touchInDeadZone;

    /// <summary>
    /// True from StartAiming until release or CancelAiming.
    /// </summary>
    bool m_aimingSessionActive;
    /// <summary>
    /// True from the touch start until release, pause or cancel; Update and OnAimReleased act only
    /// while it is set.
    /// </summary>
    bool m_isActivelyAiming;

    /// <summary>
    /// Records whether the extend sound has played, so the extend and retract sounds alternate
    /// instead of repeating every frame.
    /// </summary>
    bool m_isAimlineExtrended = false;

    /// <summary>
    /// Input registration for the current session; it is null when nothing is subscribed, which
    /// CancelAiming uses as its guard.
    /// </summary>
    InputSubscribers.Desc m_inputSubscriberDesc;

    float m_maxLineDistance;
    int m_maxLineBounces;
    AimingType m_aimingType;

    /// <summary>
    /// Extents for the drawn line, for the per-frame line built while dragging (Update passes the
    /// marker set), and for the line generated at release.
    /// </summary>
    AimLineGenerator.ExtentParameters m_visualExtentParams;
    AimLineGenerator.ExtentParameters m_markerExtentParams;
    AimLineGenerator.ExtentParameters m_actualExtentParams;

    AimLine m_aimLine;
    AimLineRenderer m_renderer;

    /// <summary>
    /// Guide currently selected by ID, or null.
    /// </summary>
    AimLineGuide m_activeGuide = null;

    /// <summary>
    /// Set to true only by EnableGuideAimLine, which requires an active guide.
    /// </summary>
    bool m_guideEnabled;
    /// <summary>
    /// Whether the latest generated guide line has an event whose target is the guide object.
    /// </summary>
    bool m_guideTouchesTarget;
    /// <summary>
    /// Result of the last adherence check; a release is cancelled when a guide is enabled and this
    /// is false.
    /// </summary>
    bool m_aimingAdheresToGuide;

    /// <summary>
    /// Keeps the guide visible between touches; a successful release clears it.
    /// </summary>
    bool m_showGuideWhenNotActivelyAiming;

    AimLine m_guideAimLine;
    AimLineRenderer m_guideRenderer;
    AimLineGenerator.ExtentParameters m_guideExtentParams;
    AimLineVisualStyle m_guideVisualStyle;

    List<AimLineGuide> m_allGuides = new List<AimLineGuide>();

    bool m_AimingDisabledByCutscene = false;
    bool m_isAimMoveSoundPlaying = false;

    FingerSystem m_fingerSystem;

    /// <summary>
    /// Recent drag samples, oldest first, capped at k_maxSamplesInDragVelocityEstimate.
    /// </summary>
    List<DragHistory> m_dragHistory = new List<DragHistory>();

    /// <summary>
    /// Screen position and unscaled time of the previous drag event, used for the next delta and
    /// for the half-second gap test.
    /// </summary>
    Vector2 m_lastDragPosition = Vector2.zero;
    float m_lastDragTime = 0.0f;

    /// <summary>
    /// Requires a child object named by k_aimLineGuideGameObject that carries the guide's AimLine,
    /// AimLineRenderer and AimLineVisualStyle. The guide extents get a lead-out of zero until
    /// EnableGuideAimLine copies the guide's own values.
    /// </summary>
    public override void OnAwake()
    {
        m_renderer = GetComponent<AimLineRenderer>();
        m_aimLine = GetComponent<AimLine>();

        m_renderer = GetComponent<AimLineRenderer>();

        Transform guideTransform = transform.Find(k_aimLineGuideGameObject);
        m_guideAimLine = guideTransform.GetComponent<AimLine>();
        m_guideRenderer = guideTransform.GetComponent<AimLineRenderer>();
        m_guideVisualStyle = guideTransform.GetComponent<AimLineVisualStyle>();
        // Starts with normal-length visual and marker extents, with the actual extents set from
        // the marker extents.
        SetDefaultAimlineExtents(false, false);
        m_guideExtentParams = new AimLineGenerator.ExtentParameters(k_quasiInfiniteAimlineLength, k_quasiInfiniteAimlineTime, 1);
        m_guideExtentParams.m_maxBounceLeadOutDistance = 0.0f;
    }

    /// <summary>
    /// FingerSystem is looked up here rather than in OnAwake; EnableGuideTutorialFinger uses it
    /// without a null check, so that call must not run before Start.
    /// </summary>
    void Start()
    {
        m_fingerSystem = SceneSingleton<FingerSystem>.GetInstance();
    }

    public Transform GetLookAtTransform() 
    {
        return m_renderer.GetLookAtTransform();
    }

    /// <summary>
    /// Subscribes the delegate to the player's aim line and remembers it so that OnRelease can
    /// unsubscribe it.
    /// </summary>
    public void AddAimlineEventListener(AimLine.EventChangedDelegate in_delegate)
    {
        m_aimlineEventCallback = in_delegate;
        m_aimLine.OnEventChanged += in_delegate;
    }

    public void SetVisualAimlineExtentParameters(AimLineGenerator.ExtentParameters in_extents)
    {
        m_visualExtentParams = in_extents;
    }

    public void SetMarkerAimlineExtentParameters(AimLineGenerator.ExtentParameters in_extents)
    {
        m_markerExtentParams = in_extents;
    }

    public void SetActualAimlineExtentParameters(AimLineGenerator.ExtentParameters in_extents)
    {
        m_actualExtentParams = in_extents;
    }

    public AimLineGenerator.ExtentParameters GetAimlineVisualExtentParameters()
    {
        return m_visualExtentParams;
    }

    public AimLineGenerator.ExtentParameters GetAimlineMarkerExtentParameters()
    {
        return m_markerExtentParams;
    }

    public AimLineGenerator.ExtentParameters GetAimlineActualExtentParameters()
    {
        return m_actualExtentParams;
    }

    /// <summary>
    /// Visual extents always get the normal length. Marker extents get either the normal or the
    /// quasi-infinite length, and the actual extents take either the shared extended set or the
    /// marker extents just built.
    /// </summary>
    public void SetDefaultAimlineExtents(bool in_extendedMarkers, bool in_extendedActual = false)
    {
        m_visualExtentParams = new AimLineGenerator.ExtentParameters(k_normalAimlineLength,
                                                                     k_quasiInfiniteAimlineTime,
                                                                     1);
        m_markerExtentParams = in_extendedMarkers ? 
                               new AimLineGenerator.ExtentParameters(k_quasiInfiniteAimlineLength,
                                                                     k_quasiInfiniteAimlineTime,
                                                                     1) :
                               new AimLineGenerator.ExtentParameters(k_normalAimlineLength,
                                                                     k_quasiInfiniteAimlineTime,
                                                                     1);

        m_actualExtentParams = (in_extendedActual) ? m_extendedExtentParams : m_markerExtentParams;
    } 

	/// <summary>
	/// Begins a session: it records the launcher, speed, cone and callbacks, clears old drag
	/// samples and subscribes input. Nothing is drawn until the first touch arrives through
	/// OnAimStart or OnAimDragged.
	/// </summary>
	public void StartAiming(InputSubscribers.Desc in_inputSubscriberDesc, Transform in_launchingTransform, AimDelegate in_startDelegate, AimDelegate in_updateDelegate, AimReleaseDelegate in_releaseDelegate, float in_maxLaunchSpeed, float in_colliderRadius, AimingType in_aimingType, float in_maxAngle = 360)
	{
        m_aimingSessionActive = true;
        m_isActivelyAiming = false;

        ClearDragHistory();

        m_launchingTransform = in_launchingTransform;
        m_maxLaunchSpeed = in_maxLaunchSpeed;
        m_maxAngle = in_maxAngle;

        m_aimingType = in_aimingType;

        m_startAimDelegate = in_startDelegate;
        m_releaseAimDelegate = in_releaseDelegate;
        m_updateAimDelegate = in_updateDelegate;
        m_inputSubscriberDesc = in_inputSubscriberDesc;

        EnableInput(in_inputSubscriberDesc, true);
	}

    /// <summary>
    /// Ends a session without a result: neither the release delegate nor OnAimingFinished is
    /// called. It has no effect when no input is subscribed, for example when called twice or after
    /// a release.
    /// </summary>
    public void CancelAiming()
    {
        if(m_inputSubscriberDesc != null)
        {
            EnableInput(m_inputSubscriberDesc, false);
            m_renderer.SetRendering(false);
            m_inputSubscriberDesc = null;
            if (m_guideEnabled)
            {
                DisableGuideAimLine();
            }

            m_isActivelyAiming = false;
            m_aimingSessionActive = false;
        }
    }

    /// <summary>
    /// Stops drawing and active aiming but keeps the input subscription, so the next drag event
    /// restarts aiming through OnAimStart.
    /// </summary>
    public void PauseAiming() 
    {
        m_renderer.SetRendering(false);
        if (m_guideEnabled)
        {
            DisableGuideAimLine();
        }

        m_isActivelyAiming = false;
    }

    /// <summary>
    /// Turns rendering back on but leaves active aiming off; Update does not regenerate the line
    /// until a new touch arrives.
    /// </summary>
    public void ResumeAiming()
    {
        m_renderer.SetRendering(true);
        m_isActivelyAiming = false;
    }

    /// <summary>
    /// Does nothing at all when no InputSystem instance exists. Unsubscribing also drops the
    /// release and update delegates, so OnAimReleased must copy the release delegate before calling
    /// this.
    /// </summary>
    void EnableInput(InputSubscribers.Desc in_inputSubscriberDesc, bool in_enabled)
    {
        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            if (in_enabled)
            {
                SceneSingleton<InputSystem>.GetInstance().Subscribe(in_inputSubscriberDesc,
                                                                    OnAimStart,
                                                                    OnAimDragged,
                                                                    OnAimReleased);

                // The easing in Update is timed from here, that is from subscription, not from the
                // touch.
                m_aimingStartTime = Time.realtimeSinceStartup;
            }
            else
            {
                SceneSingleton<InputSystem>.GetInstance().Unsubscribe(in_inputSubscriberDesc);
                m_releaseAimDelegate = null;
                m_updateAimDelegate = null;
            }
        }
    }

    /// <summary>
    /// Re-anchors the drag at the current touch; it runs while a cutscene disables aiming, so no
    /// pull distance builds up.
    /// </summary>
    void ResetFirstTouch(Vector2 in_inputPos)
    {
        m_worldtouchPos = m_firstTouchPos = CalculateWorldTouchPosition(in_inputPos);
        m_prevTargetPos = CalculateTarget(m_firstTouchPos);
        SceneSingleton<AimingDragIndicator>.GetInstance().ResetFirstTouch( m_worldtouchPos );
    }

    public void SetAimingDisabledByCutscene(bool in_disabled)
    {
        m_AimingDisabledByCutscene = in_disabled;
    }

    /// <summary>
    /// The OnAimDragged call runs after m_isActivelyAiming is set, so it computes the target, dead
    /// zone and speed instead of calling back here; the start delegate then sees that fresh target.
    /// The renderer is initialised with the visual and actual extents, and any pending dialogue is
    /// skipped.
    /// </summary>
    void OnAimStart(Vector2 in_inputPos)
    {
        m_worldtouchPos = m_firstTouchPos = CalculateWorldTouchPosition(in_inputPos);
        m_prevTargetPos = CalculateTarget(m_firstTouchPos);

        m_isActivelyAiming = true;

        SceneSingleton<AimingDragIndicator>.GetInstance().OnAimingStarted( m_worldtouchPos );

        OnAimDragged(in_inputPos);

        DisableGuideTutorialFinger();
        if (m_activeGuide != null)
        {
            EnableGuideAimLine();
        }

        if (m_startAimDelegate != null)
        {
            m_startAimDelegate(m_aimLine, Vector3.Distance(m_currTargetPos, m_launchingTransform.position));
        }

        m_renderer.Init(m_aimLine, m_launchingTransform.gameObject, m_visualExtentParams, m_actualExtentParams);

        AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();
        audioSystem.Play("AimStart", 0.0f);

        SceneSingleton<DialogueSystem>.GetInstance().SkipDialogue();

        OnAimingStarted();
    }

    void OnAimDragged(Vector2 in_inputPos)
    {
        if (!m_isActivelyAiming)
        {
            // This is here so that OnAimDragged can be called as OnAimStart as a form of
            // swallow tap to start the aiming but only after we check the m_isActivelyAiming flag.
            OnAimStart(in_inputPos);
            return;
        }

        // While a cutscene disables aiming, every drag re-anchors the first touch, so the dead
        // zone test passes and the VARIABLE_POWER speed stays at zero.
        if ( m_AimingDisabledByCutscene )
        {
            ResetFirstTouch( in_inputPos );
        }

        // Screen-space delta since the previous drag event; on the first drag of a session
        // m_lastDragPosition still holds the last position from the previous session.
        Vector2 currentDragDelta = in_inputPos - m_lastDragPosition;

        float currentTime = Time.unscaledTime;
        float timeSinceLastDrag = currentTime - m_lastDragTime;

        SceneSingleton< AimingDragIndicator >.GetInstance().OnAimingUpdated( m_worldtouchPos );

        // A gap of more than half a second starts a fresh history, so a hesitation does not mix
        // old and new drag speeds.
        if (timeSinceLastDrag <= k_dragDeltaTimeThreshold)
        {
            AddDragHistory(currentDragDelta);
        }
        else
        {
            ClearDragHistory();
        }

        m_lastDragPosition = in_inputPos;
        m_lastDragTime = currentTime;

        // Example: with the first touch at (0,0,0) and a drag to (0,0,-3), the drag direction is
        // (0,0,3), giving a target three units from the launcher along +z, provided that direction
        // lies inside the angle cone.
        m_worldtouchPos = CalculateWorldTouchPosition(in_inputPos);
        m_currTargetPos = CalculateTarget(m_worldtouchPos);
        m_touchInDeadZone = IsTargetInDeadZone(m_worldtouchPos) || IsTouchInScreenEdgeDeadZone(in_inputPos);

        // FULL_POWER and any other type ignore the pull distance; VARIABLE_POWER ramps speed with
        // it.
        switch(m_aimingType)
        {
            case AimingType.FULL_POWER:
            {
                m_currentLaunchSpeed = m_maxLaunchSpeed;
                break;
            }
            case AimingType.VARIABLE_POWER:
            {
                m_currentLaunchSpeed = CalculateLaunchSpeed(m_worldtouchPos);
                break;
            }
            default:
            {
                m_currentLaunchSpeed = m_maxLaunchSpeed;
                break;
            }
        }
    }

    void Update()
    {
        if (m_isActivelyAiming)
        {
            // Example of the easing factor: at zero elapsed time sin(-0.785) gives about 0.146.
            // From 0.05 seconds on, the clamped value 1 gives sin(1/π - π/4), which is
            // sin(-0.467), or about 0.275, so each later frame moves the smoothed target roughly
            // 27% of the remaining gap.
            float normailizedTimeElapsed = (Time.realtimeSinceStartup - m_aimingStartTime) / k_aimingSmoothingTime;
            normailizedTimeElapsed = Mathf.Min(normailizedTimeElapsed, 1.0f);
            normailizedTimeElapsed = Mathf.Sin(normailizedTimeElapsed / Mathf.PI - (0.25f * Mathf.PI)) * 0.5f + 0.5f;

            m_prevTargetPos = (m_currTargetPos - m_prevTargetPos) * normailizedTimeElapsed + m_prevTargetPos;
            m_launchVelocity = m_currentLaunchSpeed * CalculateNormalizedLaunchDirection(m_prevTargetPos);
            // The yaw is wrapped so the change takes the short way round: from 350 to 10 degrees
            // the raw difference is -340, which becomes +20.
            float angle = m_launchingTransform.eulerAngles.y;
            float difference = angle - m_cacheAngle;
            if(Mathf.Abs(difference) > 180)
            {
                if(difference > 0)
                {
                    difference -= 360;
                }
                else
                {
                    difference += 360;
                }
            }

            m_currentRotation = difference;

            // Leaving the dead zone plays the extend sound once; entering it plays the retract
            // sound once and stops the movement sound.
            if (!m_touchInDeadZone)
            {
                if (!m_isAimlineExtrended)
                {
                    AppSingleton<AudioSystem>.GetInstance().Play(AimlineExtendAudioID, 0);
                    m_isAimlineExtrended = true;
                }

                // AimMove starts on the frame the yaw change rises from below 0.1 degrees to at
                // least 0.1, and stops on the frame it falls back below.
                if (Mathf.Abs(m_previousMovement) < k_minMovementThreshold && Mathf.Abs(difference) >= k_minMovementThreshold)
                {
                    if (!m_isAimMoveSoundPlaying)
                    {
                        AppSingleton<AudioSystem>.GetInstance().Play("AimMove", 0);
                        m_isAimMoveSoundPlaying = true;
                    }
                }
                else if (Mathf.Abs(m_previousMovement) >= k_minMovementThreshold && Mathf.Abs(difference) < k_minMovementThreshold)
                {
                    AppSingleton<AudioSystem>.GetInstance().Stop("AimMove", 0);
                    m_isAimMoveSoundPlaying = false;
                }

                m_previousMovement = difference;
            }
            else
            {
                m_previousMovement = 0;
                AppSingleton<AudioSystem>.GetInstance().Stop("AimMove", 0);
                m_isAimMoveSoundPlaying = false;
                if (m_isAimlineExtrended)
                {
                    AppSingleton<AudioSystem>.GetInstance().Play("AimlineRetract", 0);
                    m_isAimlineExtrended = false;
                }

            }
            if (Mathf.Abs(difference) < k_minMovementThreshold)
            {
                m_currentRotation = 0;
            }

            m_cacheAngle = angle;

            // The per-frame line uses the marker extents; the actual extents are used only at
            // release.
            UpdateAimLine(m_markerExtentParams);

            // m_guideEnabled is set only while a guide is active, so m_activeGuide is non-null
            // when the adherence check runs.
            if (m_guideEnabled)
            {
                UpdateAimLineGuideAdherence();
            }

            if (m_updateAimDelegate != null)
            {
                m_updateAimDelegate(m_aimLine, Vector3.Distance(m_currTargetPos, m_launchingTransform.position));
            }

            m_renderer.SetRendering(true);
        }
        else
        {
            // When not aiming we aren't rotating.
            m_currentRotation = 0;
            m_previousMovement = 0f;
            AppSingleton<AudioSystem>.GetInstance().Stop("AimMove", 0);
            m_isAimMoveSoundPlaying = false;
        }

        // Runs whether or not aiming is active.
        if (m_aimLine != null)
        {
            m_aimLine.DebugVisualise();
        }
    }

    void OnAimReleased(Vector2 in_inputPos)
    {
        if (!m_isActivelyAiming)
        {
            return;
        }

        // The flags are cleared before any callback runs, so callbacks see the session as
        // finished.
        m_renderer.SetRendering(false);
        m_isActivelyAiming = false;
        m_aimingSessionActive = false;
        
        SceneSingleton< AimingDragIndicator >.GetInstance().OnAimingFinished();

        m_worldtouchPos = CalculateWorldTouchPosition(in_inputPos);
        // Moves the touch point to the launcher's height before the dead-zone test.
        m_worldtouchPos = m_worldtouchPos - new Vector3(0, m_worldtouchPos.y - m_launchingTransform.position.y, 0);
        AimingResult result = AimingResult.SUCCEEDED;
        // A release is cancelled when a cutscene disables aiming, when the touch is within one
        // world unit of the first touch, when it lies in the screen edge band, or when an enabled
        // guide is not being followed.
        if(m_AimingDisabledByCutscene || IsTargetInDeadZone(m_worldtouchPos) || IsTouchInScreenEdgeDeadZone(in_inputPos) || (m_activeGuide != null && m_guideEnabled && !m_aimingAdheresToGuide ))
        {
            result = AimingResult.CANCELLED;

            // On a cancelled release the guide stays visible only if
            // ShowGuideWhenNotActivelyAiming was requested.
            if (!m_showGuideWhenNotActivelyAiming && m_guideEnabled)
            {
                DisableGuideAimLine();
                DisableGuideTutorialFinger();
            }

            if (m_isAimlineExtrended)
            {
                AppSingleton<AudioSystem>.GetInstance().Play("AimlineRetract", 0);
                m_isAimlineExtrended = false;
            }

            AppSingleton<AudioSystem>.GetInstance().Play("AimDeselect");
        }
        else
        {
            // With a correcting guide, the launch line is rebuilt along the guide's direction at
            // the player's speed; otherwise the player's own velocity is regenerated with the
            // actual extents.
            if (m_activeGuide != null && m_guideEnabled && m_activeGuide.m_correctPlayerAimlineBeforeLaunch)
            {
                CorrectAimLine();
            }
            else
            {
                UpdateAimLine(m_actualExtentParams);
            }

            // A successful release clears the request to show the guide between touches and hides
            // both the guide and the finger.
            m_showGuideWhenNotActivelyAiming = false;
            DisableGuideAimLine();
            DisableGuideTutorialFinger();
        }

        // Copied first because EnableInput(false) clears m_releaseAimDelegate.
        AimReleaseDelegate aimReleaseDelegate = m_releaseAimDelegate;
        EnableInput(m_inputSubscriberDesc, false);
        m_inputSubscriberDesc = null;

        if (aimReleaseDelegate != null)
        {
            // The distance uses m_currTargetPos from the last drag, not the position of the
            // release touch.
            aimReleaseDelegate(result, m_aimLine, Vector3.Distance(m_currTargetPos, m_launchingTransform.position));
        }

        OnAimingFinished( result );
    }

    /// <summary>
    /// Regenerates the player's aim line into m_aimLine from the current launch velocity, and
    /// reveals it only outside the dead zone.
    /// </summary>
    void UpdateAimLine(AimLineGenerator.ExtentParameters in_extents)
    {
        AimLineGenerator.GenerateAimLineForObject(m_launchingTransform.gameObject,
                                                  m_launchVelocity,
                                                  false, 
                                                  in_extents, 
                                                  m_aimLine);
            
        m_renderer.SetRevealed(!m_touchInDeadZone);
    }

    /// <summary>
    /// Replaces m_launchVelocity, so the release delegate receives a line that starts along the
    /// guide's direction while keeping the player's chosen speed. The reveal state is not changed
    /// here.
    /// </summary>
    void CorrectAimLine()
    {
        // Use the guide's direction and the current launch speed to determine the velocity
        m_launchVelocity = m_currentLaunchSpeed * m_guideAimLine.GetInitialVelocity().normalized;
        AimLineGenerator.GenerateAimLineForObject(m_launchingTransform.gameObject,
                                                  m_launchVelocity,
                                                  false, 
                                                  m_activeGuide.m_useAimlineForFullTravel ? m_extendedExtentParams : m_actualExtentParams, 
                                                  m_aimLine);
    }

    /// <summary>
    /// Example: with a max speed of 10, a pull of 2.5 units gives 2.5/5 = 0.5 and a speed of 5;
    /// pulls of 5 units or more give 10, and no pull gives zero.
    /// </summary>
    float CalculateLaunchSpeed(Vector3 in_targetPos)
    {
        float distanceFromFirstTouch = Vector3.Distance(m_firstTouchPos, in_targetPos); 
        float touchPercentage = distanceFromFirstTouch / k_maxTouchDist;
        float launchSpeed = Mathf.Min(m_maxLaunchSpeed, touchPercentage * m_maxLaunchSpeed);

        return launchSpeed;
    }

    /// <summary>
    /// The comparison is strict, so a touch exactly one unit away is outside the dead zone.
    /// </summary>
    bool IsTargetInDeadZone(Vector3 in_targetPos)
    {
        float distanceFromFirstTouch = Vector3.Distance(m_firstTouchPos, in_targetPos);
        if (distanceFromFirstTouch < k_deadZoneRadius)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The target lies opposite the pull, offset from the launcher by the vector from the current
    /// touch back to the first touch, and that offset is capped at m_maxLaunchSpeed in length. If
    /// the drag is outside half of m_maxAngle from forward, the launcher's own position is
    /// returned, which CalculateNormalizedLaunchDirection turns into the forward direction.
    /// </summary>
    Vector3 CalculateTarget(Vector3 in_targetPos)
    {
        Vector3 launchPos = m_launchingTransform.position;
        Vector3 heroC = m_launchingTransform.forward;

        // Fire towards heroC
        // We need vector from touch pos to target
        Vector3 dragDirection = m_firstTouchPos - in_targetPos;

        // The angle between directions
         Vector3 normalizeDrag = dragDirection.normalized;
         float angle = Vector3.Angle(normalizeDrag, heroC);

        float half = m_maxAngle * 0.5f;

        Vector3 result = launchPos;

        // Example: with m_maxAngle at 90, a drag 50 degrees off forward fails the 45-degree test.
        // With the default 360 the half is 180, and Vector3.Angle never exceeds 180, so only an
        // exactly reversed drag is refused.
        if (angle < half)
        {
            if (dragDirection.magnitude > m_maxLaunchSpeed)
            {
                dragDirection = normalizeDrag * m_maxLaunchSpeed;
            }
            result = launchPos + dragDirection;
        }

        return result;
    }

    /// <summary>
    /// A touch whose ray misses the zero plane maps to the world origin.
    /// </summary>
    Vector3 CalculateWorldTouchPosition(Vector2 in_inputPos)
    {
        return CameraUtils.GetZeroPlaneIntersection(Camera.main, in_inputPos) ?? Vector3.zero;
    }

    /// <summary>
    /// The target is flattened to the launcher's height so the direction is horizontal. When the
    /// target and the launcher coincide, normalized gives the zero vector, its squared length falls
    /// below 0.9, and the launcher's forward direction is used instead.
    /// </summary>
    Vector3 CalculateNormalizedLaunchDirection(Vector3 in_targetPos)
    {
        Vector3 launchPos = m_launchingTransform.position;
        Vector3 targertXZ = in_targetPos - new Vector3(0, (in_targetPos.y - launchPos.y), 0);
        Vector3 launchVelocity = (targertXZ - launchPos);

        Vector3 directionNormalized = launchVelocity.normalized;

        if (directionNormalized.sqrMagnitude < 0.9f)
        {
            return m_launchingTransform.forward;
        }

        return directionNormalized;
    }

    void AddDragHistory(Vector2 in_delta)
    {
        m_dragHistory.Add(new DragHistory(in_delta, Time.unscaledTime));

        // If there are too many samples, remove the oldest one to make room for the new one.
        if (m_dragHistory.Count > k_maxSamplesInDragVelocityEstimate)
        {
            // Removing index 0 drops the oldest sample, so with the cap of 20 the list holds the
            // latest 20 deltas.
            m_dragHistory.RemoveAt(0);
        }
    }

    void ClearDragHistory()
    {
        m_dragHistory.Clear();
    }

    /// <summary>
    /// Plain mean of the stored deltas, or zero when the list is empty; for example, deltas of
    /// (4,0) and (2,2) average to (3,1).
    /// </summary>
    Vector2 GetAverageDragHistoryDelta()
    {
        Vector2 result = Vector2.zero;

        if (m_dragHistory.Count > 0)
        {
            // Add all the drag deltas in the drag history together to get an average drag move distance over period time.
            for (int i = 0; i < m_dragHistory.Count; ++i)
            {
                result += m_dragHistory[ i ].m_delta;
            }

            // Divide by the count to get an average.
            result /= m_dragHistory.Count;
        }
        return result;
    }

    // Get the summed drag delta over the given start and end time in seconds.
    Vector2 GetDragHistoryDeltaForTimeWindow(float in_start, float in_end)
    {
        Vector2 result = Vector2.zero;

        //
        // Collect all the deltas in the time window and add them together.
        // Note that the m_dragHistory is stored by insert order, so we iterate through it backwards.
        bool isInTimeRange = false;
        // Samples newer than in_end are skipped. The first sample at or before in_end is counted
        // even if it is older than in_start; older samples are then counted until one is older
        // than in_start, which ends the loop uncounted.
        for (int i = m_dragHistory.Count - 1; i >= 0; --i)
        {
            //
            // First, we find the latest sample in the history that's still in the specified time window,
            // this ignores any 'empty' time between the present to the start of the time window.
            if (!isInTimeRange)
            {
                if (m_dragHistory[ i ].m_time <= in_end)
                {
                    // We are within the time range.
                    isInTimeRange = true;
                }
            }
            // Second, we add the individual deltas until we reach the start of the time window.
            else
            {
                // Have we exceeded the time window? If so we can stop.
                if (m_dragHistory[ i ].m_time < in_start)
                {
                    break;
                }
            }

            // Sum all the drag deltas within the time window.
            if (isInTimeRange)
            {
                result += m_dragHistory[ i ].m_delta;
            }
        }
        return result;
    }

    Vector2 PredictNextDragDelta()
    {
        if (m_dragHistory.Count == 0)
        {
            return Vector2.zero;
        }

        //
        // We predict the drag position delta from the recent drag deltas with a time interval correction to the present
        // to make the directional vector lead the position a bit.
        // 

        // Get the time difference between now and the latest sample.
        float currentTime = Time.unscaledTime;
        float lastTimeStamp = m_dragHistory[ m_dragHistory.Count - 1 ].m_time;
        // Time elapsed since the newest sample, used to scale the prediction up to the present.
        float deltaTime = currentTime - lastTimeStamp;

        // The summed delta over the prediction window ending at the latest sample, and over an earlier window.
        Vector2 velocityDeltaPrevious = GetDragHistoryDeltaForTimeWindow(lastTimeStamp - k_predictionWindowSize, lastTimeStamp);
        // The earlier window runs from 0.3 to 0.1 seconds before the newest sample, reusing the
        // value of k_minMovementThreshold as seconds, and it overlaps the 0.2-second window.
        Vector2 velocityDeltaEarlier = GetDragHistoryDeltaForTimeWindow(lastTimeStamp - 0.3f, lastTimeStamp - k_minMovementThreshold);

        Vector2 deltaVelocityDiff = velocityDeltaPrevious;
        if (velocityDeltaEarlier != Vector2.zero)
        {
            // Add a second derivative term to account for the change in drag speed.
            deltaVelocityDiff += ( velocityDeltaPrevious - velocityDeltaEarlier );
        }

        // Example: a recent sum of (10,0) and an earlier sum of (6,0) give (10,0) + (4,0) =
        // (14,0); with 0.05 seconds since the newest sample this is scaled by 0.25 to (3.5,0).
        Vector2 deltaVelocity = deltaVelocityDiff * (deltaTime / k_predictionWindowSize);
        return deltaVelocity;
    }

    /// <summary>
    /// Extrapolates from the last drag position by the predicted delta and tests the result against
    /// the screen rectangle.
    /// </summary>
    bool HasDragProbablyLeftScreen()
    {
        // Find an extrapolated position using previous drags. If the predicted position is outside the screen, assume the touch has left the screen.
        Vector2 predictedDelta = PredictNextDragDelta();
        Vector2 predictedPositionInScreen = m_lastDragPosition + predictedDelta;

        return IsPointOutsideScreen(predictedPositionInScreen);
    }

    /// <summary>
    /// Width and height are exclusive bounds, so a point at x equal to Screen.width counts as
    /// outside.
    /// </summary>
    bool IsPointOutsideScreen(Vector2 in_pos)
    {
        return  in_pos.x < 0
            || in_pos.x >= Screen.width
            || in_pos.y < 0
            || in_pos.y >= Screen.height;
    }

    bool IsTouchInScreenEdgeDeadZone(Vector2 in_pos)
    {
        // The band width comes from the screen width and is applied to the top and bottom edges
        // too; on a screen 1920 pixels wide it is 96 pixels on every side.
        float deadZoneWidth = k_screenEdgeDeadZoneWidthFraction * Screen.width;

        return in_pos.x < deadZoneWidth
            || in_pos.x >= Screen.width - deadZoneWidth
            || in_pos.y < deadZoneWidth
            || in_pos.y >= Screen.height - deadZoneWidth;
    }

    public float GetCurrentRotation()
    {
        return m_currentRotation;
    }

    /// <summary>
    /// World distance of the current pull on the zero plane, measured from the first touch.
    /// </summary>
    public float GetAimLength()
    {
        return Vector3.Distance(m_firstTouchPos, m_worldtouchPos);
    }

    public bool IsAiming()
    {
        return m_isActivelyAiming;
    }

    public void AddGuideToList(AimLineGuide in_guide)
    {
        m_allGuides.Add(in_guide);
    }

    /// <summary>
    /// If the removed guide is the active one, it is hidden and deselected first, so no enabled
    /// guide refers to a removed object.
    /// </summary>
    public void RemoveGuideFromList(AimLineGuide in_guide)
    {
        if(m_activeGuide == in_guide)
        {
            DisableGuideAimLine();
            RemoveActiveGuide();
        }
        m_allGuides.Remove(in_guide);
    }

    /// <summary>
    /// Searches the list by ID. Selecting the guide that is already active changes nothing but
    /// still returns true. When switching, the guide line is shown again if it was showing, or if
    /// there was no previous guide and a guide was requested between touches.
    /// </summary>
    public bool SetActiveGuide(string in_ID)
    {
        for (int i = 0; i < m_allGuides.Count; ++i)
        {
            if (m_allGuides[i].m_GuideID == in_ID)
            {
                if (m_activeGuide != m_allGuides[i])
                {
                    AimLineGuide oldGuide = m_activeGuide;
                    bool wasGuideEnabled = m_guideEnabled;

                    if (wasGuideEnabled)
                    {
                        DisableGuideAimLine();
                    }

                    m_activeGuide = m_allGuides[i];

                    if (wasGuideEnabled || (oldGuide == null && m_showGuideWhenNotActivelyAiming))
                    {
                        EnableGuideAimLine();
                    }
                }

                return true;
            }
        }
        LogUtils.WarningLog("Couldn't find aimline guide with ID " + in_ID);

        return false;
    }

    /// <summary>
    /// Hides the guide line before dropping the reference, which keeps m_guideEnabled false
    /// whenever m_activeGuide is null.
    /// </summary>
    public void RemoveActiveGuide()
    {
        if (m_activeGuide != null)
        {
            if (m_guideEnabled)
            {
                DisableGuideAimLine();
            }

            m_activeGuide = null;
        }
    }

    /// <summary>
    /// Fails when there is no active guide or before any StartAiming has provided a launcher, and
    /// returns true at once if the guide is already enabled.
    /// </summary>
    public bool EnableGuideAimLine()
    {
        if (m_activeGuide == null)
        {
            return false;
        }

        if (m_launchingTransform == null)
        {
            return false;
        }

        if (m_guideEnabled)
        {
            return true;
        }
        
        m_guideEnabled = true;

        // The guide's bounce count and lead-out are copied on each enable, so changes to the guide
        // take effect the next time it is enabled.
        m_guideExtentParams.m_maxBounces = m_activeGuide.m_numberOfBounces;
        m_guideExtentParams.m_maxBounceLeadOutDistance = m_activeGuide.m_leadOutDistance;


        UpdateGuideAimLine();

        // A guide that requires its line to reach the guide object is refused when the generated
        // line never hits it, and DisableGuideAimLine rolls the flag back.
        if (m_activeGuide.m_useParentForGuideAdherence && !m_guideTouchesTarget)
        {
            DisableGuideAimLine();
            return false;
        }

        // Pip settings are copied from the launcher's visual style if it has one; the diminish
        // radius takes the pip radius.
        AimLineVisualStyle launchingObjVisualStyle = m_launchingTransform.GetComponent<AimLineVisualStyle>();
        if (launchingObjVisualStyle != null)
        {
            m_guideVisualStyle.m_pipSpeed = launchingObjVisualStyle.m_pipSpeed;
            m_guideVisualStyle.m_pipRadius = launchingObjVisualStyle.m_pipRadius;
            m_guideVisualStyle.m_pipDiminishRadius = launchingObjVisualStyle.m_pipRadius;
            m_guideVisualStyle.m_pipSpacing = launchingObjVisualStyle.m_pipSpacing;
        }

        // The guide line uses the same extents for drawing and for the actual line, and its pips
        // start at the player's current pip offset.
        m_guideRenderer.Init(m_guideAimLine, m_launchingTransform.gameObject, m_guideExtentParams, m_guideExtentParams);
        m_guideRenderer.SetRevealed(true);
        m_guideRenderer.SetRendering(true);
        m_guideRenderer.SetCurrentPipOffset(m_renderer.GetCurrentPipOffset());

        UpdateAimLineGuideAdherence();

        return true;
    }

    /// <summary>
    /// Also returns the player's line from GOOD or BAD to NORMAL.
    /// </summary>
    public void DisableGuideAimLine()
    {
        m_guideRenderer.SetRevealed(false);
        m_guideRenderer.SetRendering(false);
        m_renderer.SetVisualType(AimLineRenderer.VisualType.NORMAL);
        m_guideEnabled = false;
    }

    public Vector3 GetActiveGuideTransformPosition()
    {
        if (m_activeGuide != null)
        {
            return m_activeGuide.transform.position;
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Shows the finger only when the guide would also pass the target test in EnableGuideAimLine.
    /// </summary>
    void EnableGuideTutorialFinger()
    {
        if(m_activeGuide == null)
        {
            return;
        }

        if (m_activeGuide.m_useParentForGuideAdherence && !m_guideTouchesTarget)
        {
            DisableGuideTutorialFinger();
            return;
        }

        m_fingerSystem.ShowAimGuide(true, false);
    }

    void DisableGuideTutorialFinger()
    {
        if (m_fingerSystem != null)
        {
            m_fingerSystem.HideAimGuide();
        }
    }

    /// <summary>
    /// The guide line runs horizontally from the launcher toward the guide object at a fixed speed,
    /// and the result records whether that line touches the guide.
    /// </summary>
    void UpdateGuideAimLine()
    {
        Vector3 displacement = m_activeGuide.transform.position - m_launchingTransform.position;
        displacement.y = 0;

        Vector3 aimLineDir = displacement.normalized * k_guideAimLineGenerationSpeed;

        AimLineGenerator.GenerateAimLineForObject(m_launchingTransform.gameObject,
                                                  aimLineDir,
                                                  false,
                                                  m_guideExtentParams,
                                                  m_guideAimLine);

        m_guideTouchesTarget = DoesAimlineTouchActiveGuide(m_guideAimLine);
    }

    /// <summary>
    /// Adherence needs two things: the player's line must touch the guide object when the guide
    /// asks for that, and the two initial velocities must point closely enough together. Example: a
    /// threshold of 0.95 accepts angles up to about 18 degrees, since cos 18° is about 0.951.
    /// </summary>
    void UpdateAimLineGuideAdherence()
    {
        m_aimingAdheresToGuide = true;
            
        // Check if the aimline touches the right object
        bool aimingTouchesTarget = true;
        bool aimingFlickedInTheRightAngle = false;
        if (m_activeGuide.m_useParentForGuideAdherence)
        {
            aimingTouchesTarget = DoesAimlineTouchActiveGuide(m_aimLine);
        }

        // Check if the player flicks in the right angle
        float dotProd = Vector3.Dot(m_aimLine.GetInitialVelocity().normalized, m_guideAimLine.GetInitialVelocity().normalized);
        aimingFlickedInTheRightAngle = dotProd >= m_activeGuide.m_minimumDotProductForGuideAdherence;

        m_aimingAdheresToGuide = aimingTouchesTarget && aimingFlickedInTheRightAngle;

        // The player's line is drawn as GOOD while it adheres and BAD otherwise.
        // DisableGuideAimLine sets it back to NORMAL.
        m_renderer.SetVisualType(m_aimingAdheresToGuide ? AimLineRenderer.VisualType.GOOD : AimLineRenderer.VisualType.BAD );
    }

    /// <summary>
    /// Scans every event on the given line for one whose target is the guide's game object.
    /// </summary>
    bool DoesAimlineTouchActiveGuide(AimLine in_aimline)
    {
        // Calculate for events
        int eventCount = in_aimline.GetEventCount();
        for (int eventIter = 0; eventIter < eventCount; ++eventIter)
        {
            AimLine.AimLineEvent theEvent = in_aimline.GetEventAtIndex(eventIter);
            if (theEvent.m_target == m_activeGuide.gameObject)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Shows the guide and tutorial finger between touches when a guide is active; otherwise it
    /// only records the request, which SetActiveGuide honours when a guide is later chosen.
    /// </summary>
    public void ShowGuideWhenNotActivelyAiming()
    {
        m_showGuideWhenNotActivelyAiming = true;
        if (m_activeGuide != null)
        {
            EnableGuideAimLine();
            EnableGuideTutorialFinger();
        }
    }

    /// <summary>
    /// A null GuideToShow throws on the Length check; an empty string clears the guide.
    /// </summary>
    public void ExecuteCommand(Command in_command)
    {
        if (in_command.GuideToShow.Length == 0)
        {
            RemoveActiveGuide();
        }
        else
        {
            SetActiveGuide(in_command.GuideToShow);
        }
    }

    public void ResetCommands()
    {
        RemoveActiveGuide();
    }

    /// <summary>
    /// Skipped when no listener was ever added or the aim line component was not found.
    /// </summary>
    public override void OnRelease()
    {
        if(m_aimlineEventCallback != null && m_aimLine != null)
        {
            m_aimLine.OnEventChanged -= m_aimlineEventCallback;
        }
    }
}
