/*
 * Loads localised text, audio banks and UI atlases by trying a base path with each tag suffix in
 * turn and taking the first one that loads. DetermineTags or SetTags must run before any tagged
 * loader, because every one of them iterates m_tags. Text and audio are cached by untagged path
 * for the app's lifetime. Atlases are cached per scene name, and an atlas already held by another
 * scene is reused and recorded under the requesting scene too. UnloadSceneAssets destroys a
 * scene's atlases unless another scene still holds them, and OnRelease destroys every cached
 * atlas.
 */
using System.Collections.Generic;
using UnityEngine;


public class TaggedResourceLoadSystem : AppSingleton<TaggedResourceLoadSystem>
{
    /// <summary>
    /// Compared against SystemInfo.systemMemorySize, which Unity reports in megabytes.
    /// </summary>
    private const int k_medMemoryThreshold = 512;
    /// <summary>
    /// A pixel count: 2048 × 1536 = 3,145,728.
    /// </summary>
    private const int k_medResolutionThreshold = 2048 * 1536;
    public const string k_medResolutionTag = "Med";
    public const string k_HighResolutionTag = "High";
    private const string k_defaultLanguageTag = ".English";

    public const string k_UIAtlasesFolder = "UIAtlases";

    /// <summary>
    /// An ordered list of suffixes appended to asset paths; loaders stop at the first suffix that
    /// resolves, so earlier entries take precedence.
    /// </summary>
    private string[] m_tags = null;

    private Dictionary<string, LocalisedTextResource> m_localisedTextCache = new Dictionary<string, LocalisedTextResource>();
    private Dictionary<string, AudioBankResource> m_audioBankCache = new Dictionary<string, AudioBankResource>();
    /// <summary>
    /// The outer key is the scene name and the inner key is the untagged atlas path; the same atlas
    /// instance may sit in several scenes' dictionaries.
    /// </summary>
    private Dictionary<string, Dictionary<string, UIAtlasResource>> m_uiAtlasCache = new Dictionary<string, Dictionary<string, UIAtlasResource>>();

    public void DetermineTags(string in_languageTag)
    {
        SetTags(in_languageTag, GetResolutionTag());
    }

    public static string GetResolutionTag()
    {
        string resolutionTag = k_HighResolutionTag;

        // Example: 1920 × 1080 = 2,073,600 pixels is under the threshold and gets "Med", while
        // 2560 × 1600 = 4,096,000 with enough memory stays "High".
        int resolution = Screen.width * Screen.height;
        int memorySize = SystemInfo.systemMemorySize;

        // A reported memory size of 0 skips the memory test and falls through to the resolution
        // test.
        if ((memorySize != 0) && (memorySize < k_medMemoryThreshold))
        {
            resolutionTag = k_medResolutionTag;
        }
        else if (resolution < k_medResolutionThreshold)
        {
            resolutionTag = k_medResolutionTag;
        }

        return resolutionTag;
    }

    public void SetTags(string in_language, string in_res)
    {
        // A non-empty resolution always falls back to "Med". With no resolution the fallback is
        // empty too, and the set drops the resulting duplicate patterns.
        string defaultResolution = string.IsNullOrEmpty(in_res) ? string.Empty : k_medResolutionTag;

        HashSet<string> tags = new HashSet<string>();
        // For language "French" and resolution "High", the set holds ".French.High",
        // ".French.Med", ".High.French", ".Med.French", ".French", ".High", ".Med" and
        // string.Empty, which leaves the path unchanged. With resolution "Med" the fallback
        // patterns repeat and collapse into the others.
        tags.Add(string.Format(".{0}.{1}", in_language, in_res));
        tags.Add(string.Format(".{0}.{1}", in_language, defaultResolution));
        tags.Add(string.Format(".{0}.{1}", in_res, in_language));
        tags.Add(string.Format(".{0}.{1}", defaultResolution, in_language));
        tags.Add(string.Format(".{0}", in_language));
        tags.Add(string.Format(".{0}", in_res));
        tags.Add(string.Format(".{0}", defaultResolution));
        tags.Add(string.Empty);

        // m_tags is replaced wholesale, but text and audio already cached under earlier tags stay
        // cached.
        m_tags = new string[tags.Count];

        tags.CopyTo(m_tags);
    }

