using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// System to manage a room's prizes, assigning rewards to a 
/// level segment's reward spawn point, and collecting those
/// rewards when the flash wave hits the reward game objects.
/// </summary>
/// <remarks>
/// The rewards are stored in a list of arrays, where the 
/// list index is the segment number that the reward is 
/// assigned to, and the array contains the reward/s for that
/// segment.
/// </remarks>
public class RoomRewardsSystem : SceneSingleton<RoomRewardsSystem> 
{
	private const string k_poolObjectName = "RoomRewardItemPool";
    private const string k_rewardItemName = "RoomRewardItem";

    private const string k_explosionPoolName = "FlashWaveParticlePool";
    private const string k_explosionObject = "CFXM4 Wave Explosion NoAutoDestroy";
    private static readonly Vector3 k_explosionOffset = new Vector3(0f, 1f, 0f);

    private const string k_spawnPointName = "RewardSpawnPoint";
    private const string k_explosionParticlesPoolName = "ImpactGenericParticlesPool";
    private const string k_explosionObjectName = "DustEffect";

    private const float k_endMagnitude = 2; // How far the target the rewards should travel is from the spawn point
    private const float k_heightOffset = 0.5f; // How much to offset the spawn point by

    private const float k_distributionAngle = 90f; // Total angle rewards spread across
    private const float k_collectSequenceDelay = 0.1f; // Delay between rewards jumping
    private const float k_explosionWaitTime = 0.4f; // Wait for rewards to jump before exploding
    private const float k_explosionScale = 5f; // Scale of the particle system

    /// <summary>
    /// List of all rewards per segment, where the index is
    /// the segment number and the array is the reward/s
    /// for that segment.
    /// </summary>
    private List<InventoryEconomyMetadata.Resource[]> m_roomRewards = new List<InventoryEconomyMetadata.Resource[]>();
    private List<RoomRewardItemController> m_activeRewards = new List<RoomRewardItemController>();


    private void Start()
    {
        // Generate all rewards for each of the level's segments
        LevelsListSystem.LevelInfo levelInfo =
            AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
        GenerateRoomRewards(levelInfo);

        AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete += SpawnAwardPrizes;
    }


    /// <summary>
    /// Generate all of the rewards for the level, storing
    /// them into a list accessed by segment number.
    /// </summary>
    /// <param name="in_levelInfo">Info for this level.</param>
    private void GenerateRoomRewards(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // Clear out the old rewards, in case of a restart.
        m_roomRewards.Clear();

        // Get the number of rooms
        LevelConfig levelConfig = LevelConfigUtil.Load(in_levelInfo.LevelName);
        int levelNumberOfSegments = levelConfig.GetNumberRooms();

        // Generate a prize for each room
        for (int i = 0; i < levelNumberOfSegments; i++)
        {
            var generator = RoomRewardsEconomyMetadata.CreateGeneratorForRoom(in_levelInfo, i);
            m_roomRewards.Add(generator.GenerateNextRoomPrizes());
        }
    }


    public override void OnRelease()
    {
        if (AppSingleton<ObjectiveSystem>.GetInstance() != null)
        {
            AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete -= SpawnAwardPrizes;
        }
    }


