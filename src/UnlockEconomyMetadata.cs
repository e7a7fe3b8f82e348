/*
 * Holds the level thresholds and award amounts that unlock powerups, powerup buffs and birds, read
 * from an economy data file. Load fills two static dictionaries keyed by Unlockable from the
 * per-item records, and every query method reads those dictionaries, so Load has to run first. An
 * item counts as unlocked once the player's recorded progress on an island reaches the level
 * stored for that island. Conversion helpers translate between Unlockable, inventory item types
 * and bird types, so callers can ask about unlocks in their own terms.
 */
using System.Collections.Generic;

public static class UnlockEconomyMetadata
{
    public class UnlockMetadata
    {
        public class ItemUnlockInfo
        {
            /// <summary>
            /// Level numbers for the two islands. ExtractAndAddUnlockInfo copies them into
            /// m_unlockLevels under the keys "BirdIsland" and "PigIsland".
            /// </summary>
            public int birdIsland;
            public int pigIsland;
            /// <summary>
            /// Copied into m_awardAmountsOnUnlock. GetUnlockAwardAmount returns it.
            /// </summary>
            public int unlockAmount;
        }
        public class Data
        {
            /// <summary>
            /// Load reads each field into one Unlockable value. The names do not all match: Bounce
            /// feeds BOUNCY and BounceBuff feeds BOUNCY_BUFF. A field left null means that
            /// unlockable gets no entries at all.
            /// </summary>
            public ItemUnlockInfo Aimline;
            public ItemUnlockInfo Warp;
            public ItemUnlockInfo Icewand;
            public ItemUnlockInfo Sticky;
            public ItemUnlockInfo Bounce;

            public ItemUnlockInfo Bomb;
            public ItemUnlockInfo Chuck;
            public ItemUnlockInfo Terence;

            public ItemUnlockInfo AimlineBuff;
            public ItemUnlockInfo WarpBuff;
            public ItemUnlockInfo IcewandBuff;
            public ItemUnlockInfo StickyBuff;
            public ItemUnlockInfo BounceBuff;
            public ItemUnlockInfo RedBuff;
            public ItemUnlockInfo BombBuff;
            public ItemUnlockInfo ChuckBuff;
            public ItemUnlockInfo TerenceBuff;
        }

        public Data unlocks = new Data();
    }

    /// <summary>
    /// Passed to the file loader together with the file path.
    /// </summary>
    const string k_version = "1.2";

    /// <summary>
    /// Stays null until Load runs. Every lookup before that throws a NullReferenceException. The
    /// inner dictionary maps an island key to the level number that unlocks the item there.
    /// </summary>
    static Dictionary<Unlockable, Dictionary<string, int>> m_unlockLevels = null;
    static Dictionary<Unlockable, int> m_awardAmountsOnUnlock = null;

    static readonly string k_metadataFile = "Economy/Unlocks";

    /// <summary>
    /// GetUnlockedItemForLevel scans these values by their integer order, from 0 up to TOTAL.
    /// Reordering them changes which item wins when two items share a level. TOTAL is only the
    /// count and has no data.
    /// </summary>
    public enum Unlockable
    {
        AIMLINE,
        WARP,
        ICEWAND,
        STICKY,
        BOUNCY,

        AIMLINE_BUFF,
        WARP_BUFF,
        ICEWAND_BUFF,
        STICKY_BUFF,
        BOUNCY_BUFF,

        CHUCK,
        BOMB,
        TERENCE,

        RED_BUFF,
        CHUCK_BUFF,
        BOMB_BUFF,
        TERENCE_BUFF,

        TOTAL
    }

