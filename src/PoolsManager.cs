/*
 * Builds named object pools when the room wakes and lets other code look them up by name. For each
 * configured initialiser it instantiates a shared empty-pool prefab under this object, optionally
 * adds a Canvas, asks its PoolsManagerPool to fill itself, and records it under the initialiser's
 * name. Lookups made before OnRoomAwake, or with unknown names, return an empty Maybe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PoolsManager : RoomSystem
{
    #region Inner classes

    [System.Serializable]
    public class PoolInitialiser
    {
        public enum PoolCanvas
        {
            NONE,
            SCREEN,
            WORLD
        };

        [Tooltip("What goes into this pool?")]
        public GameObject[] m_population;
        [Tooltip("How many items are in the pool?")]
        public int m_size;
        [Tooltip("What is the the pool named?")]
        public string m_name;
        [Tooltip("What is the pool policy")]
        public PoolsManagerPool.PoolPolicy m_poolPolicy;
        [Tooltip("Canvas type?")]
        public PoolCanvas m_poolCanvasType;
    }

    #endregion

    private const string k_emptyPoolPrefabName = "Pools/EmptyPool";

    [Tooltip("What pools do I make on initialisation?")]
    public PoolInitialiser[] m_poolInitialisers;

    /// <summary>
    /// Keyed by PoolInitialiser.m_name. It is null until OnRoomAwake runs, which TryGetPool checks
    /// for.
    /// </summary>
    private Dictionary<string, PoolsManagerPool> m_lootObjectPools;

    public void OnRoomAwake()
    {
        m_lootObjectPools = new Dictionary<string, PoolsManagerPool>();
        PopulatePoolsDictionary();
    }

    private void PopulatePoolsDictionary()
    {
        m_lootObjectPools.Clear();

        // Loaded once and instantiated for every initialiser.
        GameObject emptyPoolPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_emptyPoolPrefabName, ".prefab");

        foreach (PoolInitialiser initialiser in m_poolInitialisers)
        {
            // Parenting under this object keeps the pools with the room system's hierarchy.
            GameObject newPool = GameObject.Instantiate<GameObject>(emptyPoolPrefab);
            newPool.transform.SetParent(transform);
            newPool.name = initialiser.m_name;

            switch (initialiser.m_poolCanvasType)
            {
                case PoolInitialiser.PoolCanvas.SCREEN:
                    {
                        // A Canvas is only added if the prefab lacks one, so a prefab that already
                        // has a Canvas keeps its own settings.
                        if (newPool.GetComponent<Canvas>() == null)
                        {
                            Canvas c = newPool.AddComponent<Canvas>();
                            c.renderMode = RenderMode.ScreenSpaceOverlay;
                            c.pixelPerfect = false;
                            CanvasScaler cs = newPool.AddComponent<CanvasScaler>();
                            // Scaling with screen size keeps screen-space pooled UI proportional
                            // across resolutions.
                            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                        }
                    }
                    break;
                case PoolInitialiser.PoolCanvas.WORLD:
                    {
                        if (newPool.GetComponent<Canvas>() == null)
                        {
                            Canvas c = newPool.AddComponent<Canvas>();
                            c.pixelPerfect = false;
                        }
                    }
                    break;
                default:
                    break;
            }

            // The empty-pool prefab is expected to carry a PoolsManagerPool; without one this
            // reference is null.
            PoolsManagerPool pool = newPool.GetComponent<PoolsManagerPool>();
            pool.RequestPoolCreation(initialiser.m_poolPolicy, initialiser.m_size, initialiser.m_population);
            // Dictionary.Add throws on a duplicate key, so two initialisers with the same name
            // stop population partway through.
            m_lootObjectPools.Add(initialiser.m_name, pool);
        }
    }

    public Maybe<PoolsManagerPool> TryGetPool(string in_key)
    {
        if (m_lootObjectPools == null)
        {
            return Maybe<PoolsManagerPool>.None();
        }

        // A missing key gives an empty result rather than an exception.
        return DictionaryUtils.TryGetValue(m_lootObjectPools, in_key);
    }
}
