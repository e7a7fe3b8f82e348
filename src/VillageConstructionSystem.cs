/*
 * Builds the village scene's view of building state. It spawns a sign for every building type,
 * registers each marker under the marker container by its type, and then matches each marker to
 * the state that VillageBuildingSystem reports. A locked slot drops its building and shows debris
 * and a lock. A built slot spawns its prefab under the marker, hides debris and lock, and gets a
 * call-to-action canvas. Load runs once from Start, and the same sync runs again whenever
 * VillageStorageSystem raises its updated or reset events, while BuildNow and ExecuteCommand
 * instead play the marker's construction animation and report the build to VillageBuildingSystem.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * 
 * This controls constructing the buildings
 * 
 */
public class VillageConstructionSystem : SceneSingleton<VillageConstructionSystem>
{
    /// <summary>
    /// Carries a building type as text; ExecuteCommand parses it with Enum.Parse, so it must match
    /// a VillageBuilding.Type member name exactly.
    /// </summary>
    public class Command
    {
        public string BuildingName;
    }

    // Constants
    private const string k_markerContainerName = "VillageMarkers";
    /// <summary>
    /// Prefix for per-type prefab paths under Resources; the enum name is appended, so AIMLINE
    /// loads Village/VillageBuilding_AIMLINE.
    /// </summary>
    private const string k_villageHousePrefabsPath = "Village/VillageBuilding_";
    private const string k_ctaCanvasPrefabPath = "Village/CallToActionCanvas";
    private const string k_callToActionLocatorName = "Loc_CallToAction";
    private const string k_signCanvasPrefab = "Village/SignCanvas";
    /// <summary>
    /// The negative x scale mirrors each sign canvas horizontally once it is attached to its sign
    /// node.
    /// </summary>
    private static readonly Vector3 k_signCanvasScale = new Vector3(-1.0f, 1.0f, 1.0f);

    /// <summary>
    /// Pairs a scene marker with the building spawned on it; the building object stays null while
    /// the slot is locked, which is what HasData tests.
    /// </summary>
    private class VillageMapBuildingInfo
    {
        public VillageMarkerController m_markerController;
        public GameObject m_buildingObject;

        /// <summary>
        /// True only once a building has been spawned on a registered marker; UpdateBuildings uses
        /// it to tell whether the slot already matches the stored state.
        /// </summary>
        public bool HasData() { return m_markerController != null && m_buildingObject != null; }
    }

    // Building prefabs
    private GameObject[]    m_villageHousesPrefabs;
    private GameObject      m_signCanvasPrefab;

    // Building Peg info
    private Dictionary<VillageBuilding.Type, VillageMapBuildingInfo> m_buildings = new Dictionary<VillageBuilding.Type, VillageMapBuildingInfo>();

    /// <summary>
    /// Cached from a child in OnAwake; LockBuilding, OnBuildingUnlocked and
    /// GetBuildingDebrisPosition all use it without a null check.
    /// </summary>
    private VillageDebrisController m_villageDebrisController;

    public override void OnAwake()
    {
        m_villageDebrisController = GetComponentInChildren<VillageDebrisController>();
    }

    /// <summary>
    /// The marker dictionary must be filled before UpdateBuildings walks it, so slot setup comes
    /// first.
    /// </summary>
    void Load()
    {
        InitializeBuildingSlots();
        UpdateBuildings();
    }
    
    /// <summary>
    /// Start runs after every Awake, so the debris controller's array and each marker's cached
    /// components are ready. Subscribing after Load makes the first sync the explicit one, and
    /// later storage changes call UpdateBuildings again.
    /// </summary>
    void Start()
    {
        Load();

        AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsUpdated += UpdateBuildings;
        AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsReset   += UpdateBuildings;
    }

    private void InitializeBuildingSlots()
    {
        // Create Prefab Array 
        m_villageHousesPrefabs = new GameObject[(int)VillageBuilding.Type.TOTAL];
        m_signCanvasPrefab = Resources.Load(k_signCanvasPrefab, typeof(GameObject)) as GameObject;

        UIBuildingSignController signController = null;
        UILockedBuildingPopupController popUpController = null;

        // One prefab load and one sign per enum index from 0 to TOTAL - 1; each type's sign node
        // must be findable by GameObject.Find, since its transform is used unchecked.
        for (int i = 0; i < m_villageHousesPrefabs.Length; ++i)
        {
            VillageBuilding.Type type = (VillageBuilding.Type)i;

            // Load the prefab
            m_villageHousesPrefabs[i] = Resources.Load(k_villageHousePrefabsPath + type.ToString(), typeof(GameObject)) as GameObject;

            // Create sign post
            GameObject signNode = GameObject.Find(VillageUtils.GetSignNodeForBuildingType(type));
            GameObject signGO = GameObject.Instantiate(m_signCanvasPrefab);
            signGO.transform.SetParent(signNode.transform);
            signGO.transform.localPosition = Vector3.zero;
            signGO.transform.localRotation = Quaternion.identity;
            signGO.transform.localScale = k_signCanvasScale;
            // Moves the sign by a tenth of the node's forward vector so it sits slightly off the
            // node.
            signGO.transform.Translate(signNode.transform.forward * 0.1f); 
            signController = signGO.GetComponent<UIBuildingSignController>();
            signController.SetBuildingType(type);
        }

        // Brute force through the buildings to create building dictionary
        Transform markerContainer = transform.FindChild(k_markerContainerName);
        // Only children with a VillageMarkerController become slots; a second marker of the same
        // type replaces the first in the dictionary.
        for (int i = 0; i < markerContainer.childCount; ++i)
        {
            Transform child = markerContainer.GetChild(i);
            VillageMarkerController marker = child.GetComponent<VillageMarkerController>();
            if( marker != null )
            {
                VillageMapBuildingInfo bi = new VillageMapBuildingInfo();
                bi.m_markerController = marker;
                m_buildings[marker.m_type] = bi;

                // The lock popup is optional per marker and is told which building type it belongs
                // to.
                popUpController = child.GetComponentInChildren<UILockedBuildingPopupController>();
                if (popUpController != null)
                {
                    popUpController.InitBuiling(marker.m_type);
                }
            }
        }
    }