    public LocalisedTextResource LoadLocalisedText(string in_filePath)
    {
        LocalisedTextResource localisedResource = null;
        // The cache is keyed by the untagged path, so a hit ignores any tag change made since the
        // entry was stored.
        if (m_localisedTextCache.TryGetValue(in_filePath, out localisedResource))
        {
            return localisedResource;
        }

        // Misses are not cached, so a path that never loads repeats every tagged attempt on each
        // call.
        for (int i = 0; i < m_tags.Length; ++i)
        {
            Maybe<LocalisedTextResource> maybeResource = LocalisedTextResource.Load(in_filePath + m_tags[i]);
            if (maybeResource.HasValue())
            {
                m_localisedTextCache.Add(in_filePath, maybeResource.GetValue());
                return maybeResource.GetValue();
            }
        }

        // Try to load default language if we can't find the first one
        Maybe<LocalisedTextResource> maybeDefaultResource = LocalisedTextResource.Load(in_filePath + k_defaultLanguageTag);
        // The English fallback is cached under the untagged path, just like a tagged hit.
        if (maybeDefaultResource.HasValue())
        {
            m_localisedTextCache.Add(in_filePath, maybeDefaultResource.GetValue());
            return maybeDefaultResource.GetValue();
        }

        return null;
    }

    public AudioBankResource LoadAudioBank(string in_filePath)
    {
        AudioBankResource bankResource = null;
        if (m_audioBankCache.TryGetValue(in_filePath, out bankResource))
        {
            return bankResource;
        }

        // Uses the same tag order and caching as localised text but has no language fallback; a
        // miss returns null and is retried on the next call.
        for (int i = 0; i < m_tags.Length; ++i)
        {
            Maybe<AudioBankResource> mayBeResource = AudioBankResource.Load(in_filePath + m_tags[i]);
            if (mayBeResource.HasValue())
            {
                //Register when no error
                m_audioBankCache.Add(in_filePath, mayBeResource.GetValue());
                return mayBeResource.GetValue();
            }
        }

        return null;
    }

    /// <summary>
    /// Lookup order is this scene's cache, then every other scene's cache, then a fresh load from
    /// k_UIAtlasesFolder with each tag.
    /// </summary>
    public UIAtlasResource LoadUIAtlas(string in_filePath, string in_sceneName)
    {
        Maybe<UIAtlasResource> mayBeResource = Maybe<UIAtlasResource>.None();
        Dictionary<string, UIAtlasResource> atlasCache = null;

        //Look up existing atlases
        if (m_uiAtlasCache.TryGetValue(in_sceneName, out atlasCache))
        {
            mayBeResource = SearchUIAtlas(in_filePath, atlasCache);
        }
        else
        {
            // The scene entry is created even if nothing ends up loading, so a later
            // UnloadSceneAssets for this scene finds it and does not warn.
            m_uiAtlasCache.Add(in_sceneName, new Dictionary<string, UIAtlasResource>());
        }

        if (!mayBeResource.HasValue())
        {
            //Search other atlases for match
            foreach (KeyValuePair<string, Dictionary<string, UIAtlasResource>> caches in m_uiAtlasCache)
            {
                if (caches.Key != in_sceneName)
                {
                    // A hit here is then added to this scene's dictionary as well. The atlas is
                    // then held by both scenes and survives unloading either one alone.
                    mayBeResource = SearchUIAtlas(in_filePath, caches.Value);
                    if (mayBeResource.HasValue())
                    {
                        break;
                    }
                }
            }

            //Load new atlas
            if (!mayBeResource.HasValue())
            {
                for (int i = 0; i < m_tags.Length; ++i)
                {
                    // Example: path "Menu" with tag ".High" loads "UIAtlases/Menu.High".
                    mayBeResource = UIAtlasResource.Load(string.Format("{0}/{1}{2}", k_UIAtlasesFolder, in_filePath, m_tags[i]));
                    if (mayBeResource.HasValue())
                    {
                        break;
                    }
                }
            }

            //Register result
            if (mayBeResource.HasValue())
            {
                // Only reached when this scene's own search missed, so the key is not already
                // present.
                m_uiAtlasCache[in_sceneName].Add(in_filePath, mayBeResource.GetValue());
            }
        }

        return mayBeResource.GetValueOrDefault();
    }

