/*
 * Spawns pooled particle effects at this object's position for objective events: a flash wave for
 * a completed player action, fireworks or a collect effect for a completed objective, and rubble
 * for destruction. Each path asks RoomSystemManager for the RoomPoolsManager of the room this
 * GameObject occupies, looks up a pool by name and requests an object with zero rotation and a
 * uniform scale. The flash-wave and firework paths then switch looping off on the spawned particle
 * systems so each plays a single burst.
 */
using UnityEngine;

public class ObjectiveCeremonyController : RoomBehaviour
{
    /// <summary>
    /// Pool names passed to TryGetPool on the occupying room's RoomPoolsManager; a pool with the
    /// same name must exist there for a ceremony to spawn anything.
    /// </summary>
    const string k_fireworkPoolName = "FireworkParticlePool";
    const string k_collectPoolName = "FireworkCollectParticlePool";
    const string k_flashWavePoolName = "FlashWaveParticlePool";
    const string k_rubblePoolName = "RubbleNoCrackParticlePool";

    /// <summary>
    /// Uniform scale factors applied as Vector3.one * size, so 1 spawns the pooled effect at scale
    /// (1,1,1).
    /// </summary>
    const float k_fireworkSize = 1f;
    const float k_collectSize = 1f;
    const float k_flashWaveSize = 1f; 
    const float k_rubbleSize = 1f; 

    /// <summary>
    /// When true, StartObjectiveCompleteCeremony plays the collect effect, which can be reparented,
    /// instead of the firework pool.
    /// </summary>
    public bool m_useCollectionFireworks = false;

    /// <summary>
    /// Spawns one flash wave and clears looping on its root ParticleSystem only, unlike the
    /// firework path, which covers child systems as well.
    /// </summary>
    public void StartPlayerCompleteActionCeremony()
    {
        var poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);

        PoolsManagerPool pool = poolsManager.GetValueOrDefault(null).TryGetPool(k_flashWavePoolName).GetValueOrDefault(null);
        // The pool's own name is the object key, and Vector3.zero is the Euler rotation, so the
        // effect is spawned unrotated.
        Maybe<PooledGameObject> particleEffect = pool.GetPooledObject(
            pool.name,
            transform.position,
            Vector3.zero,
            Vector3.one * k_flashWaveSize);

        // The pooled object may carry no ParticleSystem on its root, so the lookup can yield null
        // and is checked.
        ParticleSystem pSystem = particleEffect.GetValue().GetComponent<ParticleSystem>();

        if (pSystem != null)
        {
            //play only once
            pSystem.loop = false;
        }
    }

    /// <summary>
    /// in_overrideParent only reaches the collect path; the firework path always leaves the effect
    /// where it spawned.
    /// </summary>
    public void StartObjectiveCompleteCeremony(Transform in_overrideParent = null)
    {
        if (m_useCollectionFireworks)
        {
            StartObjectiveCompleteFireworkCeremony(in_overrideParent);
        }
        else
        {
            // Of the four ceremonies, only this branch checks for a missing RoomSystemManager and
            // for a room with no pools manager before spawning.
            if (SceneSingleton<RoomSystemManager>.GetInstance())
            {
                RoomPoolsManager poolsManager = SceneSingleton<RoomSystemManager>
                    .GetInstance()
                    .GetOccupyingRoomSystem<RoomPoolsManager>(gameObject)
                    .GetValueOrDefault(null);

                if (poolsManager != null)
                {
                    PoolsManagerPool pool = poolsManager.TryGetPool(k_fireworkPoolName).GetValueOrDefault(null);
                    Maybe<PooledGameObject> particleEffect = pool.GetPooledObject(
                        pool.name,
                        transform.position,
                        Vector3.zero,
                        Vector3.one * k_fireworkSize);

                    var go = particleEffect.GetValue();

                    // GetComponentsInChildren includes the root, so every particle system in the
                    // firework hierarchy is set to play once.
                    var pSystems = go.GetComponentsInChildren<ParticleSystem>();

                    if (pSystems != null && pSystems.Length > 0)
                    {
                        for (int i = 0; i < pSystems.Length; i++)
                        {
                            //play only once
                            pSystems[i].loop = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns the collect effect and, when a parent is given and the pool returned an object, moves
    /// it under that parent.
    /// </summary>
    void StartObjectiveCompleteFireworkCeremony(Transform in_overrideParent = null)
    {
        var poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);

        PoolsManagerPool pool = poolsManager.GetValueOrDefault(null).TryGetPool(k_collectPoolName).GetValueOrDefault(null);
        Maybe<PooledGameObject> particleEffect = pool.GetPooledObject(
            pool.name,
            transform.position,
            Vector3.zero,
            Vector3.one * k_collectSize);

        if (in_overrideParent != null && particleEffect.HasValue())
        {
            particleEffect.GetValue().transform.SetParent(in_overrideParent);
            // SetParent keeps the world position by default, so the local position is zeroed to
            // snap the effect onto the parent's origin.
            particleEffect.GetValue().transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Spawns rubble and discards the returned object; looping is left as the prefab sets it.
    /// </summary>
    public void StartDestroyCeremony()
    {
        var poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);

        PoolsManagerPool pool = poolsManager.GetValueOrDefault(null).TryGetPool(k_rubblePoolName).GetValueOrDefault(null);
        pool.GetPooledObject(
            pool.name,
            transform.position,
            Vector3.zero,
            Vector3.one * k_rubbleSize);
    }
}
