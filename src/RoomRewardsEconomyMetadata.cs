/*
 * Loads room reward sets from versioned economy JSON, converts item names to item types at load,
 * and hands out a generator per room. Unlike the mystery box, each entry is rolled on its own, so
 * one call can return none, one or several rewards. Rewards the player has not seen are skipped
 * while generating rather than filtered in advance. A generator keeps the loaded set itself
 * without copying it, so NegatePrize changes the shared metadata for every generator of that set,
 * now and later.
 */
using System.Collections.Generic;
using System.Linq;

public static class RoomRewardsEconomyMetadata
{
    const string k_version = "1.1";
    const string k_JSONMetadataFilename = "Economy/RoomRewards"; //Metadata filename

    static Metadata m_metadata = null; //Metadata container instance

    public static void Load()
    {
        Maybe<Metadata> maybeData = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);

        m_metadata = maybeData.GetValue();

        foreach (var metaSet in m_metadata.roomRewardSets)
        {
            // The conversion keeps index order, so the probability, range and value arrays still
            // line up with convertedItemTypes.
            metaSet.Value.convertedItemTypes = metaSet.Value.roomItems.Select(x => InventoryItemTypeUtils.Convert(x)).ToArray();

            //We have no need for this string array anymore. 
            //  Each array index in each value is now associated with the index in convertedItemTypes
            metaSet.Value.roomItems = null; 
        }
    }

    public static Generator CreateGeneratorForRoom(LevelsListSystem.LevelInfo in_levelInfo, int in_roomIndex)
    {
        // The room index reaches the level metadata lookup, so rooms of one level can map to
        // different sets. An id missing from the dictionary gives a null set.
        return CreateGeneratorForSet(LevelEconomyMetadata.GetRoomRewardSetForRoom(in_levelInfo, in_roomIndex).GetValueOrDefault(string.Empty));
    }

    static Generator CreateGeneratorForSet(string in_setId)
    {
        Metadata.Set inputSet = null;

        if(m_metadata != null)
        {
            m_metadata.roomRewardSets.TryGetValue(in_setId, out inputSet);
        }

        // The set is passed by reference, not copied.
        return new Generator(inputSet, in_setId);
    }

    public class Metadata
    {
        public Dictionary<string, Set> roomRewardSets;

        public class Set
        {
            public string[]             roomItems;
            public InventoryItemType[]  convertedItemTypes;

            public float[]              roomProbabilities;
            public int[]                roomMinimums;
            public int[]                roomMaximums;
            public int[]                itemValues;
        }
    }

    public class Generator
    {
        readonly Metadata.Set m_set;
        readonly string m_setId;

        public Generator(Metadata.Set in_set, string in_setID)
        {
            m_set = in_set;
            m_setId = in_setID;
        }

        public InventoryEconomyMetadata.Resource[] GenerateNextRoomPrizes()
        {
            List<InventoryEconomyMetadata.Resource> returnList = new List<InventoryEconomyMetadata.Resource>();

            if(m_set != null)
            {
                //Iterate over each possible reward and determine if it should be rewarded
                //  The chance needed to win an individual reward is defined in the roomProbabilities array
                //    and the relationship of rewards is defined, again, in each array index.
                for (int index = 0; index < m_set.convertedItemTypes.Length; index++)
                {
                    var itemType = m_set.convertedItemTypes[index];
                    // This inventory check runs on every call, so a reward starts appearing as
                    // soon as the player has seen it.
                    if(!AppSingleton<PlayerInventory>.GetInstance().HasSeenReward(itemType))
                    {
                        continue;
                    }

                    // Random.value lies in [0, 1], so a probability of 0 never selects, and 0.25
                    // selects about one roll in four.
                    bool isSelected = UnityEngine.Random.value < m_set.roomProbabilities[index];

                    if(isSelected)
                    {
                        // The maximum is exclusive: min 10 and max 20 give 10 to 19.
                        int coinCount = UnityEngine.Random.Range(m_set.roomMinimums[index], m_set.roomMaximums[index]);
                        returnList.Add(new InventoryEconomyMetadata.Resource(
                            itemType,
                            coinCount,
                            m_set.itemValues[index]));
                    }
                }

                // The result is an empty array, not null, when nothing is selected.
                return returnList.ToArray();
            }

            // A null set also yields an empty array.
            return returnList.ToArray();
        }

        public string GetSetID()
        {
            return m_setId;
        }

        public Maybe<InventoryItemType[]> GetPrizeSet()
        {
            if(m_set != null)
            {
                return m_set.convertedItemTypes.ToMaybe();
            }

            return Maybe<InventoryItemType[]>.None();
        }

        public void NegatePrize(InventoryItemType in_item)
        {
            for (int i = 0; i < m_set.convertedItemTypes.Length; i++)
            {
                if(m_set.convertedItemTypes[i] == in_item)
                {
                    // This writes into the shared loaded set, so the change lasts beyond this
                    // generator. It expects a non-null set.
                    m_set.roomProbabilities[i] = 0f;
                }
            }
        }
    }
}
