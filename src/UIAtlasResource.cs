/*
 * Wraps the sprites loaded from one asset-bundle path in a lookup keyed by sprite name. Load
 * returns None when nothing loads and otherwise builds the lookup. GetSprite returns the first
 * loaded sprite for any unknown key. Destroy unloads every stored sprite and empties the lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAtlasResource
{
    readonly Dictionary<string, Sprite> m_sprites;
    readonly Sprite m_fallback;

    UIAtlasResource(Sprite[] in_sprites)
    {
        m_sprites = new Dictionary<string, Sprite>();

        for (int i = 0; i < in_sprites.Length; ++i)
        {
            // Keys are sprite names, and Dictionary.Add throws on a repeated key, so names must be
            // unique within one path.
            m_sprites.Add(in_sprites[i].name, in_sprites[i]);
        }

        // Load builds an instance only from a non-empty array, so element 0 exists here.
        m_fallback = in_sprites[0];
    }

    public static Maybe<UIAtlasResource> Load(string in_filePath)
    {
        Sprite[] spriteArray = AssetBundleLoaderSystem.LoadAllResources<Sprite>(in_filePath, ".png");

        if (spriteArray == null || spriteArray.Length == 0)
        {
            return Maybe<UIAtlasResource>.None();
        }

        UIAtlasResource result = new UIAtlasResource(spriteArray);
        return Maybe<UIAtlasResource>.Some(result);
    }

    public Sprite GetSprite(string in_key)
    {
        Sprite result;

        if (m_sprites.TryGetValue(in_key, out result))
            return result;

        LogUtils.WarningLog("Missing sprite key: " + in_key);
        return m_fallback;
    }

    public List<string> GetSpriteList()
    {
        List<string> result = new List<string>();

        foreach (KeyValuePair<string, Sprite> pair in m_sprites)
        {
            result.Add(pair.Key);
        }

        return result;
    }

    public void Destroy()
    {
        var sprites = m_sprites.Values;

        foreach (var sprite in sprites)
        {
            Resources.UnloadAsset(sprite);
        }

        m_sprites.Clear();
    }
}
