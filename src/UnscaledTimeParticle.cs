using UnityEngine;

// UnityParticle that always runs at app-normal speed.
// This is useful for things like the HCW (charged wisp particle) when slow time hits.
public class UnscaledTimeParticle : RoomBehaviour {
  // Adjust this value to use a different time channel for the unscaled timing.
  [Tooltip("The time channel to use")]
  public Time.Channel m_timeChannel = Time.Channel.GAME;

  private ParticleSystem m_particleSystem;

  protected override sealed void OnRoomAwake() {
    m_particleSystem = gameObject.GetComponent<ParticleSystem>();
  }

  protected override sealed void OnRoomUpdate() {
    // Simulate with restart off advances the existing particles by the channel's delta, so the
    // effect follows that channel rather than Unity's time scale.
    var dT = Time.getDeltaTime(m_timeChannel);
    m_particleSystem.Simulate(dT, true, false);
  }
}
