using UnityEngine;

public class PunchAnimator : MonoBehaviour
{
  [Tooltip("The scale to punch to")]
  public float m_punchScale = 1.15f;                                        // The scale to punch to
  [Tooltip("The time taken to punch and return to previous size")]
  public float m_totalTimeSeconds = 0.2f;                                   // The time taken to punch and return to previous size
  [Tooltip("Optional time to wait for at the peak of the punch")]           
  public float m_pauseAtPeakTimeSeconds;                                    // Optional time to wait for at the peak of the punch
  [Tooltip("The time channel to use for updates")]
  public Time.Channel m_timeChannel;                                        // The time channel to use for updates

  private bool  m_tweening;                                       // Whether we are currently tweening



  private float m_time;                                           // The current time of this punch
  private float m_punchTime;                                      // The portion of m_totalTimeSeconds we will punch over
  private Vector3 m_targetVec;                                    // The target scale to punch to
  private Vector3 m_startingVec;                                  // The initial scale we are punching from

  #region Unity Methods

  private void Update()
  {
    if (m_tweening)
    {
      m_time += Time.getDeltaTime(m_timeChannel);
      // Clamping ensures the last frame lands exactly on the total time, so the end check below
      // fires.
      m_time = Mathf.Clamp(m_time, 0, m_totalTimeSeconds);

      Vector3 newScale = Vector3.one;

      // Hold at peak if we need to
      float holdStartTime = (m_punchTime / 2);
      float holdEndTime = (m_punchTime / 2) + m_pauseAtPeakTimeSeconds;

      if (m_pauseAtPeakTimeSeconds != 0 && m_time > holdStartTime && m_time < holdEndTime)
      {
        newScale = m_targetVec;
      }
      else
      {
        // After the hold, the pause is subtracted so the easing resumes from the peak instead of
        // jumping ahead.
        float updateTime = (m_time > holdEndTime) ? (m_time - m_pauseAtPeakTimeSeconds) : m_time;

        newScale.x = EasingUtils.HalfSineYoYo(m_startingVec.x, m_targetVec.x, updateTime, m_punchTime);
        newScale.y = EasingUtils.HalfSineYoYo(m_startingVec.y, m_targetVec.y, updateTime, m_punchTime);
        newScale.z = EasingUtils.HalfSineYoYo(m_startingVec.z, m_targetVec.z, updateTime, m_punchTime);
      }


      transform.localScale = newScale;

      if (m_time >= m_totalTimeSeconds)
      {
        m_time = 0.0f;
        m_tweening = false;
      }
    }
  }

  #endregion

  #region Public Methods

  // Triggers the punch animation
  public void Punch(bool in_shouldInterupt = false)
  {
    if (m_tweening && !in_shouldInterupt)
    {
      return;
    }
    
    // An interrupting punch starts from whatever scale is current, which may be mid-punch.
    m_startingVec = transform.localScale;
    // The target is an absolute scale, not relative to the starting scale.
    m_targetVec = Vector3.one * m_punchScale;
    // The pause is carved out of the total time, so the grow-and-shrink fits in what remains. With
    // 0.2s total and 0.05s pause, the punch runs 0.15s: peak at 0.075s, held until 0.125s.
    m_punchTime = m_totalTimeSeconds - m_pauseAtPeakTimeSeconds;

    m_time = 0.0f;
    m_tweening = true;
  }

  #endregion
}
