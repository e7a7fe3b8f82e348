/*
 * Plays an impact clip whenever the destructable's health drops, picked by the health points it
 * has left, plus a separate clip once none remain; maximum health is read once from HealthStorage
 * at room awake.
 */
using UnityEngine;

public class SoundHealthResponder : RoomBehaviour, IHealthResponder
{
    [Tooltip("Audio IDs of the clips to play on impact - the array index is how much health the destructable has left")]
    public string[] m_impactAudioIDs;

    [Tooltip("Audio ID of clip to play on impact when health reaches 0.")]
    public string m_onDestructionImpactAudioID = string.Empty;

    private int m_maxHealth;

    protected sealed override void OnRoomAwake()
    {
        HealthStorage healthStorage = GetComponent<HealthStorage>();
        m_maxHealth = healthStorage.m_maxHealth;
    }

    public void OnHealthIncreased(float in_healthPercentage)
    {
    }

    public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
    {
        // Percentage becomes points left, rounded up and clamped to the array: max 3 at 50% gives
        // ceil(1.5) = 2, so index 2.
        int destructionIndex = Mathf.Clamp(Mathf.CeilToInt(in_healthPercentage * 0.01f * m_maxHealth), 0, m_impactAudioIDs.Length - 1);

        // The length check runs first so an empty array is never indexed.
        if (m_impactAudioIDs.Length > 0 && !string.IsNullOrEmpty(m_impactAudioIDs[destructionIndex]))
        {
            AudioSystem.GetInstance().Play(m_impactAudioIDs[destructionIndex], 0f, 0);
        }

        if (Mathf.CeilToInt(in_healthPercentage * 0.01f * m_maxHealth) <= 0 && !string.IsNullOrEmpty(m_onDestructionImpactAudioID))
        {
            AudioSystem.GetInstance().Play(m_onDestructionImpactAudioID, 0f, 0);
        }
    }
}
