/*
 * Queues health changes as deferred actions. When an action runs, it changes HealthStorage and
 * then tells every IHealthResponder on this object or its children the new health percentage. Its
 * deferred actions follow the STICKY rule but not the TIME rule. Responders hear nothing when the
 * change leaves health unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(HealthStorage))]
public class HealthController : DeferredResponse
{
    private HealthStorage m_healthStorage;
    private List<IHealthResponder> m_healthResponders = new List<IHealthResponder>();

    protected sealed override void OnDeferredAwake()
    {
        m_healthStorage = GetComponent<HealthStorage>();
    }

    public override void InitDeferredResponse()
    {
        SetAffectedRules(
            DeferredResponse.AffectedBy.TIME,
            false);

        SetAffectedRules(
            DeferredResponse.AffectedBy.STICKY,
            true);
    }

    /// <summary>
    /// Responders are gathered again each time a change takes effect, so ones added or removed
    /// since the last change are included.
    /// </summary>
    private void FindHealthResponders()
    {
        m_healthResponders.Clear();
        m_healthResponders.AddRange(GetComponentsInChildren<IHealthResponder>());
    }

    public void RequestHealthRestore()
    {
        m_deferredActions.Enqueue(() =>
        {
            // If health is already full, RestoreHealth returns false and no responder is notified.
            bool healthIncreased = m_healthStorage.RestoreHealth();
            if (!healthIncreased)
            {
                return;
            }

            float healthAsPercent = m_healthStorage.GetHealthAsPercentage();

            FindHealthResponders();

            for (int i = 0; i < m_healthResponders.Count; i++)
            {
                IHealthResponder response = m_healthResponders[i];
                if (response != null)
                {
                    response.OnHealthIncreased(healthAsPercent);
                }
            }
        });
    }

    public void RequestHealthDecrease(int in_amountToDecreaseBy, HealthAffectorInfo in_affectorPayload)
    {
        m_deferredActions.Enqueue(() =>
        {
            // The decrease floors at 0. Damage taken at 0 health returns false, so responders see
            // no further decreases.
            bool healthDecreased = m_healthStorage.DecreaseHealth(in_amountToDecreaseBy);
            if (!healthDecreased)
            {
                return;
            }

            // The percentage is read after the change, so responders get the new value, such as 40
            // after going from 3 of 5 to 2 of 5.
            float healthAsPercent = m_healthStorage.GetHealthAsPercentage();

            FindHealthResponders();

            if (m_healthResponders != null)
            {
                for (int i = 0; i < m_healthResponders.Count; i++)
                {
                    int innerLoopIndex = i;
                    if (m_healthResponders[innerLoopIndex] != null)
                    {
                        m_healthResponders[innerLoopIndex].OnHealthDecreased(healthAsPercent, in_affectorPayload);
                    }
                }
            }
        });
    }
}
