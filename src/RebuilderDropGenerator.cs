/*
 * Drops toy crates onto free spots in the current room segment. GetFreeClassifiedLocations sorts
 * unused TOY_CRATE locations into three size buckets by how much clear space each has. PerformDrop
 * draws random spots from that result without repeats and rolls a toy size from the probability
 * row for each spot's size. It then scales a pooled crate to fit the toy and queues it as a
 * staggered drop. Pools come by name from the room's RebuilderPoolsManager, and a scheduled
 * callback finishes the drop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RebuilderDropGenerator : LuckyDropGenerator
{
	/// <summary>
	/// Three lists of locations, one per size index, plus a flat list of (size, index) pairs used
	/// for uniform random picks across all buckets.
	/// </summary>
	public class FreeLocations
	{
		private List<LuckyDropLocation>[] m_classifiedLocations;

		/// <summary>
		/// Each Vector2 holds the bucket in x and the position within that bucket's list in y. The
		/// bucket lists never shrink, so these indices stay valid after extraction.
		/// </summary>
		private List<Vector2> m_locationsIndicesList;

		public FreeLocations()
		{
			m_classifiedLocations = new List<LuckyDropLocation>[3];
			for (int i = 0; i < m_classifiedLocations.Length; i++)
			{
				m_classifiedLocations[i] = new List<LuckyDropLocation>();
			}
			m_locationsIndicesList = new List<Vector2>();
		}

		public void AddLocation(int in_size, LuckyDropLocation in_luckyDropLocation)
		{
			m_classifiedLocations[in_size].Add(in_luckyDropLocation);
			m_locationsIndicesList.Add(new Vector2(in_size, m_classifiedLocations[in_size].Count - 1));
		}

		public int GetTotalLocationCount()
		{
			return m_locationsIndicesList.Count;
		}

		/// <summary>
		/// Removes and returns a random pair, so repeated calls never give the same spot twice. The
		/// list must not be empty: Range(0, 0) yields 0, and indexing an empty list throws.
		/// </summary>
		public Vector2 ExtractLocation()
		{
			int index = UnityEngine.Random.Range(0, m_locationsIndicesList.Count);
			Vector2 result = m_locationsIndicesList[index];
			m_locationsIndicesList.RemoveAt(index);
			return result;
		}

		public LuckyDropLocation GetLuckyDropLocation(Vector2 in_indices)
		{
			return m_classifiedLocations[(int)in_indices.x][(int)in_indices.y];
		}
	}

	private const string k_toysPoolNameSuffix = "RebuilderToys_";

	private const LuckyDropType k_dropType = LuckyDropType.TOY_CRATE;

	private const string k_poolAppendMightyEagle = "MightyEagle";

	/// <summary>
	/// Clearance radii per size index, smallest first. They also serve as toy radii when crates are
	/// scaled.
	/// </summary>
	private readonly float[] k_toysRadiusSizes = new float[3]
	{
		0.3f,
		0.55f,
		0.9f
	};

	private readonly float k_projectorFootprintBaseSize = 0.7f;

	private readonly string[] k_cratePoolNames = new string[2]
	{
		"RebuilderCratePig",
		"RebuilderCrateMightyEagle"
	};

	protected override void OnAwake()
	{
		m_timeChannel = Time.Channel.GAME;
	}

	public FreeLocations GetFreeClassifiedLocations()
	{
		FreeLocations freeLocations = new FreeLocations();
		Transform currentSegment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment();
		LuckyDropLocation[] locations = FilterLocationsByType(currentSegment.GetComponentsInChildren<LuckyDropLocation>(), LuckyDropType.TOY_CRATE);
		locations = FilterLocationsByAlreadyInUse(locations);
		if (locations.Length == 0)
		{
			LogUtils.WarningLog("RebuilderDropGenerator::GetFreeClassifiedLocations couldn't find any locations for type " + LuckyDropType.TOY_CRATE);
		}
		for (int i = 0; i < locations.Length; i++)
		{
			// Tries the largest radius first and files the spot under the first size whose sphere
			// touches no ground or slope collider. Example: blocked at 0.9 but clear at 0.55 puts
			// the spot in bucket 1. A spot blocked at all three radii is left out.
			for (int sizeIndex = 2; sizeIndex > -1; sizeIndex--)
			{
				Vector3 position = locations[i].transform.position;
				if (PhysicsUtils.CollidersInSphere(position, k_toysRadiusSizes[sizeIndex], true, LayerConstant.GROUND, LayerConstant.SLOPE).Length == 0)
				{
					freeLocations.AddLocation(sizeIndex, locations[i]);
					break;
				}
			}
		}
		return freeLocations;
	}

	public void PerformDrop(RebuildingSystem.Type in_rebuilderType, FreeLocations in_freeLocations, Action in_OnDropCompleteAction, int in_dropsCount, float[][] in_spawnProbabilities)
	{
		// Never drops more crates than there are free spots; for example, 5 requested with 3 free
		// gives 3 drops.
		int dropCount = Mathf.Min(in_dropsCount, in_freeLocations.GetTotalLocationCount());
		if (dropCount > 0)
		{
			SingleUseObjectPool cratePool;
			SingleUseObjectPool[] toyPools;
			RetrieveAllPools(in_rebuilderType, out cratePool, out toyPools);
			for (int i = 0; i < dropCount; i++)
			{
				Vector2 locationIndices = in_freeLocations.ExtractLocation();
				LuckyDropLocation luckyDropLocation = in_freeLocations.GetLuckyDropLocation(locationIndices);
				LuckyDropLocation.Size spotSize = (LuckyDropLocation.Size)((int)locationIndices.x);
				Maybe<PooledGameObject> pooledCrate = cratePool.GetPooledObject("Dropped_ToyCrate_" + i, Vector3.zero, Vector3.zero, Vector3.one);
				// The toy size is rolled from the probability row for the spot's size, so it can
				// differ from the spot size.
				LuckyDropLocation.Size toySize = GetSpawnSize(in_spawnProbabilities[(int)spotSize]);
				Maybe<PooledGameObject> pooledToy = toyPools[(int)toySize].GetPooledObject("Dropped_Toy_" + i, Vector3.zero, Vector3.zero, Vector3.one);
				GameObject crateObject = pooledCrate.GetValue().gameObject;
				GameObject toyObject = pooledToy.GetValue().gameObject;
				// The crate is scaled to the toy, not to the spot. Example: radius 0.55 gives
				// diameter 1.1, crate scale 1.1 and projector size 0.77.
				float toyDiameter = k_toysRadiusSizes[(int)toySize] * 2f;
				crateObject.transform.localScale = toyDiameter * Vector3.one;
				crateObject.GetComponentInChildren<Projector>().orthographicSize = k_projectorFootprintBaseSize * toyDiameter;
				// Each drop is delayed by its index times k_dropInterval, so the crates fall one
				// after another.
				LuckyDrop drop = new LuckyDrop(crateObject, luckyDropLocation, i * k_dropInterval, int.MinValue, LuckyDropType.TOY_CRATE, toyObject);
				m_droppingObjects.Add(drop);
			}
			if (in_OnDropCompleteAction != null)
			{
				OnDropCompleteAction += in_OnDropCompleteAction;
			}
			// Completion waits for the tween time plus one interval per drop, which covers the
			// last crate's delay.
			StartCoroutine(CoroutineUtils.Schedule(k_dropTweenTime + dropCount * k_dropInterval, delegate
			{
				CompleteDrop();
			}));
		}
		else
		{
			LogUtils.WarningLog(GetType() + "::PerformDrop: failed to find free locations");
		}
	}

	private void RetrieveAllPools(RebuildingSystem.Type in_type, out SingleUseObjectPool out_cratePool, out SingleUseObjectPool[] out_toyPools)
	{
		out_cratePool = null;
		out_toyPools = new SingleUseObjectPool[3];
		Maybe<RebuilderPoolsManager> currentRoomSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RebuilderPoolsManager>();
		RebuilderPoolsManager poolsManager = currentRoomSystem.GetValue();
		// The crate pool is picked by the rebuilder type's integer value, so that enum's order
		// must match k_cratePoolNames.
		Maybe<SingleUseObjectPool> cratePoolLookup = poolsManager.TryGetPool(k_cratePoolNames[(int)in_type]);
		out_cratePool = cratePoolLookup.GetValue();
		string poolSuffix = (in_type == RebuildingSystem.Type.MIGHTY_EAGLE) ? k_poolAppendMightyEagle : string.Empty;
		for (int i = 0; i < out_toyPools.Length; i++)
		{
			LuckyDropLocation.Size size = (LuckyDropLocation.Size)i;
			// Toy pool names join the prefix, the size's enum name and, for the eagle, a suffix.
			// They must match the names given to RebuilderPoolsManager's initialisers.
			string poolName = "RebuilderToys_" + size.ToString() + poolSuffix;
			Maybe<SingleUseObjectPool> toyPoolLookup = poolsManager.TryGetPool(poolName);
			out_toyPools[i] = toyPoolLookup.GetValue();
		}
	}

	/// <summary>
	/// Rolls 0 to 100 against two thresholds; only rows 1 and 2 are read. Example: row {x, 70, 20}
	/// gives LARGE below 20, MEDIUM from 20 to below 70 and SMALL otherwise. MEDIUM is possible
	/// only when row[1] exceeds row[2].
	/// </summary>
	private LuckyDropLocation.Size GetSpawnSize(float[] in_spawnProbabilities)
	{
		LuckyDropLocation.Size result = LuckyDropLocation.Size.SMALL;
		float roll = UnityEngine.Random.Range(0f, 100f);
		if (roll < in_spawnProbabilities[2])
		{
			result = LuckyDropLocation.Size.LARGE;
		}
		else if (roll < in_spawnProbabilities[1])
		{
			result = LuckyDropLocation.Size.MEDIUM;
		}
		return result;
	}
}
