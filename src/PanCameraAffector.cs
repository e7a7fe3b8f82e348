/*
 * Moves this transform in the X/Z plane while a pointer drag is held in the outer 20% band of the
 * screen. The shared InputSystem feeds pointer events once StartPanning subscribes. Drag events
 * turn the pointer's depth into the band into a stored velocity, and Update applies that velocity
 * each frame using unscaled time. Panning only starts after the pointer has been in the central
 * dead zone during the gesture, so a press that begins on an edge does not move the camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PanCameraAffector : MonoBehaviour
{
    private const float k_panZoneEdgeFraction = 0.2f;

    /// <summary>
    /// True once the current gesture has touched the central area; it gates velocity updates in
    /// OnPointerDragged.
    /// </summary>
    private bool m_hasPointerBeenInDeadZone;
    private Vector3 m_currentPushVelocity;
    private Vector2 m_screenCentre;
    private float m_maxSpeed;
    private float m_minSpeed;
    private bool m_hasPanningStarted;
    private Transform m_transform;

    private void Start()
    {
        m_transform = transform;
    }

    public void StartPanning(float in_minSpeed, float in_maxSpeed)
    {
        if (InputSystem.GetInstance() != null)
        {
            InputSystem.GetInstance().Subscribe(
            InputSubscribers.k_panning,
            OnPointerDown,
            OnPointerDragged,
            OnPointerUp
            );
        }

        m_minSpeed = in_minSpeed;
        m_maxSpeed = in_maxSpeed;
        // The centre is captured here, so a later screen resize is not reflected until
        // StartPanning is called again.
        m_screenCentre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        m_hasPanningStarted = true;
    }

    public void StopPanning()
    {
        // The guard lets OnDestroy call this even when panning never started, without
        // unsubscribing twice.
        if (m_hasPanningStarted)
        {
            if (InputSystem.GetInstance() != null)
            {
                InputSystem.GetInstance().Unsubscribe(InputSubscribers.k_panning);
            }

            m_currentPushVelocity = Vector3.zero;
            m_hasPanningStarted = false;
        }
    }

    private void Update()
    {
        // Unscaled time keeps panning speed the same when game time is slowed or paused.
        m_transform.localPosition += m_currentPushVelocity * Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
    }

    private void OnDestroy()
    {
        StopPanning();
    }

    private void OnPointerDown(Vector2 in_inputPos)
    {
        // Despite the flag's name, this is true when the press lands in the centre, outside the
        // edge band.
        m_hasPointerBeenInDeadZone = !IsInsidePanZone(in_inputPos);
    }

    private void OnPointerDragged(Vector2 in_inputPos)
    {
        if (m_hasPointerBeenInDeadZone)
        {
            Vector2 panFraction = CalculatePanFraction(in_inputPos);
            // Screen y maps to world z. Because dir is normalised, a pointer on the right edge
            // only yields nearly pure +x.
            Vector2 dir = (in_inputPos - m_screenCentre).normalized;
            m_currentPushVelocity.x = dir.x * Mathf.SmoothStep(m_minSpeed, m_maxSpeed, panFraction.x);
            m_currentPushVelocity.z = dir.y * Mathf.SmoothStep(m_minSpeed, m_maxSpeed, panFraction.y);
        }

        bool isInPanZone = IsInsidePanZone(in_inputPos);
        if (!isInPanZone)
        {
            // Returning to the centre zeroes the velocity but keeps the flag set, so moving back
            // out to an edge resumes panning.
            m_hasPointerBeenInDeadZone = true;
            m_currentPushVelocity = Vector3.zero;
        }
    }

    private void OnPointerUp(Vector2 in_inputPos)
    {
        m_hasPointerBeenInDeadZone = false;
        m_currentPushVelocity = Vector3.zero;
    }

    private bool IsInsidePanZone(Vector2 in_pos)
    {
        // True anywhere in the outer band, e.g. with a width of 1000, any x at or below 200 or at
        // or above 800.
        return in_pos.x <= (Screen.width * k_panZoneEdgeFraction) || in_pos.x >= (Screen.width * (1 - k_panZoneEdgeFraction)) ||
        in_pos.y <= (Screen.height * k_panZoneEdgeFraction) || in_pos.y >= (Screen.height * (1 - k_panZoneEdgeFraction));
    }

    private Vector2 CalculatePanFraction(Vector2 in_pos)
    {
        float edgeTolerance = Screen.width * k_panZoneEdgeFraction;
        // Example with a width of 1000 and x=950: (950-800)/200 gives 0.75, and the left term
        // clamps to 0. An axis that is not in its band gives 0, which still yields minSpeed
        // through SmoothStep.
        float rightPanFraction = Mathf.Clamp01((in_pos.x - (Screen.width * 0.8f)) / edgeTolerance);
        float leftPanFraction = Mathf.Clamp01(((Screen.width * 0.2f) - in_pos.x) / edgeTolerance);

        float edgeToleranceH = Screen.height * k_panZoneEdgeFraction;
        float upPanFraction = Mathf.Clamp01((in_pos.y - (Screen.height * 0.8f)) / edgeToleranceH);
        float downPanFraction = Mathf.Clamp01(((Screen.height * 0.2f) - in_pos.y) / edgeToleranceH);

        return new Vector2(rightPanFraction + leftPanFraction, upPanFraction + downPanFraction);
    }
}