    /// <summary>
    /// Creates fresh dictionaries on each call, so calling Load again replaces the earlier data
    /// instead of adding duplicate keys. Duplicate keys would make Dictionary.Add throw.
    /// </summary>
    public static void Load()
    {
        Maybe<UnlockMetadata> metadata = EconomyDataUtils.LoadFile<UnlockMetadata>(k_metadataFile, k_version);
        UnlockMetadata unlockdata = metadata.GetValue();

        m_unlockLevels = new Dictionary<Unlockable, Dictionary<string, int>>();
        m_awardAmountsOnUnlock = new Dictionary<Unlockable, int>();

        ExtractAndAddUnlockInfo(Unlockable.AIMLINE, unlockdata.unlocks.Aimline);
        ExtractAndAddUnlockInfo(Unlockable.AIMLINE_BUFF, unlockdata.unlocks.AimlineBuff);
        ExtractAndAddUnlockInfo(Unlockable.BOMB, unlockdata.unlocks.Bomb);
        ExtractAndAddUnlockInfo(Unlockable.BOMB_BUFF, unlockdata.unlocks.BombBuff);
        ExtractAndAddUnlockInfo(Unlockable.BOUNCY, unlockdata.unlocks.Bounce);
        ExtractAndAddUnlockInfo(Unlockable.BOUNCY_BUFF, unlockdata.unlocks.BounceBuff);
        ExtractAndAddUnlockInfo(Unlockable.CHUCK, unlockdata.unlocks.Chuck);
        ExtractAndAddUnlockInfo(Unlockable.CHUCK_BUFF, unlockdata.unlocks.ChuckBuff);
        ExtractAndAddUnlockInfo(Unlockable.ICEWAND, unlockdata.unlocks.Icewand);
        ExtractAndAddUnlockInfo(Unlockable.ICEWAND_BUFF, unlockdata.unlocks.IcewandBuff);
        ExtractAndAddUnlockInfo(Unlockable.RED_BUFF, unlockdata.unlocks.RedBuff);
        ExtractAndAddUnlockInfo(Unlockable.STICKY, unlockdata.unlocks.Sticky);
        ExtractAndAddUnlockInfo(Unlockable.STICKY_BUFF, unlockdata.unlocks.StickyBuff);
        ExtractAndAddUnlockInfo(Unlockable.TERENCE, unlockdata.unlocks.Terence);
        ExtractAndAddUnlockInfo(Unlockable.TERENCE_BUFF, unlockdata.unlocks.TerenceBuff);
        ExtractAndAddUnlockInfo(Unlockable.WARP, unlockdata.unlocks.Warp);
        ExtractAndAddUnlockInfo(Unlockable.WARP_BUFF, unlockdata.unlocks.WarpBuff);
    }

    /// <summary>
    /// A null record is skipped, so that unlockable has no key in either dictionary. GetUnlockInfo
    /// and GetUnlockAwardAmount then throw KeyNotFoundException for it.
    /// </summary>
    static void ExtractAndAddUnlockInfo(Unlockable in_unlockableType, UnlockMetadata.ItemUnlockInfo in_info)
    {
        if (in_info != null)
        {
            // These key strings are what IsUnlocked and HasSeenUnlockableOnAnotherIsland compare
            // against island names. Only islands named exactly "BirdIsland" or "PigIsland" can
            // ever match.
            Dictionary<string, int> info = new Dictionary<string, int>();
            info.Add("BirdIsland", in_info.birdIsland);
            info.Add("PigIsland", in_info.pigIsland);

            m_unlockLevels.Add(in_unlockableType, info);
            m_awardAmountsOnUnlock.Add(in_unlockableType, in_info.unlockAmount);
        }
    }

    /// <summary>
    /// Uses the indexer, so it throws KeyNotFoundException for an unlockable whose record was
    /// missing. Callers get the stored dictionary itself, not a copy.
    /// </summary>
    public static Dictionary<string, int> GetUnlockInfo(Unlockable in_unlockType)
    {
        return m_unlockLevels[in_unlockType];
    }

    public static Dictionary<string, int> GetUnlockInfo(InventoryItemType in_itemType)
    {
        return GetUnlockInfo(ConvertInventoryItemTypeToUnlockable(in_itemType).GetValue());
    }

    /// <summary>
    /// Returns the first unlockable, in enum order, whose level on the given island equals
    /// in_levelNum. For example, if AIMLINE and WARP both unlock at level 5 on "BirdIsland", asking
    /// for (5, "BirdIsland") returns AIMLINE. Because it calls GetUnlockInfo for every value, one
    /// missing record makes the whole scan throw.
    /// </summary>
    public static Maybe<Unlockable> GetUnlockedItemForLevel(int in_levelNum, string in_islandKey)
    {
        for (int i = 0; i < (int)Unlockable.TOTAL; ++i)
        {
            Unlockable unlockable = (Unlockable)i;
            Dictionary<string, int> thing = GetUnlockInfo(unlockable);
            if (thing.ContainsKey(in_islandKey) && thing[in_islandKey] == in_levelNum)
            {
                return Maybe<Unlockable>.Some(unlockable);
            }
        }

        return Maybe<Unlockable>.None();
    }

