using System;
using System.Collections.Generic;
using UnityEngine;

public class RebuilderDropGenerator : LuckyDropGenerator
{
	/// <summary>
	/// Free drop spots grouped by size index (0 to 2). Each spot is also recorded as a (size,
	/// index) pair so one can be drawn at random.
	/// </summary>
	public class FreeLocations
	{
		private List<LuckyDropLocation>[] m_classifiedLocations;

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
		/// Draws a random spot and removes it from the list, so the same spot is never handed out
		/// twice. The list must not be empty.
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
		LuckyDropLocation[] array = FilterLocationsByType(currentSegment.GetComponentsInChildren<LuckyDropLocation>(), LuckyDropType.TOY_CRATE);
		array = FilterLocationsByAlreadyInUse(array);
		if (array.Length == 0)
		{
			LogUtils.WarningLog("RebuilderDropGenerator::GetFreeClassifiedLocations couldn't find any locations for type " + LuckyDropType.TOY_CRATE);
		}
		for (int i = 0; i < array.Length; i++)
		{
			// Tries the largest radius first, so each spot is filed under the biggest size that
			// clears ground and slope. Spots where even 0.3 overlaps are dropped.
			for (int num = 2; num > -1; num--)
			{
				Vector3 position = array[i].transform.position;
				if (PhysicsUtils.CollidersInSphere(position, k_toysRadiusSizes[num], true, LayerConstant.GROUND, LayerConstant.SLOPE).Length == 0)
				{
					freeLocations.AddLocation(num, array[i]);
					break;
				}
			}
		}
		return freeLocations;
	}

	public void PerformDrop(RebuildingSystem.Type in_rebuilderType, FreeLocations in_freeLocations, Action in_OnDropCompleteAction, int in_dropsCount, float[][] in_spawnProbabilities)
	{
		// Drops are capped by the number of free spots. For example, 5 requested with 3 free gives
		// 3.
		int num = Mathf.Min(in_dropsCount, in_freeLocations.GetTotalLocationCount());
		if (num > 0)
		{
			SingleUseObjectPool out_cratePool;
			SingleUseObjectPool[] out_toyPools;
			RetrieveAllPools(in_rebuilderType, out out_cratePool, out out_toyPools);
			for (int i = 0; i < num; i++)
			{
				Vector2 in_indices = in_freeLocations.ExtractLocation();
				LuckyDropLocation luckyDropLocation = in_freeLocations.GetLuckyDropLocation(in_indices);
				// The spot's size picks a row of probabilities; the toy's size is then rolled from
				// that row, so it may differ from the spot's size.
				LuckyDropLocation.Size size = (LuckyDropLocation.Size)((int)in_indices.x);
				Maybe<PooledGameObject> pooledObject = out_cratePool.GetPooledObject("Dropped_ToyCrate_" + i, Vector3.zero, Vector3.zero, Vector3.one);
				LuckyDropLocation.Size size2 = GetSpawnSize(in_spawnProbabilities[(int)size]);
				Maybe<PooledGameObject> pooledObject2 = out_toyPools[(int)size2].GetPooledObject("Dropped_Toy_" + i, Vector3.zero, Vector3.zero, Vector3.one);
				GameObject gameObject = pooledObject.GetValue().gameObject;
				GameObject toyObject = pooledObject2.GetValue().gameObject;
				// The crate's scale is the toy's diameter. For example, a MEDIUM toy gives 1.1,
				// and the projector size becomes 0.7 × 1.1 = 0.77.
				float num2 = k_toysRadiusSizes[(int)size2] * 2f;
				gameObject.transform.localScale = num2 * Vector3.one;
				gameObject.GetComponentInChildren<Projector>().orthographicSize = k_projectorFootprintBaseSize * num2;
				// Each drop is staggered by k_dropInterval per index.
				LuckyDrop item = new LuckyDrop(gameObject, luckyDropLocation, (float)i * k_dropInterval, int.MinValue, LuckyDropType.TOY_CRATE, toyObject);
				m_droppingObjects.Add(item);
			}
			if (in_OnDropCompleteAction != null)
			{
				OnDropCompleteAction += in_OnDropCompleteAction;
			}
			// Completes after the last drop's delay plus the tween time.
			StartCoroutine(CoroutineUtils.Schedule(k_dropTweenTime + (float)num * k_dropInterval, delegate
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
		RebuilderPoolsManager value = currentRoomSystem.GetValue();
		// The rebuilder type's integer value indexes k_cratePoolNames, so the enum order must
		// match that array.
		Maybe<SingleUseObjectPool> maybe = value.TryGetPool(k_cratePoolNames[(int)in_type]);
		out_cratePool = maybe.GetValue();
		string text = (in_type == RebuildingSystem.Type.MIGHTY_EAGLE) ? k_poolAppendMightyEagle : string.Empty;
		for (int i = 0; i < out_toyPools.Length; i++)
		{
			LuckyDropLocation.Size size = (LuckyDropLocation.Size)i;
			// Toy pool names come from the Size enum name plus a MightyEagle suffix for the eagle.
			// They must match the names set in RebuilderPoolsManager.
			string poolName = "RebuilderToys_" + size.ToString() + text;
			Maybe<SingleUseObjectPool> maybe2 = value.TryGetPool(poolName);
			out_toyPools[i] = maybe2.GetValue();
		}
	}

	/// <summary>
	/// Values are thresholds out of 100, checked LARGE then MEDIUM. For example, {_, 60, 20}: below
	/// 20 gives LARGE, 20 to 60 gives MEDIUM, and the rest give SMALL. Index 0 is not read.
	/// </summary>
	private LuckyDropLocation.Size GetSpawnSize(float[] in_spawnProbabilities)
	{
		LuckyDropLocation.Size result = LuckyDropLocation.Size.SMALL;
		float num = UnityEngine.Random.Range(0f, 100f);
		if (num < in_spawnProbabilities[2])
		{
			result = LuckyDropLocation.Size.LARGE;
		}
		else if (num < in_spawnProbabilities[1])
		{
			result = LuckyDropLocation.Size.MEDIUM;
		}
		return result;
	}
}
