/*
 * Blends gameplay time-scale profiles into one scale per Time.Channel each frame. Callers get a
 * TimeProfileRequest from the Create methods or pass one to AddTimeProfileRequest, which keeps
 * requests sorted by profile priority. Unrequest starts a fade-out, after which the request is
 * removed, and a destroyed owner removes its request at once. Update advances every request's
 * activation fraction, blends the requests into m_activeScales, then copies the GAME channel into
 * Unity's timeScale and fixedDeltaTime. Time.getDeltaTime and getFixedDeltaTime read the blended
 * scales back through GetDeltaTime and GetFixedDeltaTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeScaleSystem : SceneSingleton<TimeScaleSystem> {
  private const float k_defaultAnimTime = 0f;
  private const float k_normalTimeScale = 1f;
  private const float k_stoppedTimeScale = 0f;
  private const float k_slowTimeScale = 0.1f;

  public class TimeProfile {
    public TimeProfile(int in_priority, float[] in_timeScales, bool in_deferredTime = false) {
      m_priority = in_priority;
      m_timeScale = new float[(int) Time.Channel.TOTAL];
      for (int i = 0; i < m_timeScale.Length; i++) {
        // Missing entries default to 1, leaving that channel unscaled, and values are copied so
        // later edits to in_timeScales do not affect the profile.
        m_timeScale[i] = i < in_timeScales.Length ? in_timeScales[i] : 1.0f;
      }
      m_deferredTime = in_deferredTime;
    }

    public float GetTimeScale(Time.Channel in_channel) {
      return m_timeScale [(int)in_channel];
    }

    public int GetPriority() {
      return m_priority;
    }

    public bool EnablesDeferredTime() {
      return m_deferredTime;
    }

    private float[] m_timeScale;
    private bool m_deferredTime;
    private int m_priority;
  }

  public class TimeProfileRequest {
    public TimeProfileRequest(TimeProfile in_profile, float in_fadeInDuration, float in_fadeOutDuration, GameObject in_owner = null) {
      m_profile = in_profile;
      m_fadeInDuration = in_fadeInDuration;
      m_fadeOutDuration = in_fadeOutDuration;
      m_owner = in_owner;
      // Captured once so OwnerExpired can tell an owner Unity has destroyed, which its == reports
      // as null, apart from a request that never had an owner.
      m_hasOwner = m_owner != null;
    }

    // Not IsRequested as it is meant to determine if in the queue
    public bool IsActive() {
      // Also true while a request is fading in or fading out.
      return m_activationFraction > 0f;
    }

    public bool IsRequested() {
      return m_requested;
    }
    public void Unrequest() {
      m_requested = false;
    }

    public float GetFadeInDuration() {
      return m_fadeInDuration;
    }
    public float GetFadeOutDuration() {
      return m_fadeOutDuration;
    }
    public float GetActivationFraction() {
      return m_activationFraction;
    }
    public void SetActivationFraction(float in_value) {
     m_activationFraction = in_value;
    }

    public TimeProfile GetProfile() {
      return m_profile;
    }

    public bool OwnerExpired() {
      return m_hasOwner && m_owner == null;
    }

    private TimeProfile       m_profile;
    private float             m_fadeInDuration;
    private float             m_fadeOutDuration;
    private GameObject        m_owner;
    private bool              m_hasOwner;
    private float             m_activationFraction;
    /// <summary>
    /// Starts out requested, and no member sets it back to true after Unrequest.
    /// </summary>
    private bool              m_requested = true;
  }

  private bool m_deferredTimeActive = false;
  
  private List<TimeProfileRequest> m_requestedProfiles = new List<TimeProfileRequest>();
  private float[] m_activeScales = new float[(int) Time.Channel.TOTAL];
  private float m_initialFixedDeltaTime;
  private Time.Channel m_unityTimeChannel = Time.Channel.GAME;
  
  /// <summary>
  /// Priorities run in ascending order: pause (1) weighs first, then slow motion, deferred and time
  /// stop (5), and normal (10) fills whatever weight is left. Array entries follow Channel order:
  /// APP, GAME_UNSCALED, GAME_NONDEFERRABLE, GAME.
  /// </summary>
  private static readonly TimeProfile m_NormalTimeProfile =        new TimeProfile(10, new float[] { 1f,   1f,   1f,   1f   });
  private static readonly TimeProfile m_SlowMotionTimeProfile =    new TimeProfile( 5, new float[] { 1f,   1f,   k_slowTimeScale, k_slowTimeScale});
  /// <summary>
  /// Stops only GAME while GAME_NONDEFERRABLE keeps running, and sets the flag read by
  /// IsDeferredTimeEnabled.
  /// </summary>
  private static readonly TimeProfile m_DeferredTimeProfile =      new TimeProfile( 5, new float[] { 1f,   1f,   1f,   0.0f }, true);
  private static readonly TimeProfile m_TimeStopTimeProfile =      new TimeProfile( 5, new float[] { 1f,   1f,   0.0f,   0.0f });
  private static readonly TimeProfile m_GamePausedTimeProfile  =   new TimeProfile( 1, new float[] { 1f,   0.0f,   0.0f,   0.0f });

  void Start () {
    // Captured before any scaling, so Update can derive the scaled step from it and OnRelease can
    // restore it.
    m_initialFixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
    CreateNormalTimeProfileRequest(gameObject); //Never expires as it's the very last profile
  }

  public override void OnRelease()
  {
    // Restores Unity's global fixed step, which Update may have scaled.
    UnityEngine.Time.fixedDeltaTime = m_initialFixedDeltaTime;
  }

  private TimeProfileRequest CreateNormalTimeProfileRequest(GameObject in_owner, float in_fadeInTime = k_defaultAnimTime, float in_fadeOutTime = k_defaultAnimTime) {
    TimeProfileRequest requestObject = new TimeProfileRequest(m_NormalTimeProfile, in_fadeInTime, in_fadeOutTime, in_owner);
    AddTimeProfileRequest(requestObject);
    return requestObject;
  }

  public TimeProfileRequest CreateDeferredTimeTimeProfileRequest(GameObject in_owner, float in_fadeInTime = k_defaultAnimTime, float in_fadeOutTime = k_defaultAnimTime) {
    TimeProfileRequest requestObject = new TimeProfileRequest(m_DeferredTimeProfile, in_fadeInTime, in_fadeOutTime, in_owner);
    AddTimeProfileRequest(requestObject);
    return requestObject;
  }

  public TimeProfileRequest CreateTimeStopTimeProfileRequest(GameObject in_owner, float in_fadeInTime = k_defaultAnimTime, float in_fadeOutTime = k_defaultAnimTime) {
    TimeProfileRequest requestObject = new TimeProfileRequest(m_TimeStopTimeProfile, in_fadeInTime, in_fadeOutTime, in_owner);
    AddTimeProfileRequest(requestObject);
    return requestObject;
  }

  public TimeProfileRequest CreateSlowMotionTimeProfileRequest(GameObject in_owner, float in_fadeInTime = k_defaultAnimTime, float in_fadeOutTime = k_defaultAnimTime) {
    TimeProfileRequest requestObject = new TimeProfileRequest(m_SlowMotionTimeProfile, in_fadeInTime, in_fadeOutTime, in_owner);
    AddTimeProfileRequest(requestObject);
    return requestObject;
  }

  public TimeProfileRequest CreateGamePausedTimeProfileRequest(GameObject in_owner, float in_fadeInTime = k_defaultAnimTime, float in_fadeOutTime = k_defaultAnimTime) {
    TimeProfileRequest requestObject = new TimeProfileRequest(m_GamePausedTimeProfile, in_fadeInTime, in_fadeOutTime, in_owner);
    AddTimeProfileRequest(requestObject);
    return requestObject;
  }

  public bool AddTimeProfileRequest(TimeProfileRequest in_request) {
    // Adding the same request object a second time returns false and leaves the list unchanged.
    if (m_requestedProfiles.Contains(in_request)) {
      return false;
    }

    int i = 0;
    // Stops at the first entry whose priority is not lower, so a new request goes ahead of
    // existing ones of equal priority and the list stays sorted ascending.
    for (; (i < m_requestedProfiles.Count) && (m_requestedProfiles[i].GetProfile().GetPriority() < in_request.GetProfile().GetPriority()); i++) {
    }
    m_requestedProfiles.Insert(i, in_request);
    return true;
  }

  public bool IsDeferredTimeEnabled() {
    return m_deferredTimeActive;
  }

  void Update () 
  {
    UpdateProfileRequests();
    // Only the GAME channel drives Unity's own clock; the other channels take effect only through
    // GetDeltaTime.
    if (UnityEngine.Time.timeScale != m_activeScales[(int) m_unityTimeChannel])
    {
      UnityEngine.Time.timeScale = m_activeScales[(int) m_unityTimeChannel];
      // Scaling the step with timeScale keeps fixed updates per real second constant. For example,
      // an initial step of 0.02 at scale 0.1 becomes 0.002 of scaled time, which is still 0.02 of
      // real time.
      UnityEngine.Time.fixedDeltaTime = m_initialFixedDeltaTime * UnityEngine.Time.timeScale;
    }
  }

  public void UpdateProfileRequests() {
    // Recomputed from scratch each frame, so it stays true only while a still-requested deferred
    // profile exists.
    m_deferredTimeActive = false;
    //Update fading
    for (int i = 0 ; i < m_requestedProfiles.Count; i++) {
      // The i-- after each RemoveAt revisits the index that the next entry has shifted into.
      if (m_requestedProfiles[i].OwnerExpired()) {
        // Owner has been destroyed. Force expiring without fadeout.
        m_requestedProfiles.RemoveAt(i);
        i--;
      } else if (m_requestedProfiles[i].IsRequested()) {
        // Process request fading in
        if (m_requestedProfiles[i].GetActivationFraction() < 1.0f) {
          // Fades use unscaled delta time, so they progress even while the game clock is paused.
          // For example, a 0.5 s fade-in at 60 fps adds about 0.033 per frame and reaches 1 in
          // about 30 frames, while a zero duration jumps straight to 1.
          if (m_requestedProfiles[i].GetFadeInDuration() == 0.0f)
            m_requestedProfiles[i].SetActivationFraction(1.0f);
          else
            m_requestedProfiles[i].SetActivationFraction(Mathf.Min(m_requestedProfiles[i].GetActivationFraction() + (UnityEngine.Time.unscaledDeltaTime/m_requestedProfiles[i].GetFadeInDuration()) , 1.0f));
        }
        if (m_requestedProfiles[i].GetProfile().EnablesDeferredTime()) {
          m_deferredTimeActive = true;
        }
      } else {
        // Process request expiring
        if (m_requestedProfiles[i].GetActivationFraction() > 0.0f) {
          if (m_requestedProfiles[i].GetFadeOutDuration() == 0.0f)
            m_requestedProfiles[i].SetActivationFraction(0.0f);
          else
            m_requestedProfiles[i].SetActivationFraction(Mathf.Max(m_requestedProfiles[i].GetActivationFraction() - (UnityEngine.Time.unscaledDeltaTime / m_requestedProfiles[i].GetFadeOutDuration()), 0.0f));
        }
        // A request leaves the list only once fully faded out, so it keeps contributing weight
        // during its fade-out.
        if (m_requestedProfiles[i].GetActivationFraction() == 0.0f) {
          m_requestedProfiles.RemoveAt(i);
          i--;
        }
      }
    }
    // Sum profiles for the current frame
    for (int i = 0; i < m_activeScales.Length; i++) {
      m_activeScales[i] = 0.0f;
    }

    // Merge profiles with same priority
    int previousGroupSize = 0;
    int previousGroupPriority = -1;
    float previousGroupMaxFactor = 0.0f;
    List<int> groupSizes = new List<int>();
    List<float> groupMaxFactors = new List<float>();

    for (int i = 0; i < m_requestedProfiles.Count; i++) {
      if (m_requestedProfiles[i].GetProfile().GetPriority() != previousGroupPriority) {
        // Finish any group
        if (previousGroupSize > 0) {
          groupSizes.Add(previousGroupSize);
          groupMaxFactors.Add(previousGroupMaxFactor);
        }

        // Start new group
        previousGroupPriority = m_requestedProfiles[i].GetProfile().GetPriority();
        previousGroupSize = 1;
        previousGroupMaxFactor = m_requestedProfiles[i].GetActivationFraction();
      } else {
        //Add to current group
        previousGroupSize++;
        if (m_requestedProfiles[i].GetActivationFraction() > previousGroupMaxFactor) {
          previousGroupMaxFactor = m_requestedProfiles[i].GetActivationFraction();
        }
      }
    }
    // Finish last group
    if (previousGroupSize > 0) {
      groupSizes.Add(previousGroupSize);
      groupMaxFactors.Add(previousGroupMaxFactor);
    }

    // Iterate over each profile compute the final scales
    int currentStart = 0;
    // With no requests at all, every channel stays 0, which stops all time including APP.
    for (int channelIndex = 0; channelIndex < m_activeScales.Length; channelIndex++) {
      float computedRatio = 1.0f;
      currentStart = 0;
      for (int groupIndex = 0; groupIndex < groupSizes.Count; groupIndex++) {
        // Groups with lower priority numbers take weight first: each adds groupFactor × its max
        // fraction × the remaining ratio, then leaves (1 − max) of the ratio for later groups.
        // Example: a pause at fraction 0.5 then normal at 1 gives GAME 0 × 0.5 + 1 × 0.5 = 0.5 and
        // APP 1 × 0.5 + 1 × 0.5 = 1. Groups with a max fraction of 0 add nothing.
        if (groupMaxFactors[groupIndex] > 0) {
          // Compute the group base factor in isolation (multiplying each entry)
          float groupFactor = 1.0f;
          // Fractions are divided by the group maximum, so the strongest member applies its full
          // scale, while the group's overall weight comes from the maximum instead.
          float normalisationRatio = 1 / groupMaxFactors[groupIndex];
          for (int groupItemIndex = 0; groupItemIndex < groupSizes[groupIndex]; groupItemIndex++) {
            // Each member moves from 1 toward its scale by its normalised fraction, and the
            // members' results multiply. Example on GAME: slow motion (0.1) at fraction 1 and time
            // stop (0) at 0.5 in one group give 0.1 × 0.5 = 0.05.
            groupFactor *= m_requestedProfiles[currentStart + groupItemIndex].GetProfile().GetTimeScale((Time.Channel) channelIndex) * (m_requestedProfiles[currentStart + groupItemIndex].GetActivationFraction()*normalisationRatio) + (1.0f - m_requestedProfiles[currentStart + groupItemIndex].GetActivationFraction()*normalisationRatio);
          }

          // Add to the current scale with the current priority's ratio
          m_activeScales[channelIndex] += groupFactor * groupMaxFactors[groupIndex] * computedRatio;
          
          // Reserve the remaining reatio for the next level
          computedRatio *= (1 - groupMaxFactors[groupIndex]);
        }
        // Advanced for every group, including skipped ones, so currentStart always points at the
        // next group's first request.
        currentStart += groupSizes[groupIndex];
      }
      // Clamp the ratio
      m_activeScales[channelIndex] = Mathf.Clamp01(m_activeScales[channelIndex]);
    }
  }

  public float GetDeltaTime(Time.Channel in_channel) {
    // Built from unscaled delta time, so channel times do not also pick up Unity's timeScale; for
    // example, GAME at 0.5 with 16 ms unscaled gives 8 ms.
    return UnityEngine.Time.unscaledDeltaTime * m_activeScales[(int)in_channel];
  }
  public float GetFixedDeltaTime(Time.Channel in_channel) {
    // Uses the fixed step captured in Start, not Unity's current adjusted value.
    return m_initialFixedDeltaTime * m_activeScales[(int)in_channel];
  }
  public float GetActiveScale(Time.Channel in_channel) {
    return m_activeScales[(int)in_channel];
  }
}
