using UnityEngine;

/// <summary>
/// Used to reduce the owning object's health over a period of time (subtract 1 from Health every
/// x seconds)
/// </summary>
[RequireComponent(typeof(HealthController))]
public class TimedHealthAffector : RoomBehaviour
{
    private const int k_damageAmount = 1;
    [Tooltip("Time in seconds it takes to lose 1 health point")]
    public float m_healthDecreasePeriod = 5.0f;
    private float m_deductTimer;
    private HealthController m_healthController;

    protected sealed override void OnRoomAwake()
    {
        m_healthController = GetComponent<HealthController>();
    }

    protected sealed override void OnRoomUpdate()
    {
        // Only the GAME time channel advances the timer, so damage pauses whenever that channel
        // does.
        m_deductTimer += Time.getDeltaTime(Time.Channel.GAME);
        if (m_deductTimer >= m_healthDecreasePeriod)
        {
            // The timer resets to zero rather than subtracting the period, so any overshoot is
            // dropped. Each update can also deal at most 1 damage, however large the frame time.
            m_deductTimer = 0;
            m_healthController.RequestHealthDecrease(k_damageAmount, HealthAffectorInfo.CreateDecayInfo());
        }
    }
}