    /// <summary>
    /// Spawn the rewards for this segment at the segment's
    /// spawn point.
    /// </summary>
    /// <param name="in_roomIndex">The number of the segment being rewarded.</param>
    public void SpawnAwardPrizes(int in_roomIndex)
    {
        // OnRoomComplete passes a 1-based room number, so it is shifted to index m_roomRewards,
        // e.g. room 1 reads entry 0.
        int roomIndex = in_roomIndex - 1;

        // The last room never gives rewards or opens its doors: with 5 rooms, indices 0 to 3 pass
        // and index 4 is skipped. A room number of 0 gives -1 and passes this test, but would fail
        // at the list lookup further down.
        if (roomIndex < m_roomRewards.Count - 1)
        {

            // The lock break and door opening play even when the room has no rewards, because both
            // run before the empty-rewards return.
            RoomTransitionCeremony currentSegment =
                SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().GetComponentInChildren<RoomTransitionCeremony>();
            currentSegment.PlayLockBreakAnim();
            currentSegment.StartDoorOpeningAnimation();

            // Get the spawn point for the rewards
            Maybe<GameObject> spawnPoint =
                GameObjectUtils.FindChildByName(
                    SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().gameObject,
                    k_spawnPointName);
            // The spawn point must exist in the segment; a missing child gives a default value and
            // the next line then fails.
            GameObject rewardSpawnPoint = spawnPoint.GetValueOrDefault();
            Vector3 spawnPos = rewardSpawnPoint.transform.position;
            
            Maybe<RoomPoolsManager> maybePoolManager =
                SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();

            Maybe<PoolsManagerPool> pool = maybePoolManager.GetValue().TryGetPool(k_explosionPoolName);
            // The flash wave plays at the spawn point before the reward check, so an empty reward
            // room still shows it.
            pool.GetValue().GetPooledObject(k_explosionObject, spawnPos, Vector3.one, Vector3.one);

            // Get the rewards this room should give out
            InventoryEconomyMetadata.Resource[] rewards = m_roomRewards[roomIndex];

            // If there are no rewards, don't spawn any particles
            if (rewards.Length <= 0)
            {
                return;
            }

            // Get the pool for spawning reward particles
            pool = maybePoolManager.GetValue().TryGetPool(k_poolObjectName);

            // For a given number of rewards, calculate the angle spread and position of each particle relative to spawn
            // Particles spread evenly across the distribution angle around the spawn point
            float startingAngle = 0f; // The angle from the starting point
            // Rewards are spaced one step apart inside the 90 degree fan, with the gaps to both
            // edges equal. For 3 rewards the step is 90 / 4 = 22.5.
            startingAngle = k_distributionAngle / (rewards.Length + 1);

            // Move the spawn point to start from the left
            rewardSpawnPoint.transform.Rotate(0f, 0f, -45f + startingAngle);

            // Loop through number of required spawns, manipulating the spawn point by the above parameters
            float timeDelay = 0f;
            
            // Each reward is added to the staging inventory at once, before its animation plays,
            // so the grant does not depend on the visual being collected.
            for (int i = 0; i < rewards.Length; ++i)
            {
                // Let the player collect the reward
                SceneSingleton<StagingInventory>.GetInstance().GetStorage().
                    AddItem(rewards[i].Type, rewards[i].Amount, false);

                // Spawn the reward
                Maybe<PooledGameObject> reward = pool.GetValue().GetPooledObject(k_rewardItemName, spawnPos, Vector3.zero, Vector3.one);
                // The pooled reward item must carry a RoomRewardItemController; m_activeRewards
                // keeps it until CollectRewards plays its collection animation.
                var rewardItem = reward.GetValue().GetComponent<RoomRewardItemController>();
                m_activeRewards.Add(rewardItem);
                
                // Set the ending move spawn point for the reward
                Vector3 end = spawnPos + rewardSpawnPoint.transform.up * k_endMagnitude;
                // The target is k_endMagnitude (2) units along the rotated up direction, then
                // raised 0.5 on world Y.
                end += new Vector3(0, k_heightOffset, 0);

                // Set the spawn variable
                InventoryItemType type = rewards[i].Type;
                // InitSpawn runs right away, while the jump animation only starts after the
                // scheduled delay below.
                rewardItem.InitSpawn(type);

                // Spawn the reward after a delay
                StartCoroutine(CoroutineUtils.Schedule(k_collectSequenceDelay + timeDelay, () =>
                    {
                        // spawnPos and end are declared inside the loop body, so each scheduled
                        // call uses its own reward's values.
                        rewardItem.PlaySpawnAnimation(spawnPos, end);
                    }));

                // Update rotation
                rewardSpawnPoint.transform.Rotate(0f, 0f, startingAngle);
                // Rewards jump one after another, 0.1 apart: the first at 0.1, the second at 0.2,
                // and so on.
                timeDelay += k_collectSequenceDelay;
            }

            // Let all the rewards fly and then spawn one explosion for everything
            StartCoroutine(CoroutineUtils.Schedule(k_explosionWaitTime, () =>
                {
                    // Get the pool for spawning reward particles
                    pool = maybePoolManager.GetValue().TryGetPool(k_explosionParticlesPoolName);
                    // The dust effect is scheduled at a fixed 0.4 regardless of reward count. With
                    // 4 or more rewards it fires before the later rewards jump.
                    pool.GetValue().GetPooledObject(k_explosionObjectName, rewardSpawnPoint.transform.position + k_explosionOffset, Vector3.zero,
                                                   Vector3.one * k_explosionScale);
                }));
        }
    }


    /// <summary>
    /// Collect any of the remaining in-level rewards that should
    /// be collected , e.g. if the room is completed before the 
    /// flash wave explosion reaches the rewards.
    /// </summary>
    public void CollectRewards()
    {
        // Cycle through the rewards and play the collection animation on them
        for (int i = 0; i < m_activeRewards.Count; i++)
        {
            // The list is cleared after the loop, so each active reward gets the collection
            // animation only once per spawn.
            m_activeRewards[i].PlayCollectionAnim();
        }

        // Clear out the old particles
        m_activeRewards.Clear();
    }
}