    /// <summary>
    /// Only inventory types that InventoryItemTypeUtils accepts as unlockable reach the switch. Any
    /// other type logs an error and returns None.
    /// </summary>
    static Maybe<Unlockable> ConvertInventoryItemTypeToUnlockable(InventoryItemType in_itemType)
    {
        if (InventoryItemTypeUtils.IsUnlockableInventoryItemType(in_itemType))
        {
            Unlockable unlockable = Unlockable.AIMLINE;
            switch (in_itemType)
            {
                case InventoryItemType.POWERUP_AIMLINE:
                    unlockable = Unlockable.AIMLINE;
                    break;
                case InventoryItemType.POWERUP_BOUNCY:
                    unlockable = Unlockable.BOUNCY;
                    break;
                case InventoryItemType.POWERUP_ICEWAND:
                    unlockable = Unlockable.ICEWAND;
                    break;
                case InventoryItemType.POWERUP_STICKY:
                    unlockable = Unlockable.STICKY;
                    break;
                case InventoryItemType.POWERUP_WARP:
                    unlockable = Unlockable.WARP;
                    break;
                case InventoryItemType.POWERUPBUFF_AIMLINE:
                    unlockable = Unlockable.AIMLINE_BUFF;
                    break;
                case InventoryItemType.POWERUPBUFF_BOUNCY:
                    unlockable = Unlockable.BOUNCY_BUFF;
                    break;
                case InventoryItemType.POWERUPBUFF_ICEWAND:
                    unlockable = Unlockable.ICEWAND_BUFF;
                    break;
                case InventoryItemType.POWERUPBUFF_STICKY:
                    unlockable = Unlockable.STICKY_BUFF;
                    break;
                case InventoryItemType.POWERUPBUFF_WARP:
                    unlockable = Unlockable.WARP_BUFF;
                    break;
                default:
                    break;
            }

            return Maybe<Unlockable>.Some(unlockable);
        }

        LogUtils.ErrorLog("ConvertInventoryItemTypeToUnlockable :: given itemtype is not a powerup or powerup buff - " + in_itemType.ToString());
        return Maybe<Unlockable>.None();
    }

