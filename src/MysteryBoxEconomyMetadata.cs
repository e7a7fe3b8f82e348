/*
 * Loads mystery box prize sets from versioned economy JSON and turns item names into item types
 * once, at load. It then builds per-level generators that each draw one weighted random prize.
 * Within a set, the arrays are parallel: one index describes one prize across all of them. Each
 * generator works on a shallow copy of its set with its own copy of the probabilities, so rewards
 * the player has not seen can be zeroed without touching the loaded data. With no metadata or no
 * matching set, a generator picks from a fixed fallback list instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MysteryBoxEconomyMetadata
{
    const string k_version = "2.3";
    const string k_JSONMetadataFilename = "Economy/MysteryBox"; //Metadata filename

    static Metadata m_metadata = null; //Metadata container instance

    public static void Load()
    {
        Maybe<Metadata> maybeData = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);

        m_metadata = maybeData.GetValue();

        foreach (var metaSet in m_metadata.mysteryBoxSets)
        {
            // Conversion keeps the order, so index i of convertedItemTypes lines up with index i
            // of the weight, range and value arrays.
            metaSet.Value.convertedItemTypes = metaSet.Value.mysteryItems.Select(x => InventoryItemTypeUtils.Convert(x)).ToArray();

            //We have no need for this string array anymore. 
            //  Each array index in each value is now associated with the index in convertedItemTypes
            metaSet.Value.mysteryItems = null;
        }
    }

    public static Generator CreateGeneratorForLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // A level with no set id passes a default id. Any id not found in the dictionary gives a
        // null set and the fallback prizes.
        return CreateGeneratorForSet(LevelEconomyMetadata.GetMysteryBoxSetForLevel(in_levelInfo).GetValueOrDefault(string.Empty));
    }

    static Generator CreateGeneratorForSet(string in_setId)
    {
        Metadata.Set inputSet = null;

        if(m_metadata != null)
        {
            // TryGetValue leaves inputSet null when the id is absent.
            m_metadata.mysteryBoxSets.TryGetValue(in_setId, out inputSet);
        }

        Generator generator = new Generator(inputSet, in_setId);
        // This must follow construction, because the constructor's probability clone is what the
        // filter zeroes.
        FilterLockedRewards(ref generator);

        return generator;
    }

    /// <summary>
    /// Zero weights go into the generator's own copy of the weights, not the loaded set.
    /// </summary>
    static void FilterLockedRewards(ref Generator inout_generator)
    {
        // A null set yields None, so NegatePrize, which needs a set, is never reached here.
        var prizeSet = inout_generator.GetPrizeSet();

        if (prizeSet.HasValue())
        {
            PlayerInventory inventory = AppSingleton<PlayerInventory>.GetInstance();

            foreach (var item in prizeSet.GetValue())
            {
                if(!inventory.HasSeenReward(item))
                {
                    // Every index holding this type is zeroed, so duplicate entries are all
                    // removed from the draw.
                    inout_generator.NegatePrize(item);
                }
            }
        }
    }

    public class Metadata
    {
        public Dictionary<string, Set> mysteryBoxSets;

        public class Set
        {
            public int[]                itemValues;
            public string[]             mysteryItems;

            public InventoryItemType[]  convertedItemTypes;

            public int[]                mysteryMaximums;
            public int[]                mysteryMinimums;
            public float[]              mysteryProbabilities;

            public object MemberwiseCopy()
            {
                // MemberwiseClone is protected, so this public wrapper exposes it. The copy is
                // shallow, so array fields still point at the loaded arrays.
                return MemberwiseClone();
            }
        }
    }

    public class Generator
    {
        readonly Metadata.Set m_set;
        readonly string m_setId;

        public Generator(Metadata.Set in_set, string in_setID)
        {
            m_set = in_set;
            if (in_set != null)
            {
                // Only the probabilities are cloned, because they are the only array a generator
                // writes. The other arrays stay shared with the metadata.
                m_set = (Metadata.Set)in_set.MemberwiseCopy();
                m_set.mysteryProbabilities = (float[])in_set.mysteryProbabilities.Clone();
            }
            m_setId = in_setID;
        }

        static readonly InventoryItemType[] k_fallbackItems = new InventoryItemType[]
        {
            InventoryItemType.GRIND_CURRENCY,
            InventoryItemType.POWERUP_AIMLINE,
            InventoryItemType.POWERUP_ICEWAND,
            InventoryItemType.POWERUP_STICKY,
            InventoryItemType.POWERUP_WARP,
            InventoryItemType.POWERUP_BOUNCY,
        };

        public InventoryEconomyMetadata.Resource GenerateNextPrize()
        {
            if(m_set != null)
            {
                // Picks one index, weighted by that index's probability, so a zeroed prize is
                // weighted at zero.
                int winningIndex = MathUtils.GetWeightedRandomIndicesFromArray(
                    m_set.convertedItemTypes, 
                    1, 
                    (type, index) =>
                    {
                        return m_set.mysteryProbabilities[index];
                    })[0];

                // The int overload of Random.Range excludes its maximum, so min 2 and max 5 yield
                // 2, 3 or 4.
                int winningCount = UnityEngine.Random.Range(m_set.mysteryMinimums[winningIndex], m_set.mysteryMaximums[winningIndex]);
                return new InventoryEconomyMetadata.Resource(m_set.convertedItemTypes[winningIndex],
                                                             winningCount,
                                                             m_set.itemValues[winningIndex]);
            }

            // Random here is UnityEngine.Random. Range(0, 6) returns an index from 0 to 5, and the
            // fallback prize always has count 1.
            InventoryItemType fallbackItemType = k_fallbackItems[Random.Range(0, k_fallbackItems.Length)];
            return new InventoryEconomyMetadata.Resource(fallbackItemType, 1);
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
            // This expects a non-null set. Callers go through GetPrizeSet first.
            for (int i = 0; i < m_set.convertedItemTypes.Length; i++)
            {
                if(m_set.convertedItemTypes[i] == in_item)
                {
                    m_set.mysteryProbabilities[i] = 0f;
                }
            }
        }
    }
}
