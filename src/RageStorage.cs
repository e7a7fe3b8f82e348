/*
 * Counts rage points toward a threshold and raises events as the meter fills and is spent.
 * IncreaseRage adds points up to the threshold and reports the old and new percentages.
 * ConsumeRage empties the meter and raises the threshold quadratically with the number of uses.
 * Awake fills the meter straight away and then flags it as initial rage, which suppresses
 * OnRageAvailable until the first consumption.
 */
using System;
using UnityEngine;

/// <summary>
/// Maintains rage trigger values for particular aspects of gameplay.
/// </summary>
public class RageStorage : MonoBehaviour
{
    [Tooltip("Initial value after which rage is available, this increases after each rage consumption")]
    public int m_intialRageTrigger = 5;
    [Tooltip("The trigger increase is quadratic x^2, this value controls how steep the curve is")]
    public float m_rageTriggerIncrease = 0.8f;

    public enum RageActionSource
    {
        REFILL,
        GAMEPLAY
    }

    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check.
    /// </summary>
    public event Action<float, float, bool> OnRageChanged = (in_ragePercentage, in_previousPercentage, in_rageFired) => { };
    public event Action<RageActionSource> OnRageAvailable = (in_rageSource) => { };
    public event Action OnRageUnavailable = () => { };

    public void IncreaseRage(int in_amount, RageActionSource in_source)
    {
        if (!m_canIncreaseRage)
        {
            return;
        }

        // Once the amount reaches the threshold, further increases do nothing and raise no event.
        if (m_currentAmount < m_currentTrigger)
        {
            float previousPercentage = GetRageAsPercentage();

            // Clamped to the threshold: with amount 4 and threshold 5, adding 3 gives 5.
            m_currentAmount = Mathf.Min(m_currentTrigger, m_currentAmount + in_amount);

            float currentPercentage = GetRageAsPercentage();

            OnRageChanged(currentPercentage, previousPercentage, false);

            // While initial rage is flagged, a full meter raises no availability event.
            if (currentPercentage >= 100.0f && !m_initialRage)
            {
                OnRageAvailable(in_source);
            }
        }
    }

    public void ResetRage()
    {
        m_currentAmount = 0;
        m_numTimesTriggered = 0;
        m_currentTrigger = m_intialRageTrigger;
    }

    /// <summary>
    /// The new threshold is ceil((uses * modifier)^2 + initial cost). With cost 5 and modifier 0.8,
    /// the first use gives ceil(0.64 + 5) = 6 and the second ceil(2.56 + 5) = 8.
    /// </summary>
    public void ConsumeRage(int in_rageCostInitial, float in_rageCostModifier)
    {
        m_numTimesTriggered++;
        m_currentAmount = 0;
        m_currentTrigger = CalculateTrigger(m_numTimesTriggered, in_rageCostInitial, in_rageCostModifier);

        float percentage = GetRageAsPercentage();
        // The reported percentage is 0 because the amount was just reset.
        OnRageChanged(percentage, 0, true);
        OnRageUnavailable();

        m_initialRage = false;
    }

    /// <summary>
    /// Tops up by the gap through IncreaseRage, so OnRageChanged still fires, with source REFILL.
    /// In Awake this runs before m_initialRage is set, so OnRageAvailable is raised there too.
    /// </summary>
    public void SilentlyGiveFullRage()
    {
        int rageTopUp = m_currentTrigger - m_currentAmount;

        if (rageTopUp > 0)
        {
            IncreaseRage(rageTopUp, RageActionSource.REFILL);
        }
    }

    /// <summary>
    /// Amount over threshold as a percentage: 3 of 5 gives 60.
    /// </summary>
    public float GetRageAsPercentage()
    {
        return ((float)m_currentAmount / (float)m_currentTrigger) * 100;
    }

    public int GetCurrentRageAmount()
    {
        return m_currentAmount;
    }

    public int GetCurrentRageTrigger()
    {
        return m_currentTrigger;
    }

    private int CalculateTrigger(int in_numTimesTriggered, int in_rageCostInitial, float in_rageCostModifier)
    {
        return Mathf.CeilToInt(Mathf.Pow((float)in_numTimesTriggered * in_rageCostModifier, 2) + (float)in_rageCostInitial);
    }

    public void FillRage()
    {
        SilentlyGiveFullRage();
    }

    public bool IsInitialRage()
    {
        return m_initialRage;
    }

    #region Lifecycle

    void Awake()
    {
        // The threshold is reset to m_intialRageTrigger before the fill, which sets the meter's
        // size.
        ResetRage();
        SilentlyGiveFullRage();
        m_initialRage = true;
    }

    // Use this for initialization
    void Start()
    {
        ObjectiveSystem.GetInstance().OnRoomComplete += OnRoomComplete;
    }

    void OnRoomComplete(int in_room)
    {
    }

    void OnDestroy()
    {
        // The null check guards against the objective system already being gone at teardown.
        if (ObjectiveSystem.GetInstance() != null)
        {
            ObjectiveSystem.GetInstance().OnRoomComplete -= OnRoomComplete;
        }
    }

    #endregion

    private int m_currentTrigger;
    private int m_currentAmount;

    private int m_numTimesTriggered;
    private bool m_canIncreaseRage = true;
    private bool m_initialRage = false;
}