    /// <summary>
    /// The ten powerup and powerup-buff values map back to their inventory types. Birds, RED_BUFF
    /// and the bird buffs have no inventory type and return None.
    /// </summary>
    public static Maybe<InventoryItemType> ConvertUnlockableToInventoryItemType(Unlockable in_unlockable)
    {
        switch (in_unlockable)
        {
            case Unlockable.AIMLINE:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUP_AIMLINE);
            case Unlockable.AIMLINE_BUFF:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUPBUFF_AIMLINE);
            case Unlockable.BOUNCY:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUP_BOUNCY);
            case Unlockable.BOUNCY_BUFF:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUPBUFF_BOUNCY);
            case Unlockable.ICEWAND:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUP_ICEWAND);
            case Unlockable.ICEWAND_BUFF:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUPBUFF_ICEWAND);
            case Unlockable.STICKY:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUP_STICKY);
            case Unlockable.STICKY_BUFF:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUPBUFF_STICKY);
            case Unlockable.WARP:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUP_WARP);
            case Unlockable.WARP_BUFF:
                return Maybe<InventoryItemType>.Some(InventoryItemType.POWERUPBUFF_WARP);
        }

        return Maybe<InventoryItemType>.None();
    }

    /// <summary>
    /// Only the three unlockable birds map across; buffs and powerups return None.
    /// </summary>
    public static Maybe<BirdTypes.Birds> TryConvertUnlockableToBird(Unlockable in_unlockable)
    {
        switch (in_unlockable)
        {
            case Unlockable.BOMB:
                return Maybe<BirdTypes.Birds>.Some(BirdTypes.Birds.BOMB);
            case Unlockable.CHUCK:
                return Maybe<BirdTypes.Birds>.Some(BirdTypes.Birds.CHUCK);
            case Unlockable.TERENCE:
                return Maybe<BirdTypes.Birds>.Some(BirdTypes.Birds.TERENCE);
        }
        return Maybe<BirdTypes.Birds>.None();
    }

    /// <summary>
    /// RED has no Unlockable value, so it returns None along with any other bird not listed.
    /// </summary>
    public static Maybe<Unlockable> TryConvertBirdToUnlockable(BirdTypes.Birds in_bird)
    {
        switch (in_bird)
        {
            case BirdTypes.Birds.BOMB:
                return Maybe<Unlockable>.Some(Unlockable.BOMB);
            case BirdTypes.Birds.CHUCK:
                return Maybe<Unlockable>.Some(Unlockable.CHUCK);
            case BirdTypes.Birds.TERENCE:
                return Maybe<Unlockable>.Some(Unlockable.TERENCE);
        }
        return Maybe<Unlockable>.None();
    }
    /// <summary>
    /// Birds other than RED and the three unlockable ones report false rather than throwing.
    /// </summary>
    public static bool IsBirdUnlocked(BirdTypes.Birds in_bird)
    {
        switch (in_bird)
        {
            case BirdTypes.Birds.RED:
                return true; // Red is always unlocked
            case BirdTypes.Birds.BOMB:
                return IsUnlocked(Unlockable.BOMB);
            case BirdTypes.Birds.CHUCK:
                return IsUnlocked(Unlockable.CHUCK);
            case BirdTypes.Birds.TERENCE:
                return IsUnlocked(Unlockable.TERENCE);
        }

        return false;
    }

    /// <summary>
    /// Covers the same ten inventory types as ConvertInventoryItemTypeToUnlockable. Any other type
    /// returns false without logging.
    /// </summary>
    public static bool IsPowerupUnlocked(InventoryItemType in_powerup)
    {
        switch (in_powerup)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.AIMLINE);
            case InventoryItemType.POWERUP_ICEWAND:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.ICEWAND);
            case InventoryItemType.POWERUP_STICKY:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.STICKY);
            case InventoryItemType.POWERUP_WARP:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.WARP);
            case InventoryItemType.POWERUP_BOUNCY:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.BOUNCY);
            case InventoryItemType.POWERUPBUFF_AIMLINE:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.AIMLINE_BUFF);
            case InventoryItemType.POWERUPBUFF_ICEWAND:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.ICEWAND_BUFF);
            case InventoryItemType.POWERUPBUFF_STICKY:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.STICKY_BUFF);
            case InventoryItemType.POWERUPBUFF_WARP:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.WARP_BUFF);
            case InventoryItemType.POWERUPBUFF_BOUNCY:
                return IsUnlocked(UnlockEconomyMetadata.Unlockable.BOUNCY_BUFF);
        }

        return false;
    }

    /// <summary>
    /// Skips the current island and returns true if progress on any other island in the unlock
    /// record has reached that island's level. Example: current island "BirdIsland", PigIsland
    /// level 12, recorded PigIsland progress 15 gives true. An island with no progress entry is
    /// ignored.
    /// </summary>
    public static bool HasSeenUnlockableOnAnotherIsland(Unlockable in_unlockable)
    {
        string currentIsland = MapDataSystem.GetInstance().GetCurrentIsland();
        Dictionary<string, int> levelProgress = LevelProgressSystem.GetInstance().GetProgress();
        Dictionary<string, int> unlockInfo = GetUnlockInfo(in_unlockable);

        foreach (KeyValuePair<string, int> pair in unlockInfo)
        {
            if (pair.Key != currentIsland)
            {
                Maybe<int> islandProgress = DictionaryUtils.TryGetValue(levelProgress, pair.Key);
                if (islandProgress.HasValue() && islandProgress.GetValue() >= pair.Value)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Throws KeyNotFoundException if the item's record was missing when Load ran.
    /// </summary>
    public static int GetUnlockAwardAmount(Unlockable in_unlockable)
    {
        return m_awardAmountsOnUnlock[in_unlockable];
    }

    /// <summary>
    /// Returns true as soon as any saga-map island has progress at or above the unlock level.
    /// Example: BirdIsland level 8 with progress 8 gives true, because the test is &gt;=. Islands
    /// missing from either dictionary are skipped. An item is never unlocked by an island that is
    /// not in the saga list.
    /// </summary>
    public static bool IsUnlocked(Unlockable in_unlockable)
    {
        Dictionary<string, int> unlockInfo = GetUnlockInfo(in_unlockable);
        Dictionary<string, int> levelProgress = LevelProgressSystem.GetInstance().GetProgress();

        List<string> saga = LevelsListSystem.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        foreach (string island in saga)
        {
            int currentLevel = 0;
            int unlockLevel = 0;

            // The && short-circuits, so the unlock level is looked up only when the island has
            // recorded progress.
            if (levelProgress.TryGetValue(island, out currentLevel)
                && unlockInfo.TryGetValue(island, out unlockLevel)
                && currentLevel >= unlockLevel)
            {
                return true;
            }
        }

        return false;
    }
}