    // Sync the buildings to the backend state, BuildingSystem
    private void UpdateBuildings()
    {
        VillageMapBuildingInfo buildingInfo = null;

        // Go through our building dictionary and set up based on current (game agnostic)building system state
        // This is called when loading and when stuff changes
        foreach (KeyValuePair<VillageBuilding.Type, VillageMapBuildingInfo> pair in m_buildings)
        {
            buildingInfo = pair.Value;
            VillageBuilding.Type type = buildingInfo.m_markerController.m_type;

            // Get the building data
            VillageBuilding.State state = VillageBuildingSystem.GetInstance().GetBuildingState(type);
            // Only two transitions act: LOCKED with a spawned building tears it down, BUILT
            // without one spawns it. A LOCKED slot never built, or any other state, leaves the
            // slot as is, so calling again with unchanged state does nothing.
            if ( state == VillageBuilding.State.LOCKED && buildingInfo.HasData() )
            {
                LockBuilding(type, buildingInfo);
            }
            else if ( state == VillageBuilding.State.BUILT && !buildingInfo.HasData() )
            {
                UnlockBuilding(type, buildingInfo);
            }
        }
    }
    /// <summary>
    /// The building is deactivated at once because Destroy only takes effect at the end of the
    /// frame; debris and the lock popup then reappear.
    /// </summary>
    private void LockBuilding(VillageBuilding.Type in_type, VillageMapBuildingInfo in_buildingInfo)
    {
        // Destroy the gameobject
        if ( in_buildingInfo.m_buildingObject != null )
        {
            in_buildingInfo.m_buildingObject.SetActive(false);
            Destroy(in_buildingInfo.m_buildingObject);  
            in_buildingInfo.m_buildingObject = null;
        }

        m_villageDebrisController.ActivateDebris(in_type);

        // Show the lock on the marker
        if (in_buildingInfo.m_markerController != null)
        {
            in_buildingInfo.m_markerController.ShowLock();
        }
    }

    /// <summary>
    /// Used when syncing to a state that is already BUILT: the building appears instantly with its
    /// call-to-action and idle animation, with no construction animation or notification.
    /// </summary>
    private void UnlockBuilding(VillageBuilding.Type in_type, VillageMapBuildingInfo in_buildingInfo)
    {
        OnBuildingUnlocked(in_type, in_buildingInfo);
        CreateCallToActionCanvas(in_type, in_buildingInfo.m_buildingObject);

        // Start idle animation
        in_buildingInfo.m_buildingObject.GetComponent<VillageBuildingController>().PlayIdleAnimation();
    }

    /// <summary>
    /// The building is spawned at once, while the call-to-action canvas and the NotifyBuildingBuilt
    /// report wait until the marker's construction animation finishes.
    /// </summary>
    private void PlayUnlockBuildingCeremony(VillageBuilding.Type in_type, VillageMapBuildingInfo in_buildingInfo)
    {
        OnBuildingUnlocked(in_type, in_buildingInfo);

        in_buildingInfo.m_markerController.PlayConstructBuildingAnimation(
            () => 
            {
                CreateCallToActionCanvas(in_type, in_buildingInfo.m_buildingObject);
                VillageBuildingSystem.GetInstance().NotifyBuildingBuilt(in_type);
            }
        );
    }

    /// <summary>
    /// Unknown types are ignored. Unlike the ceremony path, NotifyBuildingBuilt is called right
    /// away, and only the canvas waits for the animation callback, which reads m_buildingObject
    /// when it runs.
    /// </summary>
    public void BuildNow(VillageBuilding.Type in_type)
    {
        VillageMapBuildingInfo buildingInfo = null;
        VillageBuilding.Type buildingType = in_type;
        if (m_buildings.TryGetValue(buildingType, out buildingInfo))
        {
            OnBuildingUnlocked(in_type, buildingInfo);
            buildingInfo.m_markerController.PlayConstructBuildingAnimation(() => { CreateCallToActionCanvas(buildingType, buildingInfo.m_buildingObject); });
            VillageBuildingSystem.GetInstance().NotifyBuildingBuilt(buildingType);
        }
    }

