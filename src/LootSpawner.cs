/*
 * Drops pooled loot from an object whose health reaches zero. OnRoomStart resolves the level's
 * info, its adaptive difficulty and the pools manager of the room this object occupies. Spawn asks
 * the economy metadata for a drop, takes that many reward objects from the matching pool, scatters
 * them over the collider's bounds with a random push and starts their auto collection. The
 * returned array holds only objects actually spawned.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpawnerHealthResponder))]
public class LootSpawner : RoomBehaviour, IDebrisSpawner
{
    [Tooltip("Which economy type describes the loot that this object can drop?")]
    public LootDropEconomyMetadata.Type m_dropDataType;

    /// <summary>
    /// MEDIUM holds until OnRoomStart sets the level's difficulty.
    /// </summary>
    private AdaptiveDifficultySystem.Difficulty m_difficulty = AdaptiveDifficultySystem.Difficulty.MEDIUM;

    private Collider m_objectCollider;

    private LevelsListSystem.LevelInfo m_levelInfo;

    /// <summary>
    /// Y min and max are both 150, so every drop gets exactly 150 upward; X and Z each fall between
    /// -25 and 25.
    /// </summary>
    private const float k_maxRandomXForce = 25f;

    private const float k_maxRandomYForce = 150f;

    private const float k_maxRandomZForce = 25f;

    private const float k_minRandomXForce = -25f;

    private const float k_minRandomYForce = 150f;

    private const float k_minRandomZForce = -25f;

    private Maybe<RoomPoolsManager> m_poolsManager = Maybe<RoomPoolsManager>.None();

    protected sealed override void OnRoomAwake()
    {
        // The first collider found on this object or its children sets the area loot appears in.
        this.m_objectCollider = base.GetComponentInChildren<Collider>();
    }

    protected sealed override void OnRoomStart()
    {
        this.m_levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
        this.m_difficulty = AppSingleton<AdaptiveDifficultySystem>.GetInstance().GetLevelDifficulty(this.m_levelInfo);
        this.InitialisePoolsManagerReference();
    }

    private void InitialisePoolsManagerReference()
    {
        var roomSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(base.gameObject);
        this.m_poolsManager = roomSystem;
    }

    public GameObject[] Spawn(float in_health)
    {
        // Any other health, negatives included, falls through to the empty array below.
        if (in_health == 0f)
        {
            var lootDrop = LootDropEconomyMetadata.GetLootDrop(this.m_levelInfo, this.m_dropDataType, this.m_difficulty);
            if (lootDrop.HasValue())
            {
                LootDropEconomyMetadata.LootDrop drop = lootDrop.GetValue();
                // For a drop named Coin, the pool is CoinPool and each object is CoinPoolReward.
                string poolName = drop.Name + "Pool";
                string objectName = poolName + "Reward";
                int amount = drop.Amount;
                // Looks the manager up again if OnRoomStart found none.
                if (!this.m_poolsManager.HasValue())
                {
                    this.InitialisePoolsManagerReference();
                }
                RoomPoolsManager poolsManager = this.m_poolsManager.GetValue();
                var poolLookup = poolsManager.TryGetPool(poolName);
                // A missing pool spawns nothing.
                if (!poolLookup.HasValue())
                {
                    return new GameObject[0];
                }
                PoolsManagerPool pool = poolLookup.GetValue();
                var spawnedObjects = new GameObject[amount];
                for (int i = 0; i < amount; i++)
                {
                    // Raised by half the Y extent; X and Z get Random.Range(0, e) - e/2, so an
                    // extent of 2 gives an offset between -1 and 1.
                    Vector3 position = this.m_objectCollider.bounds.center;
                    position.y += this.m_objectCollider.bounds.extents.y * 0.5f;
                    position.x += UnityEngine.Random.Range(0f, this.m_objectCollider.bounds.extents.x) - this.m_objectCollider.bounds.extents.x * 0.5f;
                    position.z += UnityEngine.Random.Range(0f, this.m_objectCollider.bounds.extents.z) - this.m_objectCollider.bounds.extents.z * 0.5f;
                    var pooledObject = pool.GetPooledObject(objectName, position, Vector3.zero, Vector3.one);
                    // When the pool runs out, the first i objects are copied into a shorter array
                    // so no slot is null.
                    if (!pooledObject.HasValue())
                    {
                        var result = new GameObject[i];
                        Array.Copy(spawnedObjects, result, i);
                        return result;
                    }
                    PooledGameObject pooledLoot = pooledObject.GetValue();
                    GameObject lootObject = pooledLoot.gameObject;

                    Rigidbody body = lootObject.GetComponent<Rigidbody>();
                    Vector3 force = new Vector3(UnityEngine.Random.Range(k_minRandomXForce, k_maxRandomXForce), UnityEngine.Random.Range(k_minRandomYForce, k_maxRandomYForce), UnityEngine.Random.Range(k_minRandomZForce, k_maxRandomZForce));
                    // Clears old velocity before the push; AddForce uses the default Force mode.
                    body.velocity = Vector3.zero;
                    body.AddForce(force);
                    // The collectable sits on a child of the body, matching LootCollectable
                    // finding its Rigidbody in a parent and releasing that parent.
                    LootCollectable collectable = lootObject.GetComponentInChildren<LootCollectable>();
                    collectable.AutoCollect();
                    spawnedObjects[i] = lootObject;
                }
                return spawnedObjects;
            }
        }
        return new GameObject[0];
    }
}
