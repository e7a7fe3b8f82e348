/*
 * Builds a lookup for each island from level number to photo fragment, using JSON metadata that
 * lists each photo's sprites and each island's fragments. Load walks the saga islands in list
 * order. For each fragment it counts how many times that fragment's photo has been used so far
 * across all islands, and the count picks which of the photo's sprites the fragment gets.
 * TryGetFragmentForLevel reads this lookup, and GetAllSpriteDataForPhoto reads the raw sprite
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

public static class PhotoFragmentsMetadata
{
    public class Metadata
    {
        public class FragmentData
        {
            public string Photo = string.Empty;
            public int Level;
        }

        public class SpriteData
        {
            public string SpriteKey = string.Empty;
            public VectorUtils.CardinalDirection Direction;
        }

        public Dictionary<string, SpriteData[]> Photos = new Dictionary<string, SpriteData[]>();
        public Dictionary<string, FragmentData[]> Fragments = new Dictionary<string, FragmentData[]>();
    }

    private const string k_JSONMetadataFilename = "Metadata/PhotoFragments/PhotoFragments";
    /// <summary>
    /// Maps island name to level number to fragment. Only saga islands that have a Fragments entry
    /// get a key.
    /// </summary>
    private static Dictionary<string, Dictionary<int, PhotoFragmentSystem.PhotoFragment>> m_allIslandsPhotoFragments = new Dictionary<string, Dictionary<int, PhotoFragmentSystem.PhotoFragment>>();
    private static Metadata m_metadata = null;

    public static void Load()
    {
        string[] sagaIslands = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND).ToArray();

        // Shared across all islands, so usage numbering continues from one island to the next
        // instead of restarting.
        var fragmentsUsage = new Dictionary<string, int>();

        var metadata = JsonUtils.ParseJsonFileFromAssetBundle<Metadata>(k_JSONMetadataFilename, JsonUtils.LoadType.DOWNLOAD);

        // Without metadata, no island gets fragments and every lookup returns None.
        m_metadata = metadata.GetValueOrDefault(new Metadata());

        // Cleared so that a repeated Load rebuilds the lookup instead of adding to old entries.
        m_allIslandsPhotoFragments.Clear();

        for(int idx = 0; idx < sagaIslands.Length; idx++)
        {
            var photoFragments = new Dictionary<int, PhotoFragmentSystem.PhotoFragment>();
            Metadata.FragmentData[] singleIslandFragmentData;

            if(!m_metadata.Fragments.TryGetValue(sagaIslands[idx], out singleIslandFragmentData))
            {
                // An island absent from Fragments gets no entry at all, so lookups for it return
                // None.
                continue;
            }

            for(int fragmentIdx = 0; fragmentIdx < singleIslandFragmentData.Length; fragmentIdx++)
            {
                int photoUsage;
                if(!fragmentsUsage.TryGetValue(singleIslandFragmentData[fragmentIdx].Photo, out photoUsage))
                {
                    photoUsage = 1;
                }
                else
                {
                    // A photo "P" used once on island A and then twice on island B gets usages 1,
                    // 2 and 3. The order follows the island list first, then each island's
                    // fragment array.
                    photoUsage += 1;
                }

                DictionaryUtils.AddOrUpdate(fragmentsUsage, singleIslandFragmentData[fragmentIdx].Photo, photoUsage);


                Metadata.SpriteData[] spData;
                // Photos must list this photo with at least as many sprites as its total usage
                // count, or the indexing below fails.
                m_metadata.Photos.TryGetValue(singleIslandFragmentData[fragmentIdx].Photo, out spData);

                // The usage count starts at 1, so usage n takes the sprite at index n - 1.
                var spriteKey = spData[photoUsage - 1].SpriteKey;

                // Keyed by Level, so two fragments with the same level on one island make Add
                // throw. The level minus one is passed as the fragment's last argument.
                photoFragments.Add(singleIslandFragmentData[fragmentIdx].Level, new PhotoFragmentSystem.PhotoFragment(singleIslandFragmentData[fragmentIdx].Photo, photoUsage, spriteKey, singleIslandFragmentData[fragmentIdx].Level - 1));
            }

            m_allIslandsPhotoFragments.Add(sagaIslands[idx], photoFragments);
        }

        // An island whose fragment array is empty still gets an entry, so this warning fires only
        // when no saga island had a Fragments entry.
        if(m_allIslandsPhotoFragments.Count <= 0)
        {
            LogUtils.WarningLog(string.Format("{0}::Load - No photo fragments found in metadata", typeof(PhotoFragmentsMetadata).ToString()));
        }
    }

    public static Maybe<PhotoFragmentSystem.PhotoFragment> TryGetFragmentForLevel(string in_islandName, int in_levelNumber)
    {
        Dictionary<int, PhotoFragmentSystem.PhotoFragment> islandPhotoFragments;
        if(!m_allIslandsPhotoFragments.TryGetValue(in_islandName, out islandPhotoFragments))
        {
            return Maybe<PhotoFragmentSystem.PhotoFragment>.None();
        }

        PhotoFragmentSystem.PhotoFragment fragment;
        if(!islandPhotoFragments.TryGetValue(in_levelNumber, out fragment))
        {
            return Maybe<PhotoFragmentSystem.PhotoFragment>.None();
        }

        return Maybe<PhotoFragmentSystem.PhotoFragment>.Some(fragment);
    }

    public static Metadata.SpriteData[] GetAllSpriteDataForPhoto(string in_photoName)
    {
        Metadata.SpriteData[] outSpriteData;
        // Returns null when the photo has no entry.
        var successfullyFoundData = m_metadata.Photos.TryGetValue(in_photoName, out outSpriteData);
        return outSpriteData;
    }
}
