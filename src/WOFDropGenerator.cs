using System;
using UnityEngine;

/// <summary>
/// Spreads a percentage of a level's drop locations across its rooms by weight, then places one
/// room's share at a time.
/// </summary>
public class WOFDropGenerator : LuckyDropGenerator
{
	private string k_rampageTNTPoolPrefix = "TNTObjective";

	private int[] m_dropCounts = new int[0];

	private TimeScaleSystem.TimeProfileRequest m_timeProfileRequest;

	private LuckyDropType m_luckyDropType = LuckyDropType.TOTAL;

	/// <summary>
	/// in_percent is 0-100; a total under one whole drop leaves every room at zero.
	/// </summary>
	public void InitialiseDrop(LuckyDropType in_type, int in_percent)
	{
		OnReset();
		RoomData[] array = LoadMetaData();
		m_luckyDropType = in_type;
		m_dropCounts = new int[array.Length];
		int num = 0;
		int num2 = 0;
		for (int i = 0; i < array.Length; i++)
		{
			// Locations is indexed by drop type, so each room's metadata needs an entry for every
			// type used.
			RoomData.DropTypeData dropTypeData = array[i].Locations[(int)in_type];
			num += dropTypeData.Count;
			num2 += dropTypeData.Weight;
		}
		// Example: 12 locations at 50% give 6 drops.
		int num3 = Mathf.FloorToInt((float)num * (float)in_percent * 0.01f);
		if (num3 <= 0)
		{
			return;
		}
		for (int j = 0; j < array.Length; j++)
		{
			RoomData.DropTypeData dropTypeData2 = array[j].Locations[(int)in_type];
			float num4;
			// Weights are taken against what is left, not the full total. Example: weights 1,1,2
			// with 6 drops give 1/4 of 6=1, then 1/3 of 5=1, then 2/2 of 4=4.
			if (num2 > 0)
			{
				num4 = (float)dropTypeData2.Weight / (float)num2;
			}
			else
			{
				// With no weight left, each room gets an even share of the remainder.
				num4 = 1f / (float)array.Length;
				LogUtils.WarningLog($"{GetType()}::InitialiseDrop - No weights. Weak.");
			}
			m_dropCounts[j] = Mathf.FloorToInt((float)num3 * num4);
			// A room never gets more drops than it has locations; the excess is not passed on to
			// later rooms.
			if (m_dropCounts[j] > dropTypeData2.Count)
			{
				m_dropCounts[j] = dropTypeData2.Count;
			}
			num3 -= m_dropCounts[j];
			num2 -= dropTypeData2.Weight;
		}
		if (num3 > 0)
		{
			LogUtils.WarningLog(GetType() + "::InitialiseDrop - Failed To Drop Full Load.");
		}
	}

	/// <summary>
	/// in_roomIndex must be within the array built by InitialiseDrop, or this throws.
	/// </summary>
	public void DoNextDrop(int in_roomIndex, Action in_OnDropCompleteAction)
	{
		// Time is stopped while the drop plays, released again in OnCompleteDrop or OnReset.
		m_timeProfileRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateTimeStopTimeProfileRequest(base.gameObject, 0f, 0.3f);
		if (in_OnDropCompleteAction != null)
		{
			OnDropCompleteAction += in_OnDropCompleteAction;
		}
		PlaceDropItems(m_luckyDropType, m_dropCounts[in_roomIndex]);
	}

	private void PlaceDropItems(LuckyDropType in_type, int in_amount)
	{
		// Still completes the drop, so callers waiting on the callback continue.
		if (in_amount <= 0)
		{
			CompleteDrop();
			return;
		}
		string text = in_type.ToString();
		// TNT in a rampage room uses a different pool and object name.
		if (in_type == LuckyDropType.TNT && AppSingleton<ObjectiveSystem>.GetInstance().GetCurrentRoomObjectiveType() == ObjectiveUtils.ObjectiveTypes.RAMPAGE)
		{
			text = k_rampageTNTPoolPrefix;
		}
		LuckyDropLocation[] componentsInChildren = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().GetComponentsInChildren<LuckyDropLocation>();
		LuckyDropLocation[] source = FilterLocationsByType(componentsInChildren, in_type);
		LuckyDropLocation[] array = MathUtils.GetWeightedRandomItemsFromArray(source, in_amount, (LuckyDropLocation in_location, int in_index) => in_location.m_probabilityWeighting);
		// The random pick can return fewer locations than asked for.
		int num = Mathf.Min(in_amount, array.Length);
		int num2 = 0;
		Maybe<RoomPoolsManager> currentRoomSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
		RoomPoolsManager value = currentRoomSystem.GetValue();
		Maybe<PoolsManagerPool> maybe = value.TryGetPool($"{text}Pool");
		if (maybe.HasValue())
		{
			PoolsManagerPool value2 = maybe.GetValue();
			for (int i = 0; i < num; i++)
			{
				Maybe<PooledGameObject> pooledObject = value2.GetPooledObject($"Dropped_{text}", Vector3.zero, Vector3.zero, Vector3.one);
				if (!pooledObject.HasValue())
				{
					// An empty pool ends placement early; num2 counts only the drops that were
					// placed.
					break;
				}
				PooledGameObject value3 = pooledObject.GetValue();
				float delay = (float)num2 * k_dropInterval;
				LuckyDrop item = new LuckyDrop(value3.gameObject, array[i], delay, 16, in_type, null);
				m_droppingObjects.Add(item);
				num2++;
			}
		}
		// Completion waits in unscaled time, since time is stopped, until the last drop has been
		// placed.
		StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, k_dropTweenTime + (float)num2 * k_dropInterval, delegate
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
		// One metadata file per scene; a missing file logs a warning and gives an empty array, so
		// no drops happen.
		string text = "Metadata/WheelOfFortune/DropLocations/" + SceneLoadSystem.GetCurrentSceneName() + "_WOF_Drops";
		Maybe<RoomData[]> maybe = JsonUtils.ParseJsonFileFromAssetBundle<RoomData[]>(text, JsonUtils.LoadType.DOWNLOAD);
		if (!maybe.HasValue())
		{
			LogUtils.WarningLog($"{GetType()}.LoadMetaData: cannot find {text}");
		}
		return maybe.GetValueOrDefault(new RoomData[0]);
	}
}