    private Maybe<UIAtlasResource> SearchUIAtlas(string in_filePath, Dictionary<string, UIAtlasResource> in_atlases)
    {
        UIAtlasResource atlasResource = null;
        // A missing key leaves atlasResource null before it is wrapped.
        in_atlases.TryGetValue(in_filePath, out atlasResource);

        return atlasResource.ToMaybe();
    }

    private void UnloadSceneAtlasResources(string in_sceneName)
    {
        Dictionary<string, UIAtlasResource> atlasCache = null;
        if (m_uiAtlasCache.TryGetValue(in_sceneName, out atlasCache))
        {
            // Atlases that no other scene holds are destroyed here; shared ones are left for their
            // other scenes.
            foreach (KeyValuePair<string, UIAtlasResource> atlas in atlasCache)
            {
                bool shared = false;
                foreach (KeyValuePair<string, Dictionary<string, UIAtlasResource>> caches in m_uiAtlasCache)
                {
                    // ContainsValue scans each other scene's dictionary, so every atlas being
                    // unloaded costs a pass over the whole cache.
                    if (caches.Key != in_sceneName && caches.Value.ContainsValue(atlas.Value))
                    {
                        shared = true;
                        break;
                    }
                }

                if (!shared)
                {
                    atlas.Value.Destroy();
                }
            }

            // The scene entry is dropped after the destroy pass, so later loads for this scene
            // start from an empty cache.
            atlasCache.Clear();
            m_uiAtlasCache.Remove(in_sceneName);
        }
        else
        {
            LogUtils.WarningLog(GetType() + "::UnloadSceneAtlasResources the scene has no loaded resources: " + in_sceneName);
        }
    }

    public void UnloadSceneAssets(string in_sceneName)
    {
        UnloadSceneAtlasResources(in_sceneName);
    }

    /// <summary>
    /// Results are never cached, so neither scene unload nor OnRelease destroys them; the caller
    /// keeps ownership.
    /// </summary>
    public Maybe<T> LoadUnmanagedResource<T>(string in_filePath, string in_extension) where T : Object
    {
        for (int i = 0; i < m_tags.Length; ++i)
        {
            T resource = AssetBundleLoaderSystem.LoadResource<T>(in_filePath + m_tags[i], in_extension);
            if (resource != null)
            {
                return Maybe<T>.Some(resource);
            }
        }

        return Maybe<T>.None();
    }

    public static Maybe<UIAtlasResource> LoadUnmanagedResolutionOnlyAtlas(string in_filePath, string in_extension)
    {
        // Uses only the resolution tag, with no language, no fallback list and no UIAtlases
        // prefix; for example, "Hud" on a medium device loads "Hud.Med". Being static, it does not
        // depend on m_tags.
        string resourcePath = string.Format("{0}.{1}", in_filePath, GetResolutionTag());
        Maybe<UIAtlasResource> mayBeResource = UIAtlasResource.Load(resourcePath);

        // Return the loaded asset, or none if it was not loaded.
        if (mayBeResource.HasValue())
        {
            return mayBeResource;
        }
         
        return Maybe<UIAtlasResource>.None();
    }

    public void ClearLocalisedTextCache()
    {
        // Entries are keyed by untagged path, so without this call text loaded before a tag change
        // keeps being returned afterwards.
        m_localisedTextCache.Clear();
    }

    public override void OnRelease()
    {
        m_localisedTextCache.Clear();
        m_localisedTextCache = null;

        m_audioBankCache.Clear();
        m_audioBankCache = null;

        // Every scene's atlases are destroyed here, not only those of the current scene.
        foreach (KeyValuePair<string, Dictionary<string, UIAtlasResource>> atlasCaches in m_uiAtlasCache)
        {
            foreach (KeyValuePair<string, UIAtlasResource> cache in atlasCaches.Value)
            {
                cache.Value.Destroy();
            }

            atlasCaches.Value.Clear();
        }

        m_uiAtlasCache.Clear();
        m_uiAtlasCache = null;
    }
}
