/*
 * Holds the current health and the current max health, and reports every change through
 * OnHealthChanged as a percentage. Both values reset to m_maxHealth on room start or OnPoolStart.
 * An ice explosion can cut both values to 1 until the next reset.
 */
using UnityEngine;

public class HealthStorage : RoomBehaviour, IIceExplosionResponder
{
    public delegate void HealthChangedDelegate(float in_healthPercentage);
    public event HealthChangedDelegate OnHealthChanged = null;

    private int m_currentHealth;
    /// <summary>
    /// This is kept apart from m_maxHealth so an ice explosion can lower the effective max without
    /// touching the configured value.
    /// </summary>
    private int m_currentMaxHealth;
    [Tooltip("The maximum health of the object")]
    [Range(0, 10)]
    public int m_maxHealth = 5;
    
    protected sealed override void OnRoomStart()
    {
        Initialise();
    }

    private void OnPoolStart()
    {
        Initialise();
    }

    private void Initialise()
    {
        m_currentHealth = m_maxHealth;
        m_currentMaxHealth = m_maxHealth;
        FireHealthChangedEvent();
    }

    private bool IncreaseHealth(int in_increaseAmount)
    {
        int before = m_currentHealth;
        // The result is capped at the current max, so 4 of 5 plus 3 gives 5. Returns false if
        // nothing changed.
        int result = Mathf.Min(m_currentHealth + in_increaseAmount, m_currentMaxHealth);
        m_currentHealth = result;

        if (result != before)
        {
            FireHealthChangedEvent();
            return true;
        }

        return false;
    }

    public bool DecreaseHealth(int in_decreaseAmount)
    {
        int before = m_currentHealth;
        // The result floors at 0, so 2 minus 5 gives 0 and returns true. A decrease from 0 returns
        // false.
        int result = Mathf.Max(m_currentHealth - in_decreaseAmount, 0);
        m_currentHealth = result;

        if (result != before)
        {
            FireHealthChangedEvent();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false when health is already full, with no event.
    /// </summary>
    public bool RestoreHealth()
    {
        if (m_currentHealth != m_currentMaxHealth)
        {
            m_currentHealth = m_currentMaxHealth;
            FireHealthChangedEvent();
            return true;
        }

        return false;
    }
    
    private void FireHealthChangedEvent()
    {
        if (OnHealthChanged != null)
        {
            OnHealthChanged(GetHealthAsPercentage());
        }
    }

    public float GetHealthAsPercentage()
    {
        return GetHealthAsFraction() * 100f;
    }

    public float GetHealthAsFraction()
    {
        // A max of 0, which the Range allows, makes this 0/0, which is NaN in float.
        return (float)(m_currentHealth) / (float)(m_currentMaxHealth);
    }

    public int GetHealth()
    {
        return m_currentHealth;
    }

    public int GetCurrentMaxHealth()
    {
        return m_currentMaxHealth;
    }

    /// <summary>
    /// Both values drop to 1, so the next point of damage takes the object to 0. No change event is
    /// fired. Returns false when health is already 0.
    /// </summary>
    public bool OnIceExplosionResponse()
    {
        bool returnValue = false;

        if (m_currentHealth > 0)
        {
            m_currentHealth = 1;
            m_currentMaxHealth = 1;
            returnValue = true;
        }

        return returnValue;
    }
}
