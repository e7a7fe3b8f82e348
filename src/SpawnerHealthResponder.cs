/*
 * Turns each health drop into debris. The hit queues a deferred action; after a delay, that action
 * spawns pieces from every IDebrisSpawner on the object, activates them, and stops them colliding
 * with each other. Collisions and decay launch the pieces from the hit point, and explosions
 * launch them with the explosion's own values. Spawners and collider are cached on deferred awake
 * and cleared on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnerHealthResponder : DeferredResponse, IHealthResponder
{
    /// <summary>
    /// Default delay before debris appears; SetSpawnDelay replaces it.
    /// </summary>
    private float m_spawnDelaySeconds = 0.001f;

    /// <summary>
    /// Force and radius for collision and decay launches; explosions use the payload's force and
    /// radius instead.
    /// </summary>
    private const float k_impactForceScalar = 250.0f;
    private const float k_impactRadius = 5.0f;
    private Collider m_objectCollider;
    private IDebrisSpawner[] m_spawners;

    protected sealed override void OnDeferredAwake()
    {
        m_spawners = GetComponents<IDebrisSpawner>();
        m_objectCollider = GetComponent<Collider>();
    }

    public override void InitDeferredResponse()
    {
        //Set which deferred actions affect this DeferredResponse
        SetAffectedRules(AffectedBy.TIME, true);
        SetAffectedRules(AffectedBy.STICKY, true);
    }

    protected sealed override void OnDeferredDestroy()
    {
        m_objectCollider = null;
        m_spawners = null;
    }

    public void SetSpawnDelay(float in_spawnDelaySeconds)
    {
        m_spawnDelaySeconds = in_spawnDelaySeconds;
    }

    public void OnHealthIncreased(float in_healthPercentage)
    {
    }

    public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
    {
        // The closure captures in_healthPercentage and in_payload, so the queued work later uses
        // the values from this hit.
        m_deferredActions.Enqueue(() =>
        {
            StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, m_spawnDelaySeconds, () =>
            {
                //Spawn child objects
                List<GameObject> spawnees = SpawnAll(in_healthPercentage);

                IgnoreCollisionsBetweenListObjects(spawnees);

                // Any other affector type spawns debris but launches none of it.
                switch (in_payload.Type)
                {
                    case HealthAffectorType.DECAY:
                    case HealthAffectorType.COLLISION:
                        // Uses this object's position when the collision info gives no point.
                        LaunchList(spawnees, in_payload.CollisionInfo.GetCollisionPoint() ?? transform.position, k_impactForceScalar, k_impactRadius);
                        break;
                    case HealthAffectorType.EXPLOSION:
                        LaunchList(spawnees, in_payload.ExplosionPoint, in_payload.ExplosionForceScalar, in_payload.ExplosionRadius);
                        break;
                }
            }));
        });
    }

    /// <summary>
    /// Joins each spawner's output in component order, and every spawner gets the same health
    /// percentage.
    /// </summary>
    private List<GameObject> SpawnAll(float in_health)
    {
        List<GameObject> result = new List<GameObject>();

        for (int spawnerIndex = 0; spawnerIndex < m_spawners.Length; spawnerIndex++)
        {
            GameObject[] spawnees = m_spawners[spawnerIndex].Spawn(in_health);

            for (int objectIndex = 0; objectIndex < spawnees.Length; objectIndex++)
            {
                result.Add(spawnees[objectIndex]);
            }
        }

        return result;
    }

    /// <summary>
    /// Each piece is activated and then paired with every earlier piece that has a collider, so n
    /// colliders make n(n-1)/2 IgnoreCollision calls; four pieces give six pairs.
    /// </summary>
    private void IgnoreCollisionsBetweenListObjects(List<GameObject> in_spawnees)
    {
        for (int objectIndex = 0; objectIndex < in_spawnees.Count; objectIndex++)
        {
            in_spawnees[objectIndex].SetActive(true);

            Collider objectToTestCollider = in_spawnees[objectIndex].GetComponent<Collider>();

            if (objectToTestCollider != null)
            {
                //Ignore all collisions between spawnees (after the first object)
                for (int actualSpawnee = objectIndex - 1; actualSpawnee >= 0; actualSpawnee--)
                {
                    if (in_spawnees[actualSpawnee].GetComponent<Collider>() != null)
                    {
                        Physics.IgnoreCollision(objectToTestCollider, in_spawnees[actualSpawnee].GetComponent<Collider>());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pieces without an IDebrisLauncher stay where they spawned.
    /// </summary>
    private void LaunchList(List<GameObject> in_spawnees, Vector3 in_collisionPoint, float in_impactForce, float in_impactRadius)
    {
        for (int objectIndex = 0; objectIndex < in_spawnees.Count; objectIndex++)
        {
            IDebrisLauncher launcher = in_spawnees[objectIndex].GetComponent<IDebrisLauncher>();

            if (launcher != null)
            {
                launcher.Launch(in_collisionPoint, in_impactForce, in_impactRadius);
            }
        }
    }
}
