/*
 * Builds parallel arrays of gift payouts and their weights from a downloaded JSON list, then picks
 * one payout at random, weighted by those values. Load fills both arrays at the same indices, so
 * weight i belongs to payout i. ChooseGiftPayout relies on Load having filled both arrays first.
 */
using System;

public static class GiftingEconomyMetadata
{
    private class Metadata
    {
        public class Item
        {
            public string giftType = string.Empty;
            public int amount;
            public float probability;
        }

        public Item[] gifting;
    }
    
    private const string k_version = "2.0";
    private const string k_JSONMetadataFilename = "Economy/Gifting";

    private static Payout[] m_payouts;
    private static float[] m_probabilities;

    public static void Load()
    {
        Maybe<Metadata> maybeMetadata = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);
        Metadata metadata = maybeMetadata.GetValue();
        // Both arrays are sized from the same count, which keeps them the same length.
        int count = metadata.gifting.Length;

        m_payouts = new Payout[count];
        m_probabilities = new float[count];

        for(int i = 0; i < count; ++i)
        {
            Metadata.Item item = metadata.gifting[i];
            m_payouts[i] = new Payout(InventoryItemTypeUtils.Convert(item.giftType), item.amount);
            m_probabilities[i] = item.probability;
        }
    }

    public static Payout ChooseGiftPayout()
    {
        bool validArrays = (m_payouts.Length == m_probabilities.Length) && m_payouts.Length > 0;
        // Requests a single weighted index, and the lambda looks up each payout's weight by its
        // position in the parallel weight array.
        int index = MathUtils.GetWeightedRandomIndicesFromArray(m_payouts, 1, (payout, index1) => m_probabilities[index1])[0];
        return m_payouts[index];
    }
}
