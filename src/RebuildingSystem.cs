/*
 * Runs random rebuilder drops during a level. At start it picks the config for the current island,
 * instantiates the spline set and one flying object per Type, reads economy metadata and decides
 * whether the feature is unlocked. Activation requests come from bird bounces and from a timer in
 * Update. Each request is gated by a percentage roll, the enable flag, the overall cooldown and
 * having no drop in progress. An accepted request gathers free drop locations and starts a random
 * flyer on a random spline. The flyer's event command triggers the drop, whose completion callback
 * restarts the cooldown and clears the busy state.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RebuilderDropGenerator))]
public class RebuildingSystem : SceneSingleton<RebuildingSystem>
{
	public enum Source
	{
		/// <summary>
		/// NONE in m_previousDropSource means no drop is in progress; any other value blocks Update
		/// and further requests.
		/// </summary>
		NONE = -1,
		RAGE,
		BOUNCE,
		TIME,
		DEBUG,
		TOTAL
	}

	/// <summary>
	/// Used as the index into m_flyingObjects and into each config's prefab paths, so the paths
	/// must list the pig plane first and the eagle second.
	/// </summary>
	public enum Type
	{
		PIG_PLANE,
		MIGHTY_EAGLE,
		TOTAL
	}

	private struct IslandConfig
	{
		public string m_islandName;

		public string[] m_flyingObjectPrefabPaths;

		public IslandConfig(string in_islandName, string[] in_flyingPrefabPaths)
		{
			this.m_islandName = in_islandName;
			this.m_flyingObjectPrefabPaths = in_flyingPrefabPaths;
		}
	}

	private const string k_flyingObjectSplinePrefab = "Rebuilder/FlyingObjectSplines";

	/// <summary>
	/// Matched against the current island by exact name in SelectIslandConfig.
	/// </summary>
	private static readonly RebuildingSystem.IslandConfig[] k_islandConfigs = new RebuildingSystem.IslandConfig[]
	{
		new RebuildingSystem.IslandConfig("BirdIsland", new string[]
		{
			"Rebuilder/PigPlane_BirdIsland",
			"Rebuilder/MightyEagle"
		}),
		new RebuildingSystem.IslandConfig("PigIsland", new string[]
		{
			"Rebuilder/PigPlane_PigIsland",
			"Rebuilder/MightyEagle"
		})
	};

	private bool m_enable;

	/// <summary>
	/// Starts at MaxValue so the cooldown counts as expired before the first drop.
	/// </summary>
	private float m_overallCooldownElapsedTime = float.MaxValue;

	/// <summary>
	/// Game time since activation or since the last TIME-sourced drop completed.
	/// </summary>
	private float m_activationElapsedTime;

	private RebuilderDropGenerator m_dropGenerator;

	private RebuildingEconomyMetadata.Metadata.Data m_economyMetadata;

	/// <summary>
	/// Filled by a successful request and consumed by the flyer's event command; null means no drop
	/// is pending.
	/// </summary>
	private RebuilderDropGenerator.FreeLocations m_freeLocations;

	private RebuildingSystem.Source m_previousDropSource = RebuildingSystem.Source.NONE;

	private GameObject m_splinesGameObject;

	private CurvySpline[] m_flyingObjectSplines;

	/// <summary>
	/// One slot per Type; Start fills as many slots as the island config has paths.
	/// </summary>
	private FlyingObject[] m_flyingObjects = new FlyingObject[2];

	private bool m_hasBeenUnlocked;

	private RebuildingSystem.IslandConfig SelectIslandConfig()
	{
		string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
		for (int i = 0; i < RebuildingSystem.k_islandConfigs.Length; i++)
		{
			if (RebuildingSystem.k_islandConfigs[i].m_islandName.CompareTo(currentIsland) == 0)
			{
				return RebuildingSystem.k_islandConfigs[i];
			}
		}
		LogUtils.ErrorLog("RebuildingSystem::SelectIslandConfig - Cannot find island config");
		// On a miss it returns a default config, whose name and path array are null.
		return default(RebuildingSystem.IslandConfig);
	}

	private void Start()
	{
		RebuildingSystem.IslandConfig islandConfig = this.SelectIslandConfig();
		GameObject splinesPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>("Rebuilder/FlyingObjectSplines", ".prefab");
		this.m_splinesGameObject = UnityEngine.Object.Instantiate<GameObject>(splinesPrefab);
		this.m_splinesGameObject.name = splinesPrefab.name;
		this.m_splinesGameObject.transform.SetParent(base.gameObject.transform);
		this.m_splinesGameObject.transform.localPosition = Vector3.zero;
		this.m_splinesGameObject.transform.localRotation = Quaternion.identity;
		this.m_splinesGameObject.transform.localScale = Vector3.one;
		this.m_flyingObjectSplines = this.m_splinesGameObject.GetComponentsInChildren<CurvySpline>();
		// The splines stay inactive until a request succeeds.
		this.m_splinesGameObject.SetActive(false);
		for (int i = 0; i < islandConfig.m_flyingObjectPrefabPaths.Length; i++)
		{
			this.m_flyingObjects[i] = this.LoadFlyingObject((RebuildingSystem.Type)i, islandConfig.m_flyingObjectPrefabPaths[i]);
		}
		this.m_dropGenerator = base.GetComponent<RebuilderDropGenerator>();
		LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
		this.m_economyMetadata = RebuildingEconomyMetadata.GetIslandDataSet(levelInfo.IslandName);
		Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(levelInfo.IslandName);
		// Saga map levels unlock once the highest unlocked level's progress number reaches
		// unlockLevelNumber. For example, with unlockLevelNumber 5, progress 4 stays locked and
		// progress 5 unlocks. Other level types, or a missing unlocked level, count as unlocked.
		if (levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL && highestUnlockedLevelInfo.HasValue())
		{
			this.m_hasBeenUnlocked = (highestUnlockedLevelInfo.GetValue().ProgressNumber >= this.m_economyMetadata.unlockLevelNumber);
		}
		else
		{
			this.m_hasBeenUnlocked = true;
		}
		// Both subscriptions are removed in OnRelease.
		SceneSingleton<LauncherSystem>.GetInstance().OnLaunchableLoaded += new Action(this.OnLaunchableLoaded);
		AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete += new ObjectiveSystem.RoomCompleteDelegate(this.OnRoomComplete);
	}

	private FlyingObject LoadFlyingObject(RebuildingSystem.Type in_type, string in_prefabPath)
	{
		GameObject prefab = AssetBundleLoaderSystem.LoadResource<GameObject>(in_prefabPath, ".prefab");
		GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
		instance.name = prefab.name;
		instance.transform.SetParent(base.gameObject.transform);
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
		instance.transform.localScale = Vector3.one;
		FlyingObject flyingObject = instance.GetComponent<FlyingObject>();
		flyingObject.Init(in_type);
		flyingObject.OnEventCommand += new Action<FlyingObject>(this.OnFlyingObjectEventCommandRaised);
		return flyingObject;
	}

	public override void OnRelease()
	{
		if (this.m_dropGenerator != null)
		{
			this.m_dropGenerator.Reset();
		}
		// Each unsubscribe is skipped when its singleton lookup returns null.
		if (SceneSingleton<LauncherSystem>.GetInstance() != null)
		{
			SceneSingleton<LauncherSystem>.GetInstance().OnLaunchableLoaded -= new Action(this.OnLaunchableLoaded);
		}
		if (AppSingleton<ObjectiveSystem>.GetInstance() != null)
		{
			AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete -= new ObjectiveSystem.RoomCompleteDelegate(this.OnRoomComplete);
		}
		for (int i = 0; i < this.m_flyingObjects.Length; i++)
		{
			this.m_flyingObjects[i].OnEventCommand -= new Action<FlyingObject>(this.OnFlyingObjectEventCommandRaised);
		}
	}

	/// <summary>
	/// Only clears the flag and leaves the timers as they are. Because m_enable starts false,
	/// nothing runs until ActivateSystem is called.
	/// </summary>
	public void DeactivateSystem()
	{
		if (this.IsRebuilderActive())
		{
			this.m_enable = false;
		}
	}

	public void ActivateSystem()
	{
		if (this.IsRebuilderActive())
		{
			// Restarts from an expired cooldown and a fresh activation timer, and clears the
			// generator's state.
			this.m_overallCooldownElapsedTime = float.MaxValue;
			this.m_activationElapsedTime = 0f;
			this.m_dropGenerator.Reset();
			this.m_enable = true;
		}
	}

	private void OnRoomComplete(int in_room)
	{
		this.DeactivateSystem();
	}

	private void RequestOnBounceActivation()
	{
		if (this.IsRebuilderActive() && this.IsLucky(this.m_economyMetadata.onBounceActivationProbability))
		{
			this.RequestActivation(RebuildingSystem.Source.BOUNCE, false);
		}
	}

	private void RequestOnTimerActivation()
	{
		// Until a drop starts, this rolls again on every frame after the timer expires. The
		// activation timer resets only when a TIME drop completes.
		if (this.IsRebuilderActive() && this.HasActivationTimerExpired() && this.IsLucky(this.m_economyMetadata.onRageActivationProbability))
		{
			this.RequestActivation(RebuildingSystem.Source.TIME, false);
		}
	}

	public void RequestOnDebugActivation()
	{
	}

	/// <summary>
	/// in_forceActivation bypasses only the unlock and cooldown checks; the enable and busy checks
	/// still apply.
	/// </summary>
	private void RequestActivation(RebuildingSystem.Source in_source, bool in_forceActivation = false)
	{
		if (!this.m_enable || this.m_previousDropSource != RebuildingSystem.Source.NONE)
		{
			return;
		}
		if (!in_forceActivation && (!this.IsRebuilderActive() || !this.HasOverallCooldownExpired()))
		{
			return;
		}
		this.m_freeLocations = this.m_dropGenerator.GetFreeClassifiedLocations();
		// With no free locations nothing starts and the source stays NONE, so the next request can
		// try again.
		if (this.m_freeLocations.GetTotalLocationCount() > 0)
		{
			// Moves the splines onto the current segment before a flyer starts on one of them.
			this.m_splinesGameObject.transform.position = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().position;
			this.m_splinesGameObject.SetActive(true);
			LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
			RebuildingSystem.Type flyerType = RebuildingEconomyMetadata.GetRandRebuilderFlyerType(levelInfo.IslandName);
			FlyingObject flyingObject = this.m_flyingObjects[(int)flyerType];
			flyingObject.SetSplineAndStart(this.m_flyingObjectSplines[UnityEngine.Random.Range(0, this.m_flyingObjectSplines.Length)]);
			// Marks a drop in progress until the generator calls OnDropCompleteAction.
			this.m_previousDropSource = in_source;
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.REBUILDER_ACTIVATED, new string[0]);
		}
		else
		{
			this.m_freeLocations = null;
		}
	}

	private void Update()
	{
		// Both timers freeze while the system is disabled or a drop is running.
		if (!this.m_enable || this.m_previousDropSource != RebuildingSystem.Source.NONE)
		{
			return;
		}
		// The cooldown stops accumulating once it reaches the threshold.
		if (!this.HasOverallCooldownExpired())
		{
			this.m_overallCooldownElapsedTime += SceneSingleton<TimeScaleSystem>.GetInstance().GetDeltaTime(Time.Channel.GAME);
		}
		this.m_activationElapsedTime += SceneSingleton<TimeScaleSystem>.GetInstance().GetDeltaTime(Time.Channel.GAME);
		this.RequestOnTimerActivation();
	}

	/// <summary>
	/// Passed to PerformDrop as its completion callback.
	/// </summary>
	public void OnDropCompleteAction()
	{
		this.m_overallCooldownElapsedTime = 0f;
		// Only timer-sourced drops restart the activation timer, so a bounce drop does not delay
		// the next timed roll.
		if (this.m_previousDropSource == RebuildingSystem.Source.TIME)
		{
			this.m_activationElapsedTime = 0f;
		}
		this.m_previousDropSource = RebuildingSystem.Source.NONE;
	}

	private bool IsRebuilderActive()
	{
		return this.m_economyMetadata.rebuildingSystemActive && this.m_hasBeenUnlocked;
	}

	private bool HasOverallCooldownExpired()
	{
		return this.m_overallCooldownElapsedTime >= this.m_economyMetadata.overallCooldownTimer;
	}

	private bool HasActivationTimerExpired()
	{
		return this.m_activationElapsedTime >= this.m_economyMetadata.activationTimerLength;
	}

	/// <summary>
	/// in_probability is a percentage. For example, 25 succeeds when the roll in 0–100 is at most
	/// 25, about one time in four, and 100 always succeeds.
	/// </summary>
	private bool IsLucky(float in_probability)
	{
		return in_probability >= UnityEngine.Random.Range(0f, 100f);
	}

	/// <summary>
	/// Hooks bounce and exhaustion on the loaded launchable; OnLaunchableExhausted removes both
	/// handlers.
	/// </summary>
	private void OnLaunchableLoaded()
	{
		SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable().Select(delegate(GameObject launchable)
		{
			launchable.GetComponent<BirdController>().OnBounce += new Action(this.RequestOnBounceActivation);
			launchable.GetComponent<ExhaustedEvent>().OnExhausted += new Action<GameObject>(this.OnLaunchableExhausted);
		});
	}

	private void OnLaunchableExhausted(GameObject in_exhaustedLaunchable)
	{
		in_exhaustedLaunchable.GetComponent<BirdController>().OnBounce -= new Action(this.RequestOnBounceActivation);
		in_exhaustedLaunchable.GetComponent<ExhaustedEvent>().OnExhausted -= new Action<GameObject>(this.OnLaunchableExhausted);
	}

	private void OnFlyingObjectEventCommandRaised(FlyingObject in_triggeringObject)
	{
		if (this.m_freeLocations != null && this.m_freeLocations.GetTotalLocationCount() > 0)
		{
			// The integer Random.Range excludes its maximum, so +1 makes maxDropsCount reachable.
			// For example, min 1 and max 3 give 1, 2 or 3 drops.
			this.m_dropGenerator.PerformDrop(in_triggeringObject.GetRebuilderType(), this.m_freeLocations, new Action(this.OnDropCompleteAction), UnityEngine.Random.Range(this.m_economyMetadata.minDropsCount, this.m_economyMetadata.maxDropsCount + 1), this.m_economyMetadata.dropProbabilies);
			if (in_triggeringObject.GetRebuilderType() == RebuildingSystem.Type.PIG_PLANE)
			{
				AppSingleton<AudioSystem>.GetInstance().Play("PigPilotDropTaunt", 0f, 0);
			}
			// Clearing this makes any further event command from the same flight log an error
			// instead of dropping again.
			this.m_freeLocations = null;
		}
		else
		{
			LogUtils.ErrorLog(string.Format("{0}::OnFlyingObjectEventCommandRaised: m_freeLocations is null or empty!", base.GetType()));
		}
	}
}