    /// <summary>
    /// First step of every unlock path; it sets m_buildingObject, which the later canvas and
    /// animation steps read.
    /// </summary>
    private void OnBuildingUnlocked(VillageBuilding.Type in_type, VillageMapBuildingInfo in_buildingInfo)
    {
        in_buildingInfo.m_buildingObject = CreateBuilding(in_type, in_buildingInfo.m_markerController);

        // Deactivate debris
        m_villageDebrisController.DeactivateDebris(in_type);

        // Hide the lock icon
        in_buildingInfo.m_markerController.HideLock();
    }

    private GameObject CreateBuilding(VillageBuilding.Type in_type, VillageMarkerController in_buildingMarker)
    {
        // Create the building
        GameObject building = null;

        // NONE and TOTAL have no prefab slot to index, so only other types load a prefab and get a
        // VillageBuildingController; the fallback cube has no controller.
        if (in_type != VillageBuilding.Type.NONE && in_type != VillageBuilding.Type.TOTAL)
        {
            building = in_buildingMarker.InstantiateBuilding(m_villageHousesPrefabs[(int)in_type]);

            // Add the building controller to the building
            VillageBuildingController buildingController = building.AddComponent<VillageBuildingController>();
            buildingController.Init(in_type);
        }
        else
        {
            // The default type shouldn't reach here - so just add a placeholder cube
            building = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        return building;
    }

    /// <summary>
    /// The building must have a descendant named Loc_CallToAction; the canvas is parented to it and
    /// set up for this building type.
    /// </summary>
    private void CreateCallToActionCanvas(VillageBuilding.Type in_buildingType, GameObject in_buildingGO)
    {
        // Get where the call to action canvas is going to go
        Maybe<GameObject> callToActionLoc = GameObjectUtils.FindChildByName(in_buildingGO, k_callToActionLocatorName);
        Transform callToAction = callToActionLoc.GetValue().transform;

        // Create the call to action
        GameObject ctaCanvasPrefab = Resources.Load<GameObject>(k_ctaCanvasPrefabPath);
        GameObject ctaCanvasGO = GameObject.Instantiate(ctaCanvasPrefab);
        ctaCanvasGO.name = ctaCanvasPrefab.name;

        // Attach it to the locator
        ctaCanvasGO.transform.SetParent(callToAction);
        UICallToActionController ctaController = ctaCanvasGO.GetComponent<UICallToActionController>();
        ctaController.Init(in_buildingType);

        DarkeningController darkeningController = ctaCanvasGO.GetComponent<DarkeningController>();
        // The id joins the canvas name and the type, e.g. a canvas named CallToActionCanvas and
        // type WARP give CallToActionCanvas_WARP; renaming away the clone name keeps this
        // predictable.
        darkeningController.SetControllerId(ctaCanvasGO.name + "_" + in_buildingType.ToString());
    }

    /// <summary>
    /// Returns null when no marker registered the type.
    /// </summary>
    VillageMapBuildingInfo GetBuildingInfo(VillageBuilding.Type in_buildingType)
    {
        VillageMapBuildingInfo buildingInfo = null;
        m_buildings.TryGetValue(in_buildingType, out buildingInfo);

        return buildingInfo;
    }

    /// <summary>
    /// Undoes the Start subscriptions; skipped when the storage singleton is already gone.
    /// </summary>
    public override void OnRelease()
    {
        if (AppSingleton<VillageStorageSystem>.GetInstance() != null)
        {
            AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsUpdated -= UpdateBuildings;
            AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsReset -= UpdateBuildings;
        }
    }
    
    /// <summary>
    /// A null name does nothing. Enum.Parse throws on a name that is not a member, and the
    /// dictionary indexer throws if no marker registered the parsed type.
    /// </summary>
    public void ExecuteCommand(Command in_command)
    {
        if (in_command.BuildingName != null)
        {
            VillageBuilding.Type buildingType = (VillageBuilding.Type)System.Enum.Parse(typeof(VillageBuilding.Type), in_command.BuildingName);
            PlayUnlockBuildingCeremony(buildingType, m_buildings[buildingType]);
        }
    }

    /// <summary>
    /// Tries the power-up mapping first and falls back to the token mapping when it gives NONE,
    /// then asks the debris controller for that type's position.
    /// </summary>
    public Vector3 GetBuildingDebrisPosition(InventoryItemType in_type)
    {
        VillageBuilding.Type buildingType = InventoryItemTypeUtils.GetBuildingTypeForPowerUpType(in_type);
        if (buildingType == VillageBuilding.Type.NONE)
        {
            buildingType = InventoryItemTypeUtils.GetBuildingTypeForPowerUpTokenType(in_type);
        }

        return m_villageDebrisController.GetBuildingPosition(buildingType);
    }
}
