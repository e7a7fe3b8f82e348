/*
 * Spreads a percentage of a scene's lucky-drop locations across its rooms, then places one room's
 * share when asked. InitialiseDrop loads per-scene room metadata and fills m_dropCounts.
 * DoNextDrop later reads one room's count, requests a time stop, and spawns pooled drop objects at
 * weighted-random locations in the current segment. Completion is scheduled on unscaled time, and
 * both OnCompleteDrop and OnReset release the time profile request, so InitialiseDrop must run
 * before any DoNextDrop.
 */
using System;
using UnityEngine;

public class WOFDropGenerator : LuckyDropGenerator
{
	private string k_rampageTNTPoolPrefix = "TNTObjective";

	private int[] m_dropCounts = new int[0];

	private TimeScaleSystem.TimeProfileRequest m_timeProfileRequest;

	/// <summary>
	/// TOTAL marks that no drop type is chosen; OnReset restores it.
	/// </summary>
	private LuckyDropType m_luckyDropType = LuckyDropType.TOTAL;

	public void InitialiseDrop(LuckyDropType in_type, int in_percent)
	{
		OnReset();
		RoomData[] rooms = LoadMetaData();
		m_luckyDropType = in_type;
		m_dropCounts = new int[rooms.Length];
		int totalLocations = 0;
		int remainingWeight = 0;
		for (int i = 0; i < rooms.Length; i++)
		{
			RoomData.DropTypeData dropTypeData = rooms[i].Locations[(int)in_type];
			totalLocations += dropTypeData.Count;
			remainingWeight += dropTypeData.Weight;
		}
		// Example: rooms with location counts 4 and 6 at 50 percent give floor(10 * 50 * 0.01) = 5
		// drops to share out.
		int remainingDrops = Mathf.FloorToInt((float)totalLocations * in_percent * 0.01f);
		if (remainingDrops <= 0)
		{
			return;
		}
		for (int j = 0; j < rooms.Length; j++)
		{
			RoomData.DropTypeData dropTypeData = rooms[j].Locations[(int)in_type];
			float roomShare;
			if (remainingWeight > 0)
			{
				// Each room's share is taken from the weight still unassigned, so flooring losses
				// roll into later rooms. With weights 1 and 3 and 5 drops, room 0 gets floor(5 *
				// 1/4) = 1, then room 1 gets floor(4 * 3/3) = 4.
				roomShare = (float)dropTypeData.Weight / remainingWeight;
			}
			else
			{
				// With no weights, each room takes 1/n of the drops still left, not of the
				// original total.
				roomShare = 1f / rooms.Length;
				LogUtils.WarningLog($"{GetType()}::InitialiseDrop - No weights. Weak.");
			}
			m_dropCounts[j] = Mathf.FloorToInt(remainingDrops * roomShare);
			// A room never gets more drops than it has locations; anything clipped here carries
			// forward and may end up as the unplaced remainder warned about below.
			if (m_dropCounts[j] > dropTypeData.Count)
			{
				m_dropCounts[j] = dropTypeData.Count;
			}
			remainingDrops -= m_dropCounts[j];
			remainingWeight -= dropTypeData.Weight;
		}
		if (remainingDrops > 0)
		{
			LogUtils.WarningLog(GetType() + "::InitialiseDrop - Failed To Drop Full Load.");
		}
	}

	public void DoNextDrop(int in_roomIndex, Action in_OnDropCompleteAction)
	{
		m_timeProfileRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateTimeStopTimeProfileRequest(base.gameObject, 0f, 0.3f);
		if (in_OnDropCompleteAction != null)
		{
			OnDropCompleteAction += in_OnDropCompleteAction;
		}
		// Reads the count that InitialiseDrop stored for this room index.
		PlaceDropItems(m_luckyDropType, m_dropCounts[in_roomIndex]);
	}

	private void PlaceDropItems(LuckyDropType in_type, int in_amount)
	{
		if (in_amount <= 0)
		{
			CompleteDrop();
			return;
		}
		string poolPrefix = in_type.ToString();
		// TNT during a rampage objective draws from a different pool, so both the pool name and
		// the pooled object key change.
		if (in_type == LuckyDropType.TNT && AppSingleton<ObjectiveSystem>.GetInstance().GetCurrentRoomObjectiveType() == ObjectiveUtils.ObjectiveTypes.RAMPAGE)
		{
			poolPrefix = k_rampageTNTPoolPrefix;
		}
		LuckyDropLocation[] roomLocations = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().GetComponentsInChildren<LuckyDropLocation>();
		LuckyDropLocation[] typeLocations = FilterLocationsByType(roomLocations, in_type);
		// Picks up to in_amount locations of this type by weight; fewer may come back, hence the
		// Min below.
		LuckyDropLocation[] locations = MathUtils.GetWeightedRandomItemsFromArray(typeLocations, in_amount, (LuckyDropLocation in_location, int in_index) => in_location.m_probabilityWeighting);
		int dropCount = Mathf.Min(in_amount, locations.Length);
		int placedCount = 0;
		Maybe<RoomPoolsManager> currentRoomSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
		RoomPoolsManager poolsManager = currentRoomSystem.GetValue();
		Maybe<PoolsManagerPool> poolLookup = poolsManager.TryGetPool($"{poolPrefix}Pool");
		if (poolLookup.HasValue())
		{
			PoolsManagerPool pool = poolLookup.GetValue();
			for (int i = 0; i < dropCount; i++)
			{
				Maybe<PooledGameObject> pooledObject = pool.GetPooledObject($"Dropped_{poolPrefix}", Vector3.zero, Vector3.zero, Vector3.one);
				if (!pooledObject.HasValue())
				{
					// An empty pool ends placement early.
					break;
				}
				PooledGameObject pooledDrop = pooledObject.GetValue();
				// Each placed drop starts one interval after the previous one, so the third drop
				// waits 2 * k_dropInterval.
				float delay = placedCount * k_dropInterval;
				LuckyDrop drop = new LuckyDrop(pooledDrop.gameObject, locations[i], delay, LayerUtils.LayerConstantToLayer(LayerConstant.GHOST), in_type, null);
				m_droppingObjects.Add(drop);
				placedCount++;
			}
		}
		// Completion waits for the last drop's delay plus the tween time. If the pool is missing,
		// placedCount stays 0 and completion fires after k_dropTweenTime alone.
		StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, k_dropTweenTime + placedCount * k_dropInterval, delegate
		{
			CompleteDrop();
		}));
	}

	protected override void OnReset()
	{
		m_luckyDropType = LuckyDropType.TOTAL;
		m_dropCounts = new int[0];
		ResetTimeProfileRequest();
	}

	protected override void OnCompleteDrop()
	{
		ResetTimeProfileRequest();
	}

	private void ResetTimeProfileRequest()
	{
		if (m_timeProfileRequest != null)
		{
			m_timeProfileRequest.Unrequest();
			m_timeProfileRequest = null;
		}
	}

	private RoomData[] LoadMetaData()
	{
		string path = "Metadata/WheelOfFortune/DropLocations/" + SceneLoadSystem.GetCurrentSceneName() + "_WOF_Drops";
		Maybe<RoomData[]> maybe = JsonUtils.ParseJsonFileFromAssetBundle<RoomData[]>(path, JsonUtils.LoadType.DOWNLOAD);
		if (!maybe.HasValue())
		{
			LogUtils.WarningLog($"{GetType()}.LoadMetaData: cannot find {path}");
		}
		// An empty array makes InitialiseDrop compute zero drops and return with m_dropCounts
		// empty.
		return maybe.GetValueOrDefault(new RoomData[0]);
	}
}
