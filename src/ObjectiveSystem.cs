/*
 * Tracks objective progress over a level's rooms and within the current room, and raises events
 * for UI and game flow. InitLevelLoad sums room targets into an overall target. StartRoomObjective
 * loads one room's objective, subscribes the matching notifiers in the current segment and
 * announces it. Notifier events drive WillProgress, a preview counter, and UpdateProgress, which
 * clamps the counters and, once a room is done, waits for the launched bird and HUD ceremonies
 * before a room transition or the win sequence. A second part tracks objects nearing a final
 * objective per prediction source, keeps one active "near condition" pair, and hands out pooled
 * triggers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectiveSystem : AppSingleton<ObjectiveSystem> 
{
	public delegate void ObjectiveDataRefreshDelegate(
		string in_description, 
		ObjectiveUtils.ObjectiveTypes in_type, 
		string in_objectiveName, 
		int in_target);

	public delegate void ObjectiveComepleteDelegate();
	public delegate void RoomCompleteDelegate(int in_room);
	public delegate void ObjectiveProgressDelegate(int in_current, int in_target);

	public event ObjectiveDataRefreshDelegate OnObjectiveInitialised;
	public event ObjectiveDataRefreshDelegate OnObjectiveRefreshed;
	public event ObjectiveComepleteDelegate OnObjectiveComplete;
	public event RoomCompleteDelegate OnRoomComplete;
	public event ObjectiveProgressDelegate OnObjectiveProgress;
	public event ObjectiveProgressDelegate OnObjectiveWillProgress;
	public event ObjectiveProgressDelegate OnRoomProgress;

	/// <summary>
	/// Set by StartRoomObjective; RefreshText and GetCurrentRoomObjectiveType check HasValue
	/// because it is empty before the first room starts.
	/// </summary>
	private Maybe<RoomObjectiveData> m_currentRoomObjective;

	private class ObjectiveProgress
	{
		public int m_target;
		public int m_progress;
	}

	/// <summary>
	/// Starts at 1 and is reset to 1, so GetObjectiveProgress divides by 1 rather than 0 before
	/// InitLevelLoad sets the real total.
	/// </summary>
	private int m_overallTarget = 1;
	private int m_overallProgress = 0;
	/// <summary>
	/// Preview counter advanced only by WillProgress and kept apart from m_overallProgress; it is
	/// reset per level, not per room.
	/// </summary>
	private int m_overallWillProgress = 0;

	private int m_currentRoomTarget = 0;
	private int m_currentRoomProgress = 0;

	private int m_numRooms = 0;
	/// <summary>
	/// 1-based room number; index into m_roomNames is this value minus 1.
	/// </summary>
	private int m_currentRoomNumber = 0;

	private List<string> m_roomNames;

	/// <summary>
	/// Sums NumberObjectives from the start room onward. Example: rooms with 2, 3 and 4 objectives
	/// and in_startRoomNumber 2 skip i = 0, giving a total of 7. m_roomNames still keeps the full
	/// list so 1-based room numbers index it unchanged.
	/// </summary>
	public void InitLevelLoad(List<string> in_roomNames, int in_startRoomNumber = 1)
	{
		// Also clears the near-final tracking and the objective-complete latch;
		// m_roomCompleteNotified is left for StartRoomObjective to clear.
		ResetProgress();

		int total = 0;
		m_numRooms = 0;
		for (int i = 0; i < in_roomNames.Count; i++)
		{
			if (i < in_startRoomNumber - 1)
				continue;

			Maybe<RoomObjectiveData> roomObjective = ObjectiveUtils.LoadObjectiveForNamedRoom(in_roomNames[i]);
			total += roomObjective.GetValue().NumberObjectives;
			m_numRooms++;
		}

		m_overallTarget = total;
		m_roomNames = in_roomNames;
	}

	public void ResetProgress()
	{
		m_currentRoomProgress = 0;
		m_currentRoomTarget = 0;

		m_overallProgress = 0;
		m_overallWillProgress = 0;
		m_overallTarget = 1;
		m_numRooms = 0;

		m_gameObjectsNearingFinalObjective.Clear();
		m_objectiveCompleteNotifed = false;
	}

    /// <summary>
    /// Latches: once either is set, WillProgress and UpdateProgress ignore further notifications.
    /// </summary>
    private bool m_roomCompleteNotified = false;
    private bool m_objectiveCompleteNotifed = false;
    /// <summary>
    /// Pairs are matched by reference on both GameObjects in FindAttackerObjectivePairInList, not
    /// by pair instance.
    /// </summary>
    public class AttackerObjectivePair {
        public AttackerObjectivePair(GameObject in_attacker, GameObject in_target){
            m_attacker = in_attacker;
            m_target   = in_target;
        }
        public GameObject m_attacker;
        public GameObject m_target;
    }
    /// <summary>
    /// At most one active pair; null means no near condition.
    /// </summary>
    AttackerObjectivePair m_nearConditionPair = null;
    /// <summary>
    /// First display-name key of the current room, reused by RefreshText.
    /// </summary>
    string m_targetNameKey;

	/// <summary>
	/// in_roomNum is 1-based, so room 1 reads m_roomNames[0]. The objective must be loaded before
	/// RefreshObjectiveObjects, which reads its ObjectiveType.
	/// </summary>
	public void StartRoomObjective(int in_roomNum)
	{
		string roomName = m_roomNames[in_roomNum - 1];

		m_roomCompleteNotified = false;

		m_currentRoomProgress = 0;
		m_currentRoomObjective = ObjectiveUtils.LoadObjectiveForNamedRoom(roomName);
		m_currentRoomNumber = in_roomNum;

		m_currentRoomTarget = m_currentRoomObjective.GetValue().NumberObjectives;

		RefreshObjectiveObjects();

		// Start Objective UI
		LocalisedTextResource localisation = AppSingleton<LocalisationSystem>.GetInstance().GetResource();
		string[] displayNames = m_currentRoomObjective.GetValue().GetTargetDisplayNameKeys().GetValue();

        // Only the first target key drives the UI text and events, even when a room lists several.
        m_targetNameKey = displayNames[0];

		if (OnObjectiveInitialised != null)
		{
			OnObjectiveInitialised(
					localisation.GetText(ObjectiveUtils.GetObjectiveUIText(m_currentRoomObjective.GetValue().ObjectiveType, displayNames[0])),
					m_currentRoomObjective.GetValue().ObjectiveType,
					displayNames[0],
					m_currentRoomTarget);
		}
	}

	/// <summary>
	/// Removing each handler before adding it leaves exactly one subscription per notifier, so
	/// repeated calls do not double-count progress.
	/// </summary>
	public void RefreshObjectiveObjects()
	{
		List<ObjectiveProgressNotifier> notifyTargets = new List<ObjectiveProgressNotifier>(SceneSingleton<RoomStreamingSystem>
			.GetInstance()
			.GetCurrentSegment()
			.GetComponentsInChildren<ObjectiveProgressNotifier>());

		for (int i = 0; i < notifyTargets.Count; i++)
		{
			// The objective type's int value indexes k_applicableTypes to get the notifier types
			// this objective accepts; others are only logged.
			if (ObjectiveUtils.k_applicableTypes[(int)m_currentRoomObjective.GetValue().ObjectiveType].Contains(notifyTargets[i].m_objectiveNotificationType))
			{
				notifyTargets[i].OnWillProgressNotified -= WillProgress;
				notifyTargets[i].OnWillProgressNotified += WillProgress;

				notifyTargets[i].OnProgressNotified -= UpdateProgress;
				notifyTargets[i].OnProgressNotified += UpdateProgress;
			}
			else
			{
				LogUtils.WarningLog("ObjectiveSystem : RefreshObjectiveObjects - Found incorrect objective type on object - " + notifyTargets[i].name);
			}
		}
	}

	/// <summary>
	/// Returns quietly with no objective, no key or no UIRoomCard; otherwise re-raises the
	/// localised text with the current room target.
	/// </summary>
	private void RefreshText()
	{
		if (!m_currentRoomObjective.HasValue() 
			|| string.IsNullOrEmpty(m_targetNameKey)
			|| SceneSingleton<UIRoomCard>.GetInstance() == null)
		{
			return;
		}

		LocalisedTextResource localisation = AppSingleton<LocalisationSystem>.GetInstance().GetResource();
		string localisedObjectiveName = localisation.GetText(ObjectiveUtils.GetObjectiveUIText(m_currentRoomObjective.GetValue().ObjectiveType, m_targetNameKey));

		if (OnObjectiveRefreshed != null)
		{
			OnObjectiveRefreshed(
					localisedObjectiveName,
					m_currentRoomObjective.GetValue().ObjectiveType,
					m_targetNameKey,
					m_currentRoomTarget);
		}
	}

	private void WillProgress(int in_progressedBy, string in_targetDisplayNameKey, Vector3 in_position)
	{
		if (m_roomCompleteNotified || m_objectiveCompleteNotifed)
		{
			return;
		}

		// Example: target 5, preview at 4, progressed by 3 gives 7, clamped to 5.
		m_overallWillProgress += in_progressedBy;
		m_overallWillProgress = Mathf.Min(m_overallWillProgress, m_overallTarget);

		if (OnObjectiveWillProgress != null)
		{
			OnObjectiveWillProgress(m_overallWillProgress, m_overallTarget);
		}
	}

	/// <summary>
	/// Order of effects: room progress event, HUD activation at the notifier's position, overall
	/// progress event, then the room-complete handling.
	/// </summary>
	private void UpdateProgress(int in_progressedBy, string in_targetDisplayNameKey, Vector3 in_position)
	{
		if (m_roomCompleteNotified || m_objectiveCompleteNotifed)
		{
			return;
		}

		m_currentRoomProgress += in_progressedBy;
		// Clamping matters because IsRoomComplete tests equality; an overshoot from 2 of 3 by 2 is
		// held at 3 and still completes the room.
		m_currentRoomProgress = Mathf.Min(m_currentRoomProgress, m_currentRoomTarget);

		m_overallProgress += in_progressedBy;
		m_overallProgress = Mathf.Min(m_overallProgress, m_overallTarget);

		if (OnRoomProgress != null)
		{
			OnRoomProgress(m_currentRoomProgress, m_currentRoomTarget);
		}

		SceneSingleton<UILevelHUDController>.GetInstance().ObjectiveActivated(in_position);

		if (OnObjectiveProgress != null)
		{
			OnObjectiveProgress(m_overallProgress, m_overallTarget);
		}

		if (IsRoomComplete())
		{
			// Set before any callbacks so notifications arriving during the ceremony are dropped.
			m_roomCompleteNotified = true;
            
            if (OnRoomComplete != null)
            {
                OnRoomComplete(SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber());
            }

			SceneSingleton<LauncherSystem>.GetInstance().SetCeremonyInProgress();

			Maybe<GameObject> currentLaunchableMaybe = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();

			// Overall progress below the overall target means later rooms remain. Example: targets
			// 3 then 4, overall 7; finishing room 1 at 3 < 7 starts a transition, finishing room 2
			// at 7 starts the win sequence.
			if (m_overallProgress < m_overallTarget)
			{
				// move to next room collection
				RoomCompleted(currentLaunchableMaybe, () => 
				{
					// transition in
					StartRoomTransition();
					if (SceneSingleton<UILevelHUDController>.GetInstance() != null)
					{
						SceneSingleton<UILevelHUDController>.GetInstance().HideObjectiveHUD();
					}
				});
			}
			else
			{
				// In the last room the HUD hides at once, while the other branch hides it only
				// after the wait.
				SceneSingleton<UILevelHUDController>.GetInstance().HideObjectiveHUD();

				RoomCompleted(currentLaunchableMaybe, () =>
				{
					StartWinSequence(currentLaunchableMaybe);
				});
			}
		}
	}

	/// <summary>
	/// With a launchable, the callback runs from a coroutine; with none, it runs before this method
	/// returns.
	/// </summary>
	private void RoomCompleted(Maybe<GameObject> in_currentLaunchableMaybe, System.Action in_onComplete)
	{
		if (in_currentLaunchableMaybe.HasValue())
		{
			// Wait for the bird to stop and the HUD ceremonies to finish before continuing
			StartCoroutine(WaitForBirdStoppedAndHUDCeremonyComplete(
					in_currentLaunchableMaybe.GetValue(),
					() =>
				{
					in_onComplete();
				}));
		}
		else
		{
			in_onComplete();
		}
	}

	/// <summary>
	/// Rechecks completion; if not complete nothing happens and m_objectiveCompleteNotifed stays
	/// false.
	/// </summary>
	private void StartWinSequence(Maybe<GameObject> in_currentLaunchableMaybe)
	{
		if (IsObjectiveComplete())
		{
			m_objectiveCompleteNotifed = true;

			if (in_currentLaunchableMaybe.HasValue())
			{
				GameObject currentLaunchable = in_currentLaunchableMaybe.GetValue();

				// Unity's == null also catches a launchable destroyed since it was captured.
				if (currentLaunchable != null)
				{
					BirdController birdController = currentLaunchable.GetComponent<BirdController>();
					if (birdController != null)
					{
						birdController.StartRoomComplete();
					}
				}
			}

			if (OnObjectiveComplete != null)
			{
				OnObjectiveComplete();
			}
		}
	}
		
	/// <summary>
	/// Yields one frame at a time while a BirdController and a HUD exist and the bird is moving or
	/// a collection ceremony is running. If either is missing, or the condition is already false,
	/// the callback runs on the first step without yielding.
	/// </summary>
	IEnumerator WaitForBirdStoppedAndHUDCeremonyComplete(GameObject in_currentLaunchable, System.Action in_onComplete)
	{
		BirdController controller = in_currentLaunchable.GetComponent<BirdController>();

		while (controller != null
			&& SceneSingleton<UILevelHUDController>.GetInstance() != null
			&& (!controller.CheckHasStopped() || !SceneSingleton<UILevelHUDController>.GetInstance().AreAllCollectionCeremoniesComplete()))
		{
			yield return null;
		}

		in_onComplete();
	}

	/// <summary>
	/// Switches the scene to RoomTransitionState; does nothing without a SceneStateSystem.
	/// </summary>
	private void StartRoomTransition()
	{
		if (SceneSingleton<SceneStateSystem>.GetInstance() != null)
		{
			SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<RoomTransitionState>.GetInstance());
		}
	}

	/// <summary>
	/// Uses the current segment number directly as an index into m_roomNames. Example: 3 names,
	/// segment 2 reads m_roomNames[2]; segment 3 returns None.
	/// </summary>
	public Maybe<RoomObjectiveData> GetNextObjective()
	{
		int nextRoom = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber();

		if (nextRoom < m_roomNames.Count)
		{
			return ObjectiveUtils.LoadObjectiveForNamedRoom(m_roomNames[SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber()]);
		}

		return Maybe<RoomObjectiveData>.None();
	}

	/// <summary>
	/// Example: 3 of 7 gives about 0.43; Clamp01 keeps the result within 0..1.
	/// </summary>
	public float GetObjectiveProgress()
	{
		float totalProgress = (float)m_overallProgress / (float)m_overallTarget;
		return Mathf.Clamp01(totalProgress);
	}

	/// <summary>
	/// Example: 2 of 4 gives 0.5.
	/// </summary>
	public float GetRoomProgress()
	{
		float roomProgress = (float)m_currentRoomProgress / (float)m_currentRoomTarget;
		return Mathf.Clamp01(roomProgress);
	}

	public float GetRemainingObjectiveTargets()
	{
		return m_overallTarget - m_overallProgress;
	}

	public float GetCompletedRoomTargets()
	{
		return m_currentRoomProgress;
	}

	public float GetRemainingRoomTargets()
	{
		return m_currentRoomTarget - m_currentRoomProgress;
	}

	/// <summary>
	/// Counts the current room. Example: 5 rooms, current room 2 gives 4.
	/// </summary>
	public int GetRemainingRooms()
	{
		return m_roomNames.Count - m_currentRoomNumber + 1;
	}

	public bool IsObjectiveComplete()
	{
		return m_overallProgress == m_overallTarget;
	}

	public bool IsRoomComplete()
	{
		return m_currentRoomProgress == m_currentRoomTarget;
	}

	/// <summary>
	/// Conditional("DEBUG") removes calls to this from builds without the DEBUG symbol. Both
	/// counters advance by the missing amount, with an empty key and zero position.
	/// </summary>
	[System.Diagnostics.Conditional ("DEBUG")]
	public void DebugCompleteCurrentRoom()
	{
		int missing = m_currentRoomTarget - m_currentRoomProgress;
		if (missing > 0)
		{
			WillProgress(missing, string.Empty, Vector3.zero);
			UpdateProgress(missing, string.Empty, Vector3.zero);
		}
	}

	/// <summary>
	/// NONE until a room objective has been loaded.
	/// </summary>
	public ObjectiveUtils.ObjectiveTypes GetCurrentRoomObjectiveType()
	{
		if (m_currentRoomObjective.HasValue())
		{
			return m_currentRoomObjective.GetValue().ObjectiveType;
		}

		return ObjectiveUtils.ObjectiveTypes.NONE;
	}



	//Last Objective shenanigans
	private readonly string k_finalObjectiveTriggerPoolName = "FinalObjectiveTriggerPool";
	/// <summary>
	/// Object key requested from the trigger pool.
	/// </summary>
	private readonly string k_finalObjectiveTriggerName = "FinalObjectiveTrigger";

	/// <summary>
	/// Maps each final objective to the pooled trigger spawned for it.
	/// </summary>
	Dictionary<GameObject, PooledGameObject> m_activeLastObjectiveTriggers = new Dictionary<GameObject, PooledGameObject>();

	/// <summary>
	/// Drops null entries from each source's list, then removes sources whose lists are empty. Keys
	/// are collected first because a Dictionary cannot be changed while it is being enumerated.
	/// </summary>
	void Update()
	{
		List<Object> garbageList = null;
		foreach (var entry in m_gameObjectsNearingFinalObjective)
		{
			for(int i = entry.Value.Count - 1; i >= 0 ; i--)
			{
				if(entry.Value[i] == null)
				{
					entry.Value.RemoveAt(i);
				}
			}

			if(entry.Value.Count == 0)
			{
				if(garbageList == null)
				{
					garbageList = new List<Object>();
				}

				garbageList.Add(entry.Key);
			}
		}

		if(garbageList != null)
		{
			for(int i = 0; i < garbageList.Count; i++)
			{
				m_gameObjectsNearingFinalObjective.Remove(garbageList[i]);
			}
		}

		// Unity's == null makes a destroyed attacker or target end the near condition.
		if (IsNearConditionActive())
		{
			//if something has been destroyed then stop Near condition
			if (m_nearConditionPair.m_attacker == null || m_nearConditionPair.m_target == null)
			{
				StopNearCondition();
			}
		}
	}

	/// <summary>
	/// Reuses the objective's trigger while it still exists; otherwise spawns one from the current
	/// room's pool matching the objective's position, rotation and local scale, records it and
	/// returns it, or returns null when the pool gives nothing.
	/// </summary>
	public GameObject RequestFinalObjectiveTrigger(GameObject in_objective)
	{
		if (m_activeLastObjectiveTriggers.ContainsKey(in_objective))
		{
			PooledGameObject activeTrigger = m_activeLastObjectiveTriggers[in_objective];

			// A destroyed trigger fails this check, and the new trigger overwrites its dictionary
			// entry.
			if(activeTrigger != null)
			{
				return activeTrigger.gameObject;
			}
		}

		// Uses the current room's pools, not the occupying room's as ObjectiveCeremonyController
		// does.
		Maybe<RoomPoolsManager> currentPools = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();

		PoolsManagerPool pool = null;

		RoomPoolsManager roomPools = currentPools.GetValue();
		Maybe<PoolsManagerPool> poolResult = roomPools.TryGetPool(k_finalObjectiveTriggerPoolName);
		if (poolResult.HasValue())
		{
			pool = poolResult.GetValue();
		}
		else
		{
			LogUtils.ErrorLog("No pool " + k_finalObjectiveTriggerPoolName + " exists.");
		}

		Maybe<PooledGameObject> result = pool.GetPooledObject(
				k_finalObjectiveTriggerName,
				in_objective.transform.position,
				in_objective.transform.rotation.eulerAngles,
				in_objective.transform.localScale);

		if (result.HasValue())
		{
			PooledGameObject trigger = result.GetValue();

			m_activeLastObjectiveTriggers[in_objective] = trigger;

			return trigger.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Unknown objectives are ignored. A near condition targeting this objective is stopped before
	/// the trigger goes back to its pool.
	/// </summary>
	public void ReleaseFinalObjectiveTrigger(GameObject in_objective)
	{
		if (m_activeLastObjectiveTriggers.ContainsKey(in_objective))
		{
			//remove references 
			if (m_nearConditionPair != null && m_nearConditionPair.m_target == in_objective)
			{
				StopNearCondition();
			}
			m_activeLastObjectiveTriggers[in_objective].ReturnToPool();
			m_activeLastObjectiveTriggers.Remove(in_objective);
		}
	}


    /// <summary>
    /// Keyed by prediction source; each list holds the attacker/target pairs that source reported.
    /// </summary>
    Dictionary<Object, List<AttackerObjectivePair>> m_gameObjectsNearingFinalObjective = new Dictionary<Object, List<AttackerObjectivePair>>();

	/// <summary>
	/// Duplicate pairs are ignored. A near condition starts only when this call adds the first
	/// source, taking the dictionary from 0 to 1 key; later sources only add pairs.
	/// </summary>
	public void OnObjectNearFinalObjective(GameObject in_completerObject, Object in_predictionSource, GameObject in_objectiveObject)
	{
		List<AttackerObjectivePair> objectiveStatusList = null;

		bool checkForStartingNearCondition = false;
		if (!m_gameObjectsNearingFinalObjective.ContainsKey(in_predictionSource))
		{
			m_gameObjectsNearingFinalObjective[in_predictionSource] = new List<AttackerObjectivePair>();
			if (m_gameObjectsNearingFinalObjective.Count == 1)
			{
				checkForStartingNearCondition = true;
			}
		}

		objectiveStatusList = m_gameObjectsNearingFinalObjective[in_predictionSource];

		//Add/Update the list of objects that are near the objective
		AttackerObjectivePair newPair = new AttackerObjectivePair(in_completerObject, in_objectiveObject);
		if (FindAttackerObjectivePairInList(objectiveStatusList, newPair) == null)
		{
			m_gameObjectsNearingFinalObjective[in_predictionSource].Add(newPair);
		}

		if (checkForStartingNearCondition)
		{
			StartNearCondition(newPair);
		}
	}

	/// <summary>
	/// The source is dropped only when its list empties; then the near condition ends if no sources
	/// remain, or moves on if the removed pair was the active one.
	/// </summary>
	public void OnObjectNoLongerNearFinalObjective(GameObject in_completerObject, Object in_predictionSource, GameObject in_objectiveObject)
	{
		if (m_gameObjectsNearingFinalObjective.ContainsKey(in_predictionSource))
		{
			List<AttackerObjectivePair> pairList = m_gameObjectsNearingFinalObjective[in_predictionSource];

			AttackerObjectivePair findPair = FindAttackerObjectivePairInList(pairList, new AttackerObjectivePair(in_completerObject, in_objectiveObject));

			if (findPair != null)
			{
				pairList.Remove(findPair);

				if (pairList.Count == 0)
				{
					m_gameObjectsNearingFinalObjective.Remove(in_predictionSource);
					if (m_gameObjectsNearingFinalObjective.Count == 0)
					{
						StopNearCondition();
					}
					else if (m_nearConditionPair != null
						&& findPair.m_attacker == m_nearConditionPair.m_attacker
						&& findPair.m_target == m_nearConditionPair.m_target)
					{
						// Stopping first is required because StartNearCondition refuses while a
						// pair is active. The first non-empty list in enumeration order supplies
						// the next pair.
						StopNearCondition();

						//continue the near condition for the remaining ones
						foreach (var otherPair in m_gameObjectsNearingFinalObjective.Values)
						{
							if (otherPair.Count > 0)
							{
								StartNearCondition(otherPair[0]);
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the stored instance, so List.Remove, which compares this class by reference, removes
	/// the right entry.
	/// </summary>
	AttackerObjectivePair FindAttackerObjectivePairInList(List<AttackerObjectivePair> in_list, AttackerObjectivePair in_pair)
	{
		for (int i = 0; i < in_list.Count; ++i)
		{
			if (in_list[i].m_attacker == in_pair.m_attacker && in_list[i].m_target == in_pair.m_target)
			{
				return in_list[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Keeps the existing pair and only logs a warning when one is already active.
	/// </summary>
	void StartNearCondition(AttackerObjectivePair in_pair)
	{
		if (m_nearConditionPair != null)
		{
			LogUtils.WarningLog("near condition already active!");
			return;
		}
		m_nearConditionPair = in_pair;
	}

	void StopNearCondition()
	{
		m_nearConditionPair = null;
	}

	public bool IsNearConditionActive()
	{
		return m_nearConditionPair != null;
	}

	/// <summary>
	/// Returns null when no near condition is active.
	/// </summary>
	public AttackerObjectivePair GetAttackerObjectivePair()
	{
		return m_nearConditionPair;
	}
}
