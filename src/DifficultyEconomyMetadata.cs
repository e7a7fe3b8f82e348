/*
 * Loads two difficulty tables from downloaded JSON. The periodic table is exposed through getters
 * that return zero when its data is absent. The reactive table becomes a lookup, indexed by
 * failure count, of OR-ed outcome flags that accumulate as failures rise. Queries clamp the
 * failure count to the lookup's last slot. Load must run before the reactive queries, because the
 * initial one-slot lookup holds no flags and so answers false.
 */
using System.Linq;
using UnityEngine;

public class DifficultyEconomyMetadata : MonoBehaviour
{
    private class ReactiveMetadata
    {
        public class Outcomes
        {
            public int failures;
            public bool birdGift;
            public bool powerUpGift;
            public bool advice;
        }

        public Outcomes[] reactiveDifficulty;
    }

    private class PeriodicMetadata
    {
        public class Values
        {
            public int measurementPeriod = 1;
            public int measurementStart = 1;
            public float lowerThreshold;
            public float raiseThreshold;
        }

        public Values periodicDifficulty;
    }

    private static PeriodicMetadata s_periodicData = new PeriodicMetadata();

    private const string k_periodicVersion = "1.6";
    private const string k_JSONMetadataFilenamePeriodic = "Economy/PeriodicDifficulty";

    private const string k_reactiveVersion = "1.1";
    private const string k_JSONMetadataFilenameReactive = "Economy/ReactiveDifficulty";

    /// <summary>
    /// Distinct powers of two, so they can be OR-ed into one slot and tested independently.
    /// </summary>
    private const int k_shouldShowHints = 1;
    private const int k_shouldGiftPowerUp = 2;
    private const int k_shouldGiftExtraBird = 4;

    /// <summary>
    /// Starts as a single zero slot, so every outcome query answers false until LoadReactive
    /// replaces it.
    /// </summary>
    private static int[] s_failsToOutcomes = new int[1];

    public static void Load()
    {
        LoadPeriodic();
        LoadReactive();
    }

    private static void LoadPeriodic()
    {
        // Replaces the whole periodic object; the getters below still guard against its
        // periodicDifficulty member being null.
        s_periodicData = EconomyDataUtils.LoadFile<PeriodicMetadata>(k_JSONMetadataFilenamePeriodic, k_periodicVersion).GetValue();
    }

    private static void LoadReactive()
    {
        Maybe<ReactiveMetadata> maybeReactiveMetadata = EconomyDataUtils.LoadFile<ReactiveMetadata>(k_JSONMetadataFilenameReactive, k_reactiveVersion);
        ReactiveMetadata reactiveMetadata = maybeReactiveMetadata.GetValue();
        // Sorting by failure count lets the loop below walk the entries once, in step with the
        // failure counter; for example, entries at 2 (advice) and 4 (birdGift) give slots [0, 0,
        // 1, 1, 5].
        ReactiveMetadata.Outcomes[] orderedOutcomes = reactiveMetadata.reactiveDifficulty.OrderBy(x => x.failures).ToArray();
        int maxFailures = orderedOutcomes.Last().failures;
        // The array has maxFailures + 1 slots, so the entry at exactly maxFailures is also
        // stored.
        s_failsToOutcomes = new int[maxFailures + 1];
        // Not reset between slots, so a flag set at some failure count stays set for every higher
        // count.
        int mask = 0;
        for(int f = 0, i = 0; f < s_failsToOutcomes.Length; ++f)
        {
            // If two entries share the same failure count, all of them are applied at that
            // count.
            while (i<orderedOutcomes.Length && orderedOutcomes[i].failures == f)
            {
                if (orderedOutcomes[i].advice)
                    mask |= k_shouldShowHints;
                if (orderedOutcomes[i].powerUpGift)
                    mask |= k_shouldGiftPowerUp;
                if (orderedOutcomes[i].birdGift)
                    mask |= k_shouldGiftExtraBird;
                i++;
            }
            s_failsToOutcomes[f] = mask;
        }
    }

    private static bool ShouldApplyOutcome(int in_numFails, int in_outcomeMask)
    {
        int assistanceTier = CalculateAssistanceTier(in_numFails);
        int mask = s_failsToOutcomes[assistanceTier];
        // True if any bit of the requested mask is set in the slot for that tier.
        return (mask & in_outcomeMask) > 0;
    }

    public static int CalculateAssistanceTier(int in_numFails)
    {
        // Clamps to the last slot, so with a five-slot lookup, 9 failures give tier 4; the count
        // is expected to be non-negative.
        return Mathf.Min(in_numFails, s_failsToOutcomes.Length - 1);
    }

    public static bool ShouldGiftExtraShot(int in_numFails)
    {
        return ShouldApplyOutcome(in_numFails, k_shouldGiftExtraBird);
    }

    public static bool ShouldGiftPowerUp(int in_numFails)
    {
        return ShouldApplyOutcome(in_numFails, k_shouldGiftPowerUp);
    }

    public static int GetPeriodicEvaluationWindow()
    {
        // Null when the JSON had no periodicDifficulty object, in which case each getter returns
        // zero.
        if(s_periodicData.periodicDifficulty == null)
        {
            return 0;
        }

        return s_periodicData.periodicDifficulty.measurementPeriod;
    }

    public static float GetLowerDifficultyFailPerLevelThreshold()
    {
        if(s_periodicData.periodicDifficulty == null)
        {
            return 0.0f;
        }

        return s_periodicData.periodicDifficulty.lowerThreshold;
    }

    public static float GetRaiseDifficultyFailPerLevelThreshold()
    {
        if(s_periodicData.periodicDifficulty == null)
        {
            return 0.0f;
        }

        return s_periodicData.periodicDifficulty.raiseThreshold;
    }

    public static int GetMesuarementStartLevelIndex()
    {
        if(s_periodicData.periodicDifficulty == null)
        {
            return 0;
        }

        int startLevel = s_periodicData.periodicDifficulty.measurementStart;

        // measurementStart is 1-based in the data, and subtracting 1 gives a 0-based index, so the
        // default of 1 gives 0.
        return startLevel - 1;
    }
}
