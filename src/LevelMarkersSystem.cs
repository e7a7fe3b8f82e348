/*
 * Builds and tears down the level markers of a streamed island map and keeps a list of the data
 * for each marker that is placed. Init must run first. It reads the island's segments config,
 * creates the pools as children of this object, and creates one shared indicator object for each
 * bird and each powerup. Load maps each child of a loaded segment's "LevelMarkers" object to an
 * entry in the island's level list, using that segment's previous-levels offset. It chooses a
 * locked, unlocked or missing state, places a pooled marker and path pips, and may move a shared
 * bird or powerup indicator onto it. Unload detaches the shared indicators and returns pooled
 * objects. A static dictionary, keyed by marker container, holds the pips that the unlock ceremony
 * methods scale.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Level markers system keeps track of the level markers.
/// When the markers are around this it initializes itself, mapping all the level info to the level markers.
/// It also handles scene setup and determines how the markers should be set up in their state based on what the player
/// has unlocked.
/// </summary>
public class LevelMarkersSystem : SceneSingleton<LevelMarkersSystem>
{
    /// <summary>
    /// General configuration for the Level Markers maps.
    /// </summary>
    public class MapSegmentConfig
    {
        /// <summary>
        /// One entry of the segments config array that Init reads from JSON; Load and the segment
        /// index lookups depend on these three values.
        /// </summary>
        [SerializeField]
        private string m_mapSegmentName = string.Empty;
        /// <summary>
        /// Added to a marker child's index in Load to get its level list position: with a value of
        /// 20, child 0 is level list entry 20 and child 3 is entry 23.
        /// </summary>
        [SerializeField]
        private int m_prevSegmentsLevelsCount;
        /// <summary>
        /// Returned by GetSegmentIndexForLevelIndex; segments are looked up by name, not by this
        /// value.
        /// </summary>
        [SerializeField]
        private int m_index;

        /// <summary>
        /// Leaves the name empty and both counts at zero.
        /// </summary>
        public MapSegmentConfig() 
        { }

        public MapSegmentConfig(string in_mapSegmentName, int in_prevSegmentsLevelsCount, int in_index)
        {
            m_mapSegmentName = in_mapSegmentName;
            m_prevSegmentsLevelsCount = in_prevSegmentsLevelsCount;
            m_index = in_index;
        }

        /// <summary>
        /// Name of the map segment.
        /// </summary>
        public string MapSegmentName
        {
            get { return m_mapSegmentName; }
            set { m_mapSegmentName = value; }
        }

        /// <summary>
        /// The number of levels in previous map segments.
        /// </summary>
        public int PrevSegmentsLevelsCount
        {
            get { return m_prevSegmentsLevelsCount; }
            set { m_prevSegmentsLevelsCount = value; }
        }

        /// <summary>
        /// The map segment index.
        /// </summary>
        public int SegmentIndex
        {
            get { return m_index; }
            set { m_index = value; }
        }
    }

    /// <summary>
    /// ExecuteCommand applies these in order, so when both are set, selection ends up disabled.
    /// </summary>
    public class Command 
    {
        public bool EnableLevelSelection;
        public bool DisableLevelSelection;
    }

    private const string k_levelMarkersContainerName = "LevelMarkers";
    /// <summary>
    /// Starting sizes passed to RequestPoolCreation for the pools built in Init; the missing-marker
    /// pool reuses the level-marker size.
    /// </summary>
    private const int k_levelMarkersPoolSize = 70;
    private const int k_bossLevelMarkersPoolSize = 10;
    private const int k_levelMarkerPipsPoolSize = 200;
    private const string k_levelMarkerPrefabName = "Map/LevelMarker/LevelMarker";
    private const string k_bossLevelMarkerPrefabName = "Map/LevelMarker/LevelMarkerBoss";
    private const string k_levelMarkerPipPrefabName = "Map/LevelMarker/LevelMarkerPip";
    private const string k_levelMarkerPipLockedPrefabName = "Map/LevelMarker/LevelMarkerPipLocked";
    private const string k_missingLevelMarkerPrefabName = "Map/LevelMarker/MissingLevelMarker";
    private const string k_mapPiecePrefabName = "Map/LevelMarker/MapPiece";
    private const string k_chuckIndicatorPrefabName = "Map/LevelMarker/ChuckIndicator";
    private const string k_bombIndicatorPrefabName = "Map/LevelMarker/BombIndicator";
    private const string k_terenceIndicatorPrefabName = "Map/LevelMarker/TerenceIndicator";
    private const string k_aimlinePowerupIndicatorPrefabName = "Powerups/AimlinePowerUpCollectable";
    private const string k_bouncyPowerupIndicatorPrefabName = "Powerups/BouncePowerUpCollectable";
    private const string k_stickyPowerupIndicatorPrefabName = "Powerups/StickyPowerUpCollectable";
    private const string k_warpPowerupIndicatorPrefabName = "Powerups/WarpPowerUpCollectable";
    private const string k_icewandPowerupIndicatorPrefabName = "Powerups/IceWandPowerUpCollectable";
    private const string k_buffedAimlinePowerupIndicatorPrefabName = "Powerups/BuffedAimlinePowerUpCollectable";
    private const string k_buffedBouncyPowerupIndicatorPrefabName = "Powerups/BuffedBouncePowerUpCollectable";
    private const string k_buffedStickyPowerupIndicatorPrefabName = "Powerups/BuffedStickyPowerUpCollectable";
    private const string k_buffedWarpPowerupIndicatorPrefabName = "Powerups/BuffedWarpPowerUpCollectable";
    private const string k_buffedIcewandPowerupIndicatorPrefabName = "Powerups/BuffedIceWandPowerUpCollectable";
    private const string k_levelSceneBaseName = "Level_";
    private const string k_missingLevelConfigName = "";
    private const string k_mapPieceMarkerSuffix = "_MapPiece";
    private const string k_pathNodesName = "PathNodes";
    /// <summary>
    /// Unload searches a marker's children for an object with this name and detaches it before the
    /// marker is released.
    /// </summary>
    private const string k_levelIndicatorName = "CurrentLevelIndicator(Clone)";
    private const string k_levelMarkerBirdPosition = "BirdPosition";
    private const string k_levelMarkers = "LevelMarkers";
    /// <summary>
    /// A container child whose name starts with this prefix holds the path nodes; each of its
    /// children is the position of one pip.
    /// </summary>
    private const string k_levelMarkerName = "Path_LM";
    private const string k_bossSuffix = "_Boss";
    /// <summary>
    /// Combined with a one-based level number, as in "Bookmark12", to name the container child that
    /// receives a bird indicator.
    /// </summary>
    private const string k_bookmarkPrefix = "Bookmark";
    private const string k_birdMarker = "BirdMarker";
    /// <summary>
    /// Bird and powerup indicators are scaled to twice their size after they are reparented.
    /// </summary>
    private const float k_birdIndicatorScalar = 2f;
    private const float k_powerupIndicatorScalar = 2f;
    private const float k_powerupIndicatorYOffset = 0.5f;

    /// <summary>
    /// Euler angles applied with Transform.Rotate after the local rotation is reset, so the turn is
    /// relative to the BirdPosition parent.
    /// </summary>
    private readonly Vector3 k_powerupIndicatorRotation = new Vector3(-90, 180, 0);

	/// <summary>
	/// Null until Init has run. GetMapSegmentConfig checks for null, but
	/// GetSegmentIndexForLevelIndex, GetNumberSegments and GetSegmentNames need Init to have run
	/// first.
	/// </summary>
	private MapSegmentConfig[] m_mapSegmentsConfig;
	/// <summary>
	/// Used in Load to read the level list. The unlocked count, boss checks and unlock lookups use
	/// MapDataSystem's current island instead.
	/// </summary>
	private string m_currentIsland = string.Empty;

    private PoolsManagerPool m_levelMarkersPool;
    private PoolsManagerPool m_bossLevelMarkersPool;
    private PoolsManagerPool m_levelPathPipsPool;
    private PoolsManagerPool m_levelPathPipsLockedPool;
    private PoolsManagerPool m_missingLevelMarkersPool;

    /// <summary>
    /// Read and written only through IsLevelSelectionEnabled and EnableLevelSelection; Init sets it
    /// to true.
    /// </summary>
    private bool m_levelSelectionEnable = true;

    /// <summary>
    /// Data for every placed marker, in creation order. Index-based lookups refer to positions in
    /// this list, and those positions shift when Unload removes entries.
    /// </summary>
    private List<LevelMarkerData> m_levelMarkers = new List<LevelMarkerData>();
    /// <summary>
    /// One shared indicator for each bird-type string. It is moved to whichever bookmark needs it,
    /// so only one level at a time can show a given bird.
    /// </summary>
    private Dictionary<string, GameObject> m_birdMarkerObjects = new Dictionary<string, GameObject>();
    /// <summary>
    /// One shared indicator for each plain and buffed powerup type, keyed by inventory item type;
    /// Init creates them all hidden.
    /// </summary>
    private Dictionary<InventoryItemType, GameObject> m_powerupMarkerObjects = new Dictionary<InventoryItemType, GameObject>();
    
    /// <summary>
    /// Static, so it is shared by every instance of this class. Keys are marker containers (the
    /// children of a segment's LevelMarkers object), and values are the pips drawn along the path
    /// that starts there.
    /// </summary>
    private static Dictionary<Transform, List<PooledGameObject>> m_pipsDictionary = new Dictionary<Transform, List<PooledGameObject>>();
    
    private void Start()
    {
        // Holds a transition lock from the moment this object starts until map streaming reports
        // that it has finished.
        StartCoroutine(WaitOnMarkers());
    }

    public void Init(string in_islandName)
    {
        m_currentIsland = in_islandName;

        // load the config for the maps
        string path = string.Format("Metadata/Map/{0}_SegmentsConfig", in_islandName);
        Maybe<MapSegmentConfig[]> maybeSegments = JsonUtils.ParseJsonFileFromAssetBundle<MapSegmentConfig[]>(path);
        m_mapSegmentsConfig = maybeSegments.GetValue();

        // create pools.

        AddPoolManager(k_levelMarkersContainerName, PoolsManagerPool.PoolPolicy.EXPAND, k_levelMarkersPoolSize, 
            val => { m_levelMarkersPool = val; } ,
            k_levelMarkerPrefabName);

        AddPoolManager("BossLevelMarkers", PoolsManagerPool.PoolPolicy.EXPAND, k_bossLevelMarkersPoolSize, 
            val => { m_bossLevelMarkersPool = val; },
            k_bossLevelMarkerPrefabName);

        AddPoolManager("LevelMarkerPips", PoolsManagerPool.PoolPolicy.EXPAND, k_levelMarkerPipsPoolSize,
            val => { m_levelPathPipsPool = val; },
            k_levelMarkerPipPrefabName);

        AddPoolManager("LevelMarkerPipsLocked", PoolsManagerPool.PoolPolicy.EXPAND, k_levelMarkerPipsPoolSize,
            val => { m_levelPathPipsLockedPool = val; }, 
            k_levelMarkerPipLockedPrefabName);

        AddPoolManager("LevelMarkers_Missing", PoolsManagerPool.PoolPolicy.EXPAND, k_levelMarkersPoolSize,
            val => { m_missingLevelMarkersPool = val; },
            k_missingLevelMarkerPrefabName);

        // Each Init enables level selection again.
        EnableLevelSelection(true);

        // Instatiate Birds
        m_birdMarkerObjects.Add(BirdTypes.GetBirdTypeAsString(BirdTypes.Birds.CHUCK), Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_chuckIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject);
        m_birdMarkerObjects.Add(BirdTypes.GetBirdTypeAsString(BirdTypes.Birds.BOMB), Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_bombIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject);
        m_birdMarkerObjects.Add(BirdTypes.GetBirdTypeAsString(BirdTypes.Birds.TERENCE), Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_terenceIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject);

        // Instantiate Powerups
        m_powerupMarkerObjects.Add(InventoryItemType.POWERUP_AIMLINE, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_aimlinePowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUPBUFF_AIMLINE, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_buffedAimlinePowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUP_BOUNCY, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_bouncyPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUPBUFF_BOUNCY, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_buffedBouncyPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUP_ICEWAND, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_icewandPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUPBUFF_ICEWAND, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_buffedIcewandPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUP_STICKY, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_stickyPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUPBUFF_STICKY, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_buffedStickyPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUP_WARP, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_warpPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);
		m_powerupMarkerObjects.Add(InventoryItemType.POWERUPBUFF_WARP, Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>
            (k_buffedWarpPowerupIndicatorPrefabName), Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject);

        // They stay hidden until TryCreatePowerupIndicator activates one for a level.
        TurnPowerUpMarkersOff();

    }

    private void TurnPowerUpMarkersOff()
    {
        foreach (var powerupIndicator in m_powerupMarkerObjects.Values)
        {
            powerupIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Checks once per frame until the streaming system finishes loading. The increment and
    /// decrement use the same key string, so the lock is released exactly once.
    /// </summary>
    private IEnumerator WaitOnMarkers()
    {
        TransitionSystem transitionSystem = AppSingleton<TransitionSystem>.GetInstance();
        transitionSystem.IncrementLock("LevelMarkerSystem-WaitOnMarkers");

        while (!SceneSingleton<MapStreamingSystem>.GetInstance().IsFinishedLoading())
        {
            yield return null;
        }

        AppSingleton<TransitionSystem>.GetInstance().DecrementLock("LevelMarkerSystem-WaitOnMarkers");
    }

    /// <summary>
    /// Loads each prefab path in order into the prefab array, creates the pool on a new child
    /// object, and passes it to in_onComplete right away, before this method returns.
    /// </summary>
    private void AddPoolManager(string in_poolName, PoolsManagerPool.PoolPolicy in_poolPolicy, int in_size, Action<PoolsManagerPool> in_onComplete, params string[] in_prefabFileNames)
    {
        PoolsManagerPool localPoolManager = null;

        // The pools are parented to this system's own object, not to a container found by name.
        GameObject levelMarkersContainer = gameObject;
        GameObject[] prefabs = new GameObject[in_prefabFileNames.Length];
        for (int i = 0; i < in_prefabFileNames.Length; ++i)
        {
			GameObject resource = AssetBundleLoaderSystem.LoadResource<GameObject>(in_prefabFileNames[i]);
            prefabs[i] = resource;
        }

        GameObject pm = new GameObject(in_poolName);
        pm.transform.SetParent(levelMarkersContainer.transform);
        localPoolManager = pm.AddComponent<PoolsManagerPool>();
        localPoolManager.RequestPoolCreation(in_poolPolicy, in_size, prefabs);

        in_onComplete(localPoolManager);
    }

    public bool IsLevelSelectionEnabled()
    {
        return m_levelSelectionEnable;
    }

    public void EnableLevelSelection(bool in_enable)
    {
        m_levelSelectionEnable = in_enable;
    }

    /// <summary>
    /// The segment must already be loaded by MapStreamingSystem, because the returned transform is
    /// used without a null check. A segment with no LevelMarkers child or no config entry gets no
    /// markers.
    /// </summary>
    public void Load(string in_segmentName)
    {
        Transform segment = SceneSingleton<MapStreamingSystem>.GetInstance().GetLoadedSegment(in_segmentName);
        Transform levelMarkers = segment.FindChild(k_levelMarkers);

        if(levelMarkers != null)
        {
            Maybe<MapSegmentConfig> maybeMapSegmentConfig = GetMapSegmentConfig(in_segmentName);
		
            if(maybeMapSegmentConfig.HasValue())
            {
                MapSegmentConfig mapSegmentConfig = maybeMapSegmentConfig.GetValue();
				
                IList<LevelsListSystem.LevelInfo> levelInfoForIsland = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyLevelsList(m_currentIsland);
                // The unlocked count comes from MapDataSystem's current island, while the level
                // list comes from the island that was passed to Init.
                int unlockedLevelsCount = AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland());

                // With PrevSegmentsLevelsCount 10, child 3 maps to level list entry 13. Children
                // whose index passes the end of the list are left empty.
                for(int i = 0; i < levelMarkers.childCount ; ++i)
                {
                    Transform levelMarker = levelMarkers.GetChild(i);
                    int saveGameLevelMarkerIndex = mapSegmentConfig.PrevSegmentsLevelsCount + i;

                    if(saveGameLevelMarkerIndex < levelInfoForIsland.Count)
                    {
                        LevelsListSystem.LevelInfo levelInfo = levelInfoForIsland[saveGameLevelMarkerIndex];
                        LevelMarkerData.State state = DetermineStateForLevel(levelInfo, unlockedLevelsCount);
                        CreateLevelMarker(in_segmentName, levelInfo, levelMarker, state);

                        // A marker's pips show the state of the following level, which is the path
                        // leading to it. In a list of 30 entries, entry 29 is the last one and
                        // gets no pips.
                        int lastLevelInIsland = (levelInfoForIsland.Count - 1);
                        if ((saveGameLevelMarkerIndex + 1) <= lastLevelInIsland)
                        {
                            int nextSaveGameLevelMarkerIndex = saveGameLevelMarkerIndex + 1;
                            LevelsListSystem.LevelInfo nextLevelInfo = levelInfoForIsland[nextSaveGameLevelMarkerIndex];
                            LevelMarkerData.State nextState = DetermineStateForLevel(nextLevelInfo, unlockedLevelsCount);

                            CreatePips(levelMarker, nextState);
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// A MISSING level type always gives MISSING. Otherwise the level is unlocked when
    /// ProgressNumber is at most the unlocked count: with a count of 5, ProgressNumber 5 is
    /// UNLOCKED and 6 is LOCKED.
    /// </summary>
    private LevelMarkerData.State DetermineStateForLevel(LevelsListSystem.LevelInfo in_info, int in_unlockedLevelsCount)
    {
        LevelMarkerData.State state = LevelMarkerData.State.LOCKED;
        bool unlocked = in_info.ProgressNumber <= in_unlockedLevelsCount;
        if(in_info.LevelType == LevelsListSystem.LevelType.MISSING)
        {
            state = LevelMarkerData.State.MISSING;
        }

        if(state != LevelMarkerData.State.MISSING)
        {
            state = unlocked ? LevelMarkerData.State.UNLOCKED : LevelMarkerData.State.LOCKED;
        }

        return state;
    }

    /// <summary>
    /// Only an UNLOCKED next level draws from the normal pip pool; LOCKED and MISSING draw from the
    /// locked pool. Containers with no child whose name starts with "Path_LM" get no pips and no
    /// dictionary entry.
    /// </summary>
    private void CreatePips(Transform in_levelMarker, LevelMarkerData.State in_levelState)
    {
        PoolsManagerPool pipsPool = (in_levelState == LevelMarkerData.State.UNLOCKED) ? m_levelPathPipsPool : m_levelPathPipsLockedPool;

        // First find the levelMarker path.
        Transform levelMarkerPath = null;
        for (int i = 0; i < in_levelMarker.childCount; ++i)
        {
            Transform child = in_levelMarker.GetChild(i);
            if (child.name.StartsWith(k_levelMarkerName))
            {
                levelMarkerPath = child;
                break;
            }
        }

        if (levelMarkerPath == null)
            return;
        
        // Already been created.
        if (m_pipsDictionary.ContainsKey(in_levelMarker))
        {
            ReleasePips(in_levelMarker);
        }

        m_pipsDictionary.Add(in_levelMarker, new List<PooledGameObject>());

        GameObject levelMarkerPathGameObject = levelMarkerPath.gameObject;
        for (int i = 0 ; i < levelMarkerPathGameObject.transform.childCount ; ++i)
        {
            Vector3 position = levelMarkerPathGameObject.transform.GetChild(i).transform.position;
            // Pips are placed at the path nodes' world positions with no parent set here, and each
            // is named "Pip".
            Maybe<PooledGameObject> pgo = pipsPool.GetPooledObject("Pip", position, Vector3.zero, Vector3.one);
            m_pipsDictionary[in_levelMarker].Add(pgo.GetValue());
        }
    }

    /// <summary>
    /// Scales every pip of the container to zero so PlayPipsUnlockCeremony can grow them; a
    /// container with no pips is left as it is.
    /// </summary>
    public void PreparePipsUnlockCeremony(Transform in_levelMarker)
    {
        List<PooledGameObject> pipsList = null;
        if (m_pipsDictionary.TryGetValue(in_levelMarker, out pipsList))
        {
            for (int i = 0; i < pipsList.Count; ++i)
            {
                pipsList[i].transform.localScale = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Each pip grows to full scale over 0.35 s, starting 0.315 s × its index later: pip 3 starts
    /// at 0.945 s and ends at 1.295 s. The callback is attached to the last tween, which ends last.
    /// With no pips, the callback runs at once.
    /// </summary>
    public void PlayPipsUnlockCeremony(Transform in_levelMarker, Action in_completeDelegate)
    {
        bool hasAssignedCallback = false;
        List<PooledGameObject> pipsList = null;
        if (m_pipsDictionary.TryGetValue(in_levelMarker, out pipsList))
        {
            for (int i = 0; i < pipsList.Count; ++i)
            {
                Tweener tweener = pipsList[i].transform.DOScale(Vector3.one, 0.35f).SetDelay(i * 0.315f).SetEase(Ease.OutBack);

                if (i == pipsList.Count - 1)
                {
                    hasAssignedCallback = true;
                    tweener.OnComplete(() => { in_completeDelegate(); });
                }
            }
        }

        if (!hasAssignedCallback)
            in_completeDelegate();
    }

    /// <summary>
    /// levelNumber is one-based (LevelIndex 0 gives 1). The boss check comes first, whatever the
    /// level type is; only after it does the level type choose between the saga and missing pools.
    /// </summary>
    private void CreateLevelMarker(string in_segmentName, LevelsListSystem.LevelInfo in_levelInfo, Transform in_container, LevelMarkerData.State in_levelState)
    {
        int levelNumber = in_levelInfo.LevelIndex + 1;
		
        GameObject levelMarker = null;
        LevelsListSystem.LevelInfo levelInfo = in_levelInfo;
		
        PoolsManagerPool poolManagerToUse = null;
        if (BossLevelsMetadata.IsBossLevel(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland(), levelInfo.LevelIndex + 1))
        {
            poolManagerToUse = m_bossLevelMarkersPool;
        }
        else if(levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
		{
			poolManagerToUse = m_levelMarkersPool;		
		}
		else if(levelInfo.LevelType == LevelsListSystem.LevelType.MISSING) 
		{
			poolManagerToUse = m_missingLevelMarkersPool;
		}
        Maybe<PooledGameObject> pgo = poolManagerToUse.GetPooledObject(levelInfo.LevelName, Vector3.zero, Vector3.zero, Vector3.one);
        levelMarker = pgo.GetValue().gameObject;
        // The marker becomes a child of the container and is reset to its origin with no rotation.
        levelMarker.transform.SetParent(in_container);
        levelMarker.transform.localPosition = Vector3.zero;
        levelMarker.transform.localRotation = Quaternion.identity;

        // Setup the Level Marker data
        LevelMarkerData levelMarkerData = levelMarker.GetComponent<LevelMarkerData>();
        levelMarkerData.SegmentName = in_segmentName;
        levelMarkerData.LevelName = levelInfo.LevelName;
        levelMarkerData.CurrentState = in_levelState;
        levelMarkerData.SegmentNumber = SceneSingleton<MapStreamingSystem>.GetInstance().GetSegmentNumberFromName(in_segmentName);

        // Registered here so Unload and the lookup methods can find it.
        m_levelMarkers.Add(levelMarkerData);

        LevelMarkerController levelMarkerController = levelMarker.GetComponent<LevelMarkerController>();
        if (levelMarkerController != null)
        {
            // The marker controller receives the level's highest rank as its star count, along
            // with the one-based number.
            int stars = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(levelInfo);

            levelMarkerController.Init(stars, levelNumber);
        }

		// Missing levels get no friend avatar and no bird or powerup indicator. The avatar takes
		// the zero-based LevelIndex, while the other two take the one-based levelNumber.
		if (in_levelState != LevelMarkerData.State.MISSING) {
			SceneSingleton<LevelMarkerAvatarSystem>.GetInstance().TryAddFriendAvatar(in_levelInfo.LevelIndex, levelMarker.transform);
            TryCreateMapChars(levelNumber, in_container);
            TryCreatePowerupIndicator(levelNumber, in_container);
		}
    }

    /// <summary>
    /// Walks backward so that RemoveAt does not skip entries. For each marker in the segment, it
    /// returns the map piece, detaches the level indicator and any bird or powerup indicator, then
    /// returns the pips and the marker itself.
    /// </summary>
    public void Unload(string in_segmentName)
    {
        for(int i = m_levelMarkers.Count - 1; i >= 0 ; i--)
        {
            if(m_levelMarkers[i].SegmentName == in_segmentName)
            {
                Maybe<PooledGameObject> pgo = GetMapPieceMarker(m_levelMarkers[i]);
                if (pgo.HasValue())
                {
                    GameObjectUtils.ReleasePooledObjectOrDestory(pgo.GetValue().gameObject);
                }

                Maybe<GameObject> levelIndicatorObject = GameObjectUtils.FindChildByName(m_levelMarkers[i].gameObject, k_levelIndicatorName);
                if (levelIndicatorObject.HasValue())
                {
                    GameObject obj = levelIndicatorObject.GetValue();
                    // Detached and hidden so the indicator is not returned along with the marker
                    // it sits under.
                    obj.transform.SetParent(null);
                    obj.SetActive(false);
                }

                // The bird marker and the powerup indicator are searched for under the container,
                // which is the marker's parent, not under the marker itself.
                Maybe<GameObject> birdMarker = GameObjectUtils.FindChildByName(m_levelMarkers[i].transform.parent.gameObject, k_birdMarker);
                if (birdMarker.HasValue())
                {
                    GameObject obj = birdMarker.GetValue();
                    obj.transform.SetParent(null);
                    obj.SetActive(false);
                }

                PowerupIndicatorController powerupMarker = m_levelMarkers[i].transform.parent.gameObject.GetComponentInChildren<PowerupIndicatorController>();
                if (powerupMarker != null)
                {
                    // Powerup indicators are shared objects from m_powerupMarkerObjects, so they
                    // are moved to the scene root and hidden until they are placed again.
                    powerupMarker.transform.SetParent(null);
                    powerupMarker.gameObject.SetActive(false);
                }

                // Pips are keyed by the container, which is the marker's parent, matching the key
                // CreatePips used.
                ReleasePips(m_levelMarkers[i].transform.parent);
                GameObjectUtils.ReleasePooledObjectOrDestory(m_levelMarkers[i].gameObject);

                m_levelMarkers.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Entries that compare equal to null are skipped, and the container's entry is then removed,
    /// so calling this again does nothing.
    /// </summary>
    private void ReleasePips(Transform in_levelMarker)
    {
        List<PooledGameObject> pipsList = null;
        if (m_pipsDictionary.TryGetValue(in_levelMarker, out pipsList))
        {
            for (int i = 0; i < pipsList.Count; ++i )
            {
                if (pipsList[i] != null)
                {
                    GameObjectUtils.ReleasePooledObjectOrDestory(pipsList[i].gameObject);
                }
            }

            m_pipsDictionary.Remove(in_levelMarker);
        }
    }

    /// <summary>
    /// Returns the first config whose name matches exactly and case-sensitively; None when Init has
    /// not loaded a config or no name matches.
    /// </summary>
    private Maybe<MapSegmentConfig> GetMapSegmentConfig(string in_segmentName)
    {
        if(m_mapSegmentsConfig != null)
        {
            foreach(MapSegmentConfig mapSegmentConfig in m_mapSegmentsConfig)
            {
                if(mapSegmentConfig.MapSegmentName.Equals(in_segmentName))
                {
                    return Maybe<MapSegmentConfig>.Some(mapSegmentConfig);
                }
            }
        }

        return Maybe<MapSegmentConfig>.None();
    }

    public Maybe<int> GetSegmentIndexForLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        return GetSegmentIndexForLevelIndex(in_levelInfo.LevelIndex);
    }

    /// <summary>
    /// Scans segments from last to first and returns the first one whose offset is at or below the
    /// level index, which relies on the config being ordered by rising offset. With offsets 0, 15
    /// and 32, level 20 gives the second segment and level 32 the third.
    /// </summary>
    public Maybe<int> GetSegmentIndexForLevelIndex(int in_levelIndex)
    {
        for (int i = m_mapSegmentsConfig.Length - 1 ; i >= 0 ; --i)
        {
            if(in_levelIndex >= m_mapSegmentsConfig[i].PrevSegmentsLevelsCount)
            {
                return Maybe<int>.Some(m_mapSegmentsConfig[i].SegmentIndex);
            }

        }

        return Maybe<int>.None();
    }

	public int GetNumberSegments()
	{
		return m_mapSegmentsConfig.Length;
	}

	/// <summary>
	/// The names follow the order of the config array.
	/// </summary>
	public List<string> GetSegmentNames(string in_islandName)
	{
		return m_mapSegmentsConfig.ToList().ConvertAll(element => element.MapSegmentName);
	}

    /// <summary>
    /// The index points into m_levelMarkers and holds only until markers are added or removed.
    /// </summary>
    public Maybe<int> GetLevelMarkerIndex(string in_levelName)
    {
        int index = m_levelMarkers.FindIndex(levelMarker => levelMarker.LevelName.Equals(in_levelName));
        return index >= 0 ? Maybe<int>.Some(index) : Maybe<int>.None();
    }

    public Maybe<LevelMarkerData> GetLevelMarker(int in_index)
    {
        if (in_index < 0 || in_index >= m_levelMarkers.Count)
        {
            return Maybe<LevelMarkerData>.None();
        }

        LevelMarkerData levelMarkerData = m_levelMarkers[in_index];
        return MaybeUtils.ToMaybe(levelMarkerData);
    }

    public Maybe<LevelMarkerData> GetLevelMarker(string in_levelName)
    {
        // List.Find returns null when no marker matches, and that null is passed to ToMaybe.
        LevelMarkerData levelMarkerData = m_levelMarkers.Find(levelMarker => levelMarker.LevelName.Equals(in_levelName));
        return MaybeUtils.ToMaybe(levelMarkerData);
    }

    /// <summary>
    /// Returns false when the highest unlocked LevelIndex is above in_levelNum. It also returns
    /// false when the recorded attempts exceed a nonzero attempts-to-complete count. Example:
    /// attempts-to-complete 3 with 5 attempts gives false, while attempts-to-complete 0 gives true.
    /// </summary>
    private bool IsFirstCompletionOfLevel(string in_currentIsland, int in_levelNum)
    {
        int highestLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_currentIsland).GetValue().LevelIndex;

        if (highestLevel > in_levelNum)
            return false;

        int completions = AppSingleton<AnalyticsStorageSystem>.GetInstance().GetLevelAttemptsToComplete(in_currentIsland, in_levelNum.ToString());
        int totalAttempts = AppSingleton<AnalyticsStorageSystem>.GetInstance().GetLevelAttempts(in_currentIsland, in_levelNum.ToString());

        if (totalAttempts > completions && completions != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows a bird indicator only for a level that passes IsFirstCompletionOfLevel, whose unlock
    /// is a bird, and which has not been seen on another island.
    /// </summary>
    private void TryCreateMapChars(int in_levelNum, Transform in_container)
    {
        string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();

        if (!IsFirstCompletionOfLevel(currentIsland, in_levelNum))
               return;

        Maybe<UnlockEconomyMetadata.Unlockable> maybeUnlockable =
            UnlockEconomyMetadata.GetUnlockedItemForLevel(in_levelNum, currentIsland);

        if (maybeUnlockable.HasValue())
        {
            Maybe<BirdTypes.Birds> maybeBird =
                UnlockEconomyMetadata.TryConvertUnlockableToBird(maybeUnlockable.GetValue());

            if (maybeBird.HasValue())
            {
                if (UnlockEconomyMetadata.HasSeenUnlockableOnAnotherIsland(maybeUnlockable.GetValue()))
                {
                    return;
                }
                
                // The container must have a child named "Bookmark" plus the level number. Because
                // the indicator is shared, a later level that unlocks the same bird takes it away
                // from an earlier one.
                Transform bookmark = in_container.FindChild(k_bookmarkPrefix+in_levelNum).transform;
                string birdType = BirdTypes.GetBirdTypeAsString(maybeBird.GetValue());
                GameObject birdIndicator = m_birdMarkerObjects[birdType];
                birdIndicator.GetComponent<BirdIndicatorController>().Show();
                birdIndicator.transform.SetParent(bookmark);
                birdIndicator.transform.localPosition = Vector3.zero;
                birdIndicator.transform.localRotation = Quaternion.identity;
                birdIndicator.transform.localScale = Vector3.one * k_birdIndicatorScalar;
            }
        }
    }

    /// <summary>
    /// Places the shared powerup indicator on the container's BirdPosition child when this level
    /// unlocks a powerup that has not been seen on another island.
    /// </summary>
    private void TryCreatePowerupIndicator(int in_levelNum, Transform in_container)
	{
        string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();

        if (!IsFirstCompletionOfLevel(currentIsland, in_levelNum))
            return;

        Dictionary<string, int> progress = AppSingleton<LevelProgressSystem>.GetInstance().GetProgress();
	    // Saved progress beyond this level also suppresses the indicator: with progress 12, level
	    // 12 continues and level 11 returns.
	    if (progress.ContainsKey(currentIsland) && progress[currentIsland] > in_levelNum)
	    {
		    return;
	    }

		Maybe<UnlockEconomyMetadata.Unlockable> maybeUnlockable =
			UnlockEconomyMetadata.GetUnlockedItemForLevel(in_levelNum, currentIsland);

		if (maybeUnlockable.HasValue()) {
			UnlockEconomyMetadata.Unlockable unlockable = maybeUnlockable.GetValue();

            if (UnlockEconomyMetadata.HasSeenUnlockableOnAnotherIsland(unlockable))
            {
                return;
            }

            Maybe<InventoryItemType> maybeInventoryItemType =
                UnlockEconomyMetadata.ConvertUnlockableToInventoryItemType(unlockable);

			if(!maybeInventoryItemType.HasValue()) {
                // the unlock was a bird, do nothing here.
				return;
			}

			InventoryItemType inventoryItemType = maybeInventoryItemType.GetValue();

            // The container must have a descendant named "BirdPosition", because GetValue is
            // called without a check.
            Transform bird = GameObjectUtils.FindChildByName(in_container.gameObject, k_levelMarkerBirdPosition).GetValue().transform; 

            // Juggle powerup indicator to bird position transform
            GameObject powerupIndicator = m_powerupMarkerObjects[inventoryItemType];
            powerupIndicator.SetActive(true);
            powerupIndicator.transform.SetParent(bird);
			powerupIndicator.transform.localPosition = Vector3.zero;
            powerupIndicator.transform.localRotation = Quaternion.Euler(0, 0, 0);
            // Transform.Rotate defaults to local space, so the fixed angles are applied on top of
            // the identity rotation just set.
            powerupIndicator.transform.Rotate(k_powerupIndicatorRotation);
            powerupIndicator.transform.localScale = Vector3.one * k_powerupIndicatorScalar;
        }
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for names other than the three bird keys
    /// added in Init.
    /// </summary>
    public GameObject GetBirdIndicator(string in_birdName)
    {
        return m_birdMarkerObjects[in_birdName];
    }

    /// <summary>
    /// Unlike GetBirdIndicator, this returns None for a type that has no indicator instead of
    /// throwing.
    /// </summary>
    public Maybe<GameObject> GetPowerupIndicator(InventoryItemType in_itemType)
    {
        if (m_powerupMarkerObjects.ContainsKey(in_itemType)) {
            return Maybe<GameObject>.Some(m_powerupMarkerObjects[in_itemType]);
        }
        
        return Maybe<GameObject>.None();
    }

    /// <summary>
    /// Looks for a child named with the level name plus "_MapPiece"; Unload returns it to its pool
    /// if it has a PooledGameObject component.
    /// </summary>
    private Maybe<PooledGameObject> GetMapPieceMarker(LevelMarkerData in_levelMarker)
    {
        Maybe<GameObject> maybeMapPiece = GameObjectUtils.FindChildByName(in_levelMarker.gameObject, in_levelMarker.LevelName + k_mapPieceMarkerSuffix);
        if (maybeMapPiece.HasValue())
        {
            return MaybeUtils.ToMaybe(maybeMapPiece.GetValue().GetComponent<PooledGameObject>());
        }

        return Maybe<PooledGameObject>.None();
    }

    /// <summary>
    /// Applied in order, so when both flags are set, selection ends up disabled.
    /// </summary>
    public void ExecuteCommand(LevelMarkersSystem.Command in_command)
    {
        if (in_command.EnableLevelSelection)
        {
            EnableLevelSelection(true);
        }

        if (in_command.DisableLevelSelection)
        {
            EnableLevelSelection(false);
        }
    }

    /// <summary>
    /// Sets a display for an unlockable (powerups) at the level marker given by the level number.
    /// </summary>
    /// <returns><c>true</c>, if the unlockable was set for display, <c>false</c> if nothing was set (i.e. there is no unlockable for the level, or the arguments are invalid).</returns>
    public bool TrySetUnlockableDisplay(bool in_show, int in_lvlIndex, string in_islandName)
    {
        // The level number and island name are passed straight to the unlock lookup, with no
        // connection to the markers placed on the map.
        var maybeUnlockable = UnlockEconomyMetadata.GetUnlockedItemForLevel(in_lvlIndex, in_islandName);

        if (maybeUnlockable.HasValue())
        {
            var unlock = maybeUnlockable.GetValue();

            var maybeItemType = UnlockEconomyMetadata.ConvertUnlockableToInventoryItemType(unlock);

            if (maybeItemType.HasValue())
            {
                var itemType = maybeItemType.GetValue();

                // Uses the scene singleton rather than this instance. The method returns false
                // when the unlock is a bird, has no indicator, or the indicator lacks a
                // PowerupIndicatorController.
                var maybePowerupIndicator = SceneSingleton<LevelMarkersSystem>.GetInstance().GetPowerupIndicator(itemType);
                if (maybePowerupIndicator.HasValue())
                {
                    var powerupController = maybePowerupIndicator.GetValue().GetComponent<PowerupIndicatorController>();
                    if (powerupController != null && in_show)
                    {
                        powerupController.Show(false);
                        return true;
                    }
                    else if (powerupController != null && !in_show)
                    {
                        powerupController.Hide(false);
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
