/*
 * Rotates the object's local transform around an axis relative to the rotation it starts with,
 * either continuously or swinging between two angle limits, optionally pausing by time, at angle
 * steps or at each reversal. Frames reach RoomUpdate from Unity's Update, or from the occupying
 * room's update event once OnRoomStart finds a room system. By default the angle advances each
 * frame from the signed speed. When the room becomes active and the settings call for easing or
 * angle-based pauses, a DOTween tween instead drives m_rotation from one target to the next.
 * UpdatePausing, UpdateDirection and the tween's completion share m_pauseState and m_pauseTimer to
 * switch between moving and paused phases.
 */
#pragma warning disable 1591

using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class LocalRotator : MonoBehaviour
{
    private const float k_rotationWrapValue = 720f;

    [Tooltip("Rotation speed. (Degrees per second)")]
    public float m_rotateSpeed = 30f;

    [Tooltip("Initial direction of rotation")]
    public RotationDirection m_rotationDirection;

    [Tooltip("Rotate Around Axis")]
    public Vector3 m_rotateAxis = Vector3.up;

    [Tooltip("Does the object swing back and forth?")]
    public bool m_swings;

    [Tooltip("Time channel")]
    public Time.Channel m_timeChannel = Time.Channel.GAME;

    [Tooltip("Degrees after which we reverse swing, negative for left of start direction")]
    public int m_swingDegreesMin = -30;

    [Tooltip("Degrees after which we reverse swing")]
    public int m_swingDegreesMax = 30;

    [Tooltip("Does the object pause periodically")]
    public bool m_pauses;

    [Tooltip("What type of pausing behaviour do we employ")]
    public PauseType m_pauseBehaviour;

    [Tooltip("Time between pauses (seconds)")]
    public float m_movingTime;

    [Tooltip("Pause at every x degrees")]
    public float m_pauseAngle;

    [Tooltip("Offest pause angles by x degrees")]
    public float m_pauseAngleOffset;

    [Tooltip("Time to pause (seconds)")]
    public float m_pausedTime;

    [Tooltip("Does the object pause when the rotation direction changes?")]
    public bool m_pausesOnChangeOfDirection;

    [Tooltip("Initial pause state")]
    public PausedState m_pauseState = PausedState.UNPAUSED;

    [Tooltip("Easing type to use")]
    public Ease m_easeType = Ease.Linear;

    [Tooltip("Does the object ease in to movement")]
    public bool m_ease;

    /// <summary>
    /// Current angle in degrees from the start rotation, applied about m_rotateAxis; per-frame
    /// wrapping keeps it inside the open range -720 to 720.
    /// </summary>
    private float m_rotation;
    private Quaternion m_startRotationQuaternion;
    /// <summary>
    /// Elapsed time in the current paused phase or, for time-based pausing, the current moving
    /// phase; reset to zero at each switch.
    /// </summary>
    private float m_pauseTimer;
    /// <summary>
    /// Signed speed: the magnitude of m_rotateSpeed, negative while turning LEFT and negated at
    /// each swing reversal.
    /// </summary>
    private float m_modifiedRotarySpeed;
    /// <summary>
    /// Assigned only when the room becomes active; until then UpdateRotation advances the angle
    /// itself.
    /// </summary>
    private bool m_tweenBased;
    /// <summary>
    /// True once a room update system drives RoomUpdate, so Update stops calling it and the object
    /// isn't rotated twice per frame.
    /// </summary>
    private bool m_roomBased;
    private Tweener m_tween;

    private void Start()
    {
        this.Init();
    }

    private void Update()
    {
        // In the editor nothing is animated; calling Init every frame recaptures the current local
        // rotation as the start and resets the angle.
        if (!Application.isPlaying)
        {
            this.Init();
        }
        else if (!m_roomBased)
        {
            RoomUpdate();
        }
    }

    private void Init()
    {
        // Later rotations are applied on top of this, so the transform's rotation at Init is angle
        // zero.
        m_startRotationQuaternion = transform.localRotation;
        ClampInitialSwingRotation();

        if (m_tween != null)
        {
            // Killing without completing skips OnComplete, which would otherwise chain another
            // tween or set a pause.
            m_tween.Kill(false);
        }

        ClampInitialRotationSpeed();
        m_rotation = 0;
        m_pauseTimer = 0;
    }

    public void OnRoomStart()
    {
        SubscribeToRoomUpdate();
    }

    private void SubscribeToRoomUpdate()
    {
        RoomSystemManager roomSystemManager = SceneSingleton<RoomSystemManager>.GetInstance();
        if (roomSystemManager != null)
        {
            Maybe<RoomUpdateSystem> roomUpdateSystem = roomSystemManager.GetOccupyingRoomSystem<RoomUpdateSystem>(gameObject);
            if (roomUpdateSystem.HasValue())
            {
                m_roomBased = true;
                // From here on room updates replace Unity's Update, and the activation event picks
                // tween or per-frame mode.
                roomUpdateSystem.GetValue().OnRoomUpdate += RoomUpdate;
                roomUpdateSystem.GetValue().OnRoomNowActive += InitiateTweenBasedRotation;
            }
        }
    }

    private void OnDestroy()
    {
        if (m_tween != null)
        {
            m_tween.Kill(false);
        }

        UnsubscribeFromRoomUpdate();
    }

    void UnsubscribeFromRoomUpdate()
    {
        RoomSystemManager roomSystemManager = SceneSingleton<RoomSystemManager>.GetInstance();
        if (roomSystemManager != null)
        {
            Maybe<RoomUpdateSystem> roomUpdateSystem = roomSystemManager.GetOccupyingRoomSystem<RoomUpdateSystem>(gameObject);
            if (roomUpdateSystem.HasValue())
            {
                roomUpdateSystem.GetValue().OnRoomUpdate -= RoomUpdate;
            }
        }
    }
    
    private void ClampInitialSwingRotation()
    {
        if (m_swings)
        {
            m_rotation = Mathf.Clamp(m_rotation, m_swingDegreesMin, m_swingDegreesMax);
        }
    }

    private void ClampInitialRotationSpeed()
    {
        m_modifiedRotarySpeed = Mathf.Abs(m_rotateSpeed);
        if (m_rotationDirection == RotationDirection.LEFT)
        {
            m_modifiedRotarySpeed *= -1;
        }
    }

    private void InitiateTweenBasedRotation()
    {
        // The mode is fixed from the settings at activation time; the handler then removes itself
        // so this runs once.
        m_tweenBased = ShouldBeTweenBased();
        StartRotationTween();
        
        RoomSystemManager roomSystemManager = SceneSingleton<RoomSystemManager>.GetInstance();
        if (roomSystemManager != null)
        {
            roomSystemManager.GetOccupyingRoomSystem<RoomUpdateSystem>(gameObject).GetValue().OnRoomNowActive -=
                InitiateTweenBasedRotation;
        }
    }

    private void RoomUpdate()
    {
        UpdatePausing();

        // Rotation and reversal checks are skipped only while paused with some form of pausing
        // enabled.
        if ((!m_pausesOnChangeOfDirection && !m_pauses) || m_pauseState != PausedState.PAUSED)
        {
            UpdateRotation();
            UpdateDirection();
        }
    }

    private void UpdatePausing()
    {
        if (m_pausesOnChangeOfDirection || m_pauses)
        {
            if (m_pauseState == PausedState.PAUSED)
            {
                // Once the pause has lasted m_pausedTime, motion resumes and, in tween mode, the
                // next step starts from the current angle.
                if (m_pauseTimer >= m_pausedTime)
                {
                    // restart
                    m_pauseTimer = 0;
                    m_pauseState = PausedState.UNPAUSED;
                    if (m_tweenBased)
                    {
                        StartRotationTween();
                    }
                }

                m_pauseTimer += Time.getDeltaTime(m_timeChannel);
            }
        }

        // Only time-based pausing ends a moving phase here; angle-based pauses come from tween
        // completion and reversal pauses from UpdateDirection.
        if (!m_pauses || m_pauseState != PausedState.UNPAUSED)
        {
            return;
        }

        // For example, with m_movingTime 2 the object moves about two seconds, then rests for
        // m_pausedTime, the shared timer restarting at zero each time.
        if (m_pauseBehaviour == PauseType.TIME_BASED)
        {
            // time based pausing
            if (m_pauseTimer >= m_movingTime)
            {
                m_pauseTimer = 0;
                m_pauseState = PausedState.PAUSED;
            }

            m_pauseTimer += Time.getDeltaTime(m_timeChannel);
        }
    }

    private void UpdateRotation()
    {
        if (!m_tweenBased)
        {
            m_rotation += m_modifiedRotarySpeed * Time.getDeltaTime(m_timeChannel);
            // C#'s % keeps the sign, so 700 plus 30 gives 730 % 720 = 10; 720 degrees is two full
            // turns, so the wrap makes no visible jump.
            m_rotation %= k_rotationWrapValue;
        }

        // In tween mode the tween's setter changes m_rotation, and this only applies it.
        transform.localRotation = m_startRotationQuaternion * Quaternion.AngleAxis(m_rotation, m_rotateAxis);
    }

    private void StartRotationTween()
    {
        if (!m_tweenBased)
        {
            return;
        }

        // Reversing first, if a swing limit has been reached, makes the target below use the new
        // direction.
        UpdateDirection();
        m_rotation %= 720;

        // Target is the next multiple of m_pauseAngle in the direction of travel, plus the offset.
        // For example, with angle 90, rotation 100 and positive speed, the target is 90 * (1 + 1)
        // + offset = 180 + offset.
        // With no pause angle the target is one full turn on, which a swing clamps to its limit.
        float targetRotation = m_pauseAngle != 0f
            ? m_pauseAngle * (Mathf.Floor(m_rotation / m_pauseAngle) + (m_modifiedRotarySpeed < 0 ? -1 : 1)) + m_pauseAngleOffset
            : m_rotation + (m_modifiedRotarySpeed < 0 ? -360f : 360f);

        if (m_swings)
        {
            targetRotation = Mathf.Clamp(targetRotation, m_swingDegreesMin, m_swingDegreesMax);
        }

        float angle = m_rotation - targetRotation;
        // Steps longer than m_pauseAngle are shortened by it. With angle 90, offset 30 and
        // rotation 100 heading right, target 210 gives angle -110, cut to -20, so the target
        // becomes 120.
        if (Mathf.Abs(angle) > m_pauseAngle)
        {
            float revisedAngle = Mathf.Abs(angle) - m_pauseAngle;
            angle = angle < 0 ? revisedAngle * -1 : revisedAngle;
            targetRotation = m_rotation - angle;
        }
        
        // Duration keeps the average speed at m_rotateSpeed: 20 degrees at 30 per second takes
        // about 0.67 seconds.
        float tweenDuration = Mathf.Abs(angle) / Mathf.Abs(m_rotateSpeed);

        // The true flag makes the tween ignore Unity's time scale, and m_timeChannel plays no part
        // in its speed.
        m_tween = DOTween.To(() => m_rotation, rot => m_rotation = rot, targetRotation, tweenDuration).SetUpdate(UpdateType.Normal, true).OnComplete(() =>
        {
            // With pausing on, UpdatePausing waits m_pausedTime and then starts the next step;
            // without it the next step begins at once.
            if (m_pauses)
            {
                m_pauseState = PausedState.PAUSED;
            }
            else
            {
                StartRotationTween();
            }
        });
        
        if (m_ease)
        {
            m_tween.SetEase(m_easeType);
        }
        else
        {
            m_tween.SetEase(Ease.Linear);
        }
    }

    private void UpdateDirection()
    {
        // Only swings reverse; continuous rotation keeps its sign.
        if (!m_swings)
        {
            return;
        }

        if (m_rotationDirection == RotationDirection.LEFT)
        {
            if (m_rotation <= m_swingDegreesMin)
            {
                m_rotationDirection = RotationDirection.RIGHT;
                m_modifiedRotarySpeed *= -1;
                
                if (m_pausesOnChangeOfDirection)
                {
                    m_pauseState = PausedState.PAUSED;
                }
            }
        }
        else if (m_rotationDirection == RotationDirection.RIGHT)
        {
            if (m_rotation >= m_swingDegreesMax)
            {
                m_rotationDirection = RotationDirection.LEFT;
                m_modifiedRotarySpeed *= -1;
                
                if (m_pausesOnChangeOfDirection)
                {
                    m_pauseState = PausedState.PAUSED;
                }
            }
        }
    }

    public bool ShouldBeTweenBased()
    {
        // Tweens are used when pauses or swings need a non-linear ease, or when pauses fall at
        // angle steps, which need a target angle to stop on.
        return ((m_pauses || m_swings) && m_ease && m_easeType != Ease.Linear && m_easeType != Ease.Unset) || (m_pauses && m_pauseBehaviour == PauseType.ANGLE_BASED);
    }
    
    public void SetRotationSpeed(float in_speed)
    {
        m_rotateSpeed = in_speed;
        // keep sign, but use speed
        m_modifiedRotarySpeed = Mathf.Abs(m_rotateSpeed) * Mathf.Sign(m_modifiedRotarySpeed);
    }

    public enum PauseType
    {
        TIME_BASED,
        ANGLE_BASED,
    }

    public enum PausedState
    {
        PAUSED,
        UNPAUSED,
    }

    public enum RotationDirection
    {
        LEFT,
        RIGHT,
    }
}
