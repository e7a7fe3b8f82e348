/*
 * Shows one of the child meshes named State1 to StateN, where N is the max health, to match the
 * current health. Health changes are queued as deferred actions, and the mesh is only swapped when
 * those actions run. A hit also starts a short timer, m_showHit, which counts down in game-channel
 * time.
 */
using UnityEngine;

[RequireComponent(typeof(HealthStorage))]
public class DestructableMeshHealthResponder : DeferredResponse, IHealthResponder
{
    private const float k_showGUIBoxTime = 0.5f;
    private const string k_prefabChildNamePrefix = "State";

    private HealthStorage m_healthStorage;
    private GameObject[] m_childGameObjects;
    private int m_maxHealth;
    private int m_health;
    private float m_showHit;

    protected sealed override void OnDeferredAwake()
    {
        m_healthStorage = GetComponent<HealthStorage>();

        m_maxHealth = m_healthStorage.m_maxHealth;

        // The array holds one slot per health point, so a max health of 0 gives no meshes.
        m_childGameObjects = new GameObject[m_maxHealth];

        Transform t = gameObject.transform;

        for (int i = 1; i <= m_maxHealth; i++)
        {
            string childName = string.Format("{0}{1}", k_prefabChildNamePrefix, i);
            // The order is reversed, so with max 3, State1 goes to index 2 and State3 goes to
            // index 0. Every StateN child must exist, because the lookup result is dereferenced
            // directly.
            m_childGameObjects[m_maxHealth - i] = t.FindChild(childName).gameObject;
        }

        // Full health starts on index max-1, which is State1.
        SetMeshActive(m_maxHealth - 1);
    }

    public override void InitDeferredResponse()
    {
        SetAffectedRules(
            DeferredResponse.AffectedBy.TIME,
            true);

        // We need this because of health system being calculated first
        // for new mesh to show up and keep in line with spider web and goat later.
        SetAffectedRules(
            DeferredResponse.AffectedBy.STICKY,
            true);
    }

    public void OnHealthIncreased(float in_healthPercentage)
    {
        m_deferredActions.Enqueue(
            () =>
            {
                ChangeMeshBasedOnHealth(in_healthPercentage);
            });
    }

    public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
    {
        m_deferredActions.Enqueue(
            () =>
            {

                m_showHit = k_showGUIBoxTime;

                ChangeMeshBasedOnHealth(in_healthPercentage);
            });
    }

    private void ChangeMeshBasedOnHealth(float in_healthPercentage)
    {
        // The percentage maps to a zero-based index, clamped at 0. With max 3, 100 gives index 2
        // (State1) and 0 gives index 0 (State3).
        m_health = Mathf.Max(Mathf.CeilToInt(in_healthPercentage * 0.01f * m_maxHealth) - 1, 0);
        SetMeshActive(m_health);
    }

    protected sealed override void OnDeferredUpdate()
    {
        if (m_showHit > 0)
        {
            m_showHit -= Time.getDeltaTime(Time.Channel.GAME);
        }
    }

    /// <summary>
    /// Exactly one child stays active, and all the others are hidden.
    /// </summary>
    private void SetMeshActive(int in_meshToActivate)
    {
        for (int i = 0; i < m_maxHealth; i++)
        {
            m_childGameObjects[i].SetActive(in_meshToActivate == i);
        }
    }
}
