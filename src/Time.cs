/*
 * A static class named like UnityEngine.Time, so code in the global namespace finds it before the
 * imported Unity type. Per-channel delta times are read from the scene's TimeScaleSystem when one
 * exists, and the other members pass straight through to Unity.
 */
using System;
using UnityEngine;

public static class Time {
  public const float k_deltaTimeMax = 1f / 15f;
  public static readonly DateTime k_unixEpochTime = new DateTime(1970, 1, 1);

  /** Channeled vesions */
  public enum Channel {
    APP,
    GAME_UNSCALED,
    GAME_NONDEFERRABLE,
    GAME,
    /// <summary>
    /// TOTAL is the channel count that TimeScaleSystem uses to size its per-channel arrays.
    /// </summary>
    TOTAL
  };

  public static float getDeltaTime(Channel in_channel) {
    var timeScaleSystem = SceneSingleton<TimeScaleSystem>.GetInstance();
    if (timeScaleSystem != null)
      return timeScaleSystem.GetDeltaTime(in_channel);
    // Without a TimeScaleSystem only APP is unscaled; every other channel falls back to Unity's
    // scaled delta time.
    return in_channel == Channel.APP ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
  }
  public static float getFixedDeltaTime(Channel in_channel) {
    var timeScaleSystem = SceneSingleton<TimeScaleSystem>.GetInstance();
    if (timeScaleSystem != null)
      return timeScaleSystem.GetFixedDeltaTime(in_channel);
    return UnityEngine.Time.fixedDeltaTime;
  }

  /** Pass throughs */
  public static float timeSinceLevelLoad { get { return UnityEngine.Time.timeSinceLevelLoad; } }
  public static float unscaledTime { get { return UnityEngine.Time.unscaledTime; } }
  public static float time { get { return UnityEngine.Time.time; } }
  public static int frameCount { get { return UnityEngine.Time.frameCount; } }
  public static float realtimeSinceStartup { get { return UnityEngine.Time.realtimeSinceStartup; } }

  /// <summary>
  /// Whole seconds since the Unix epoch, truncated by the long cast.
  /// </summary>
  public static long unixTimestamp { get { return (long) (DateTime.UtcNow - k_unixEpochTime).TotalSeconds; } }
}
