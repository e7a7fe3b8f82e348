/*
 * Loads timed reward settings from versioned economy JSON and draws payouts from them. A draw
 * makes a weighted pick of an index into the parallel type, range and weight arrays, then rolls an
 * amount. Load must run before any getter, because the default instance has no timedReward.
 */
using UnityEngine;

public static class TimedRewardsEconomyMetadata
{
    private class TimedRewardsMetadata
    {
        public RewardsContainer timedReward;

        public class RewardsContainer
        {
            public int maxBoxes;
            public int rechargeSeconds;
            public string[] rewardTypes;
            public int[] rewardMaximums;
            public int[] rewardMinimums;
            public float[] rewardWeightings;
            public int[] reminderNotifTimings;
        }
    }

    const string k_version = "1.0";
    static readonly string k_timedRewardsMetadataFiles = "Economy/TimedRewards";

    static TimedRewardsMetadata m_data = new TimedRewardsMetadata();

    public static void Load()
    {
        m_data = EconomyDataUtils.LoadFile<TimedRewardsMetadata>(k_timedRewardsMetadataFiles, k_version).GetValue();
    }

    public static Payout GetTimedRewardPayout()
    {
        // The weights array serves both as the items and, through the index, as their weights.
        int rewardIndex = MathUtils.GetWeightedRandomIndicesFromArray(m_data.timedReward.rewardWeightings, 1, (payout, index) => m_data.timedReward.rewardWeightings[index])[0];
        // The +1 makes the maximum inclusive, so min 5 and max 10 give 5 to 10.
        int rewardAmount = UnityEngine.Random.Range(m_data.timedReward.rewardMinimums[rewardIndex], m_data.timedReward.rewardMaximums[rewardIndex] + 1);
        return new Payout(InventoryItemTypeUtils.Convert(m_data.timedReward.rewardTypes[rewardIndex]), rewardAmount);
    }

    public static int GetRewardRechargeTimeSeconds()
    {
        return m_data.timedReward.rechargeSeconds;
    }

    public static int GetMaxConcurrentRewards()
    {
        return m_data.timedReward.maxBoxes;
    }

    public static int[] GetNotificationReminderTimings()
    {
        // The stored array itself is returned, so any change a caller makes alters the loaded
        // data.
        return m_data.timedReward.reminderNotifTimings;
    }
}
