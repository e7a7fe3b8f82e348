/*
 * Plays an impact animation trigger when health drops, choosing the trigger from the remaining
 * health points; raising health does nothing. Max health comes from HealthStorage at Start.
 */
using UnityEngine;

public class AnimationHealthResponder : MonoBehaviour, IHealthResponder
{
    [Tooltip("Mecanim trigger of transition to be triggered")]
    public string[] m_impactAnimationTrigger;

    private int m_maxHealth;
    private Animator m_animator;

    protected void Start()
    {
        HealthStorage healthStorage = GetComponent<HealthStorage>();
        m_maxHealth = healthStorage.m_maxHealth;
        m_animator = GetComponentInChildren<Animator>();
    }

    public void OnHealthIncreased(float in_healthPercentage)
    {

    }

    public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
    {
        // The percentage is turned back into remaining points and clamped to the array. For
        // example, 100 gives the last trigger and 0 gives index 0. The Length check keeps an empty
        // array from being indexed.
        int idx = Mathf.Clamp(Mathf.CeilToInt(in_healthPercentage * 0.01f * m_maxHealth), 0, m_impactAnimationTrigger.Length - 1);
        if (m_impactAnimationTrigger.Length > 0 && !string.IsNullOrEmpty(m_impactAnimationTrigger[idx]))
        {
            m_animator.SetTrigger(m_impactAnimationTrigger[idx]);
        }
    }
}
