/*
 * Keeps a pig "nemesis" on the saga map a few levels ahead of the player's highest unlocked level
 * on each island, and plays a short ceremony after a level is played. Per-island target level
 * indices live in a dictionary that is loaded from a per-user JSON file at Start and saved after
 * the pig moves. OnLevelMarkersLoaded or PlayNemesisCeremony must set the highest-level info
 * before positioning can run. A ceremony picks a state, and ChangeAnimState chains departure,
 * relocation and arrival through timed coroutines and scale tweens, then runs the caller's
 * completion action once.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class PigNemesisController : SceneSingleton<PigNemesisController>
{
	private const string k_localFileCache = "NemesisData.json";

	private const string k_prefabPath = "Map/LevelMarker/PigNemesis";
	
	private const string k_endMapMarker = "LevelMarkerNemesisEnd";
	
	private const string k_nemesisMeshName = "MediumPig";
	
	private const string k_prevParticlesName = "PrevParticles";
	
	private const string k_currParticlesName = "CurrentParticles";

	private const string k_idleAnimTrigger = "ToIdle";
	
	private const string k_tauntAnimTrigger = "ToTaunt";
	
	private const string k_faintAnimTrigger = "ToFaint";
	
	private const string k_celebrateAnimTrigger = "ToCelebrate";
	
	private const string k_mapArriveAnimTrigger = "ToMapArrive";
	
	private const string k_mapDepartAnimTrigger = "ToMapDepart";

	/// <summary>
	/// Lead bounds, in levels, between the player's highest unlocked level and the pig; a lead
	/// equal to k_maxLvlLead makes a COMPLETE ceremony taunt instead of moving.
	/// </summary>
	private const int k_minLvlLead = 2;
	
	private const int k_maxLvlLead = 3;

	/// <summary>
	/// Seconds before a ceremony starts, and again before the pig is moved during a COMPLETE
	/// sequence.
	/// </summary>
	private const float k_ceremonyDelay = 0.4f;
	
	// delay along with a ceremony delay determines how quickly pigs move
	private const float k_scaleTimeAugment = 0.3f;

	/// <summary>
	/// Applied with Rotate after the pig is parented to a level marker, so it adds 90 degrees about
	/// X on top of whatever orientation the marker gives.
	/// </summary>
	private static readonly Vector3 k_adjustmentRoation = new Vector3(90f, 0f, 0f);
	
	// all possible pig results for a given outcome
	private static readonly AnimState[] k_possibleCeremonyOutcomes = new AnimState[] { AnimState.COMPLETE, AnimState.TAUNT, AnimState.FAILED };

	/// <summary>
	/// Caller's callback for the current ceremony; each path that runs it clears it, so it fires at
	/// most once per assignment.
	/// </summary>
	private System.Action m_completeAction;
	
	private GameObject m_nemesisGO;

	private Transform m_nemesisMeshTransform;

	private Animator m_nemesisAnimator;

	private GameObject m_departPopEffectGO;

	private ParticleSystem[] m_departPopParticles;
	
	private GameObject m_arrivePopEffectGO;

	private ParticleSystem[] m_arrivePopParticles;

	// pending pig changes based on highest unlocked level in saga map
	// keyed by island and is placed at a level through most streamed in segments
	private Dictionary<string, int> m_nemesisLvlIndex = new Dictionary<string, int>();
	
	/// <summary>
	/// Null until OnLevelMarkersLoaded or PlayNemesisCeremony runs; OnSegmentsUpdated hides the pig
	/// while it is null.
	/// </summary>
	private LevelsListSystem.LevelInfo m_highestLvlInfo;

	private Tweener m_scaleTween;
	
	/// <summary>
	/// Starts at TOTAL so the first request for IDLE is not swallowed by the same-state check in
	/// ChangeAnimState.
	/// </summary>
	private AnimState m_currAnimState = AnimState.TOTAL;

	/// <summary>
	/// Where the pig stood when it departed, captured so the pop effect can be placed there after
	/// the pig has moved.
	/// </summary>
	private Vector3 m_prevParticleWorldPos = Vector3.zero;

	public enum AnimState
	{
		IDLE = 0,
		ARRIVE_ON_MAP = 1,
		DEPART_FROM_MAP = 2,
		TAUNT = 3,
		COMPLETE = 4,
		FAILED = 5,
		TOTAL = 6
	}

	public override void OnAwake()
	{
		GameObject nemesisPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_prefabPath, ".prefab");
		
		m_nemesisGO = Object.Instantiate(nemesisPrefab);

		m_nemesisAnimator = m_nemesisGO.GetComponentInChildren<Animator>();

		m_nemesisMeshTransform = GameObjectUtils.FindComponentFromChildObject<Transform>(m_nemesisGO, k_nemesisMeshName).GetValueOrDefault(null);

		m_departPopEffectGO = GameObjectUtils.FindChildByName(m_nemesisGO, k_prevParticlesName).GetValueOrDefault(null);
		
		m_departPopParticles = m_departPopEffectGO.GetComponentsInChildren<ParticleSystem>();
		
		m_arrivePopEffectGO = GameObjectUtils.FindChildByName(m_nemesisGO, k_currParticlesName).GetValueOrDefault(null);

		m_arrivePopParticles = m_arrivePopEffectGO.GetComponentsInChildren<ParticleSystem>();
	}

	private void PlayArriveParticles()
	{
		for( int i = 0; i < m_arrivePopParticles.Length; ++i )
		{
			m_arrivePopParticles[i].Play();
		}
	}
	
	private void PlayDepartParticles()
	{
		for( int i = 0; i < m_departPopParticles.Length; ++i )
		{
			m_departPopParticles[i].Play();
		}
	}

	/// <summary>
	/// Loading comes first so the dictionary is filled before any segment callback reads it.
	/// </summary>
	private void Start()
	{
		LoadData();

		// don't listen for data until it is loaded
		ChangeAnimState(AnimState.IDLE);

		SceneSingleton<MapStreamingSystem>.GetInstance().OnLoadedEarly += OnSegmentsUpdated;
	}

	/// <summary>
	/// Streaming can load level markers after the pig was placed, so each loaded segment re-runs
	/// placement from the stored index for the current island.
	/// </summary>
	private void OnSegmentsUpdated( string in_segmentName )
	{
		if( m_highestLvlInfo != null )
		{
			int lvlIndex = m_nemesisLvlIndex[m_highestLvlInfo.IslandName];
			
			PositionNemesis(lvlIndex);
		}
		else
		{
			RemoveNemesisFromSagaMap();
		}
	}
 	
	/// <summary>
	/// Drives the animator and any follow-up sequence for a state; asking for the current state
	/// again does nothing, which keeps the nested DEPART and ARRIVE calls below from replaying.
	/// </summary>
	private void ChangeAnimState( AnimState in_state )
	{
		if( in_state == m_currAnimState )
		{
			return;
		}

		m_currAnimState = in_state;

		switch(m_currAnimState)
		{
			case AnimState.IDLE:
			default:
				m_nemesisAnimator.SetTrigger(k_idleAnimTrigger);
				break;
			case AnimState.COMPLETE:
				// Example: pig index 8, highest level 5 gives a lead of 3, which equals the
				// maximum, so the pig taunts; pig index 6, highest level 6 gives 0, so it moves.
				int lvlLead = m_nemesisLvlIndex[m_highestLvlInfo.IslandName] - m_highestLvlInfo.LevelIndex;
				
				if( lvlLead != k_maxLvlLead )
				{
					ChangeAnimState(AnimState.DEPART_FROM_MAP);
					
					SceneSingleton<LevelMarkersSystem>.GetInstance().TrySetUnlockableDisplay(true, m_highestLvlInfo.LevelIndex + 1, m_highestLvlInfo.IslandName);
					
					// Timing: the depart shrink starts 0.28 s in and lasts 0.12 s, ending at this
					// 0.4 s delay; the move then follows 0.2 s later.
					StartCoroutine(CoroutineUtils.Schedule(k_ceremonyDelay, () =>
					{
						StartCoroutine(CoroutineUtils.Schedule(k_scaleTimeAugment / 1.5f, () =>
						{
							// add to the lead if not at max
							int lvlAdd = Random.Range(k_minLvlLead, k_maxLvlLead);
							
							lvlLead = Mathf.Min(k_maxLvlLead, lvlLead + lvlAdd);
							
							int islandMaxLvlIndex = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(m_highestLvlInfo.IslandName);
							
							// Continuing the example, lead 0 becomes min(3, 0 + 2) = 2, so the
							// index becomes min(island level count, 6 + 2) = 8.
							m_nemesisLvlIndex[m_highestLvlInfo.IslandName] = Mathf.Min(islandMaxLvlIndex, m_highestLvlInfo.LevelIndex + lvlLead);
							
							// This can move the index to the island's end past the value just set
							// when the player is near the last levels.
							UpdateNemesisEndPointsData();
							
							PositionNemesis(m_nemesisLvlIndex[m_highestLvlInfo.IslandName]);
							
							ChangeAnimState(AnimState.ARRIVE_ON_MAP);
							
							StartCoroutine(CoroutineUtils.Schedule(0.56666666f, () =>
					   	    {
								m_nemesisAnimator.SetTrigger(k_celebrateAnimTrigger);

								if( m_completeAction != null )
								{
									m_completeAction();
									m_completeAction = null;
								}
								
								// The only place the dictionary is written to disk, so a move is
								// persisted only after the arrival sequence finishes.
								SaveData();
							}));
						}));
					}));
				}
				else
				{
					ChangeAnimState(AnimState.TAUNT);
				}
				break;
			case AnimState.FAILED:
				m_nemesisAnimator.SetTrigger(k_faintAnimTrigger);

				if( m_completeAction != null )
				{
					// The callback is delayed so that it runs after the faint animation rather
					// than when it is triggered.
					StartCoroutine(CoroutineUtils.Schedule(1.06666666f, () =>
					{
						m_completeAction();
						m_completeAction = null;
					}));
				}
				break;
			case AnimState.TAUNT:
				m_nemesisAnimator.SetTrigger(k_tauntAnimTrigger);
				
				if( m_completeAction != null )
				{
					StartCoroutine(CoroutineUtils.Schedule(1.93333333f, () =>
					{
						m_completeAction();
						m_completeAction = null;
					}));
				}
				break;
			case AnimState.ARRIVE_ON_MAP:
				m_nemesisAnimator.SetTrigger(k_mapArriveAnimTrigger);
				
				// if no enemies were beaten then effects are never played
				// play these at end of transistion
				m_departPopEffectGO.transform.position = m_prevParticleWorldPos;
				
				PlayArriveParticles();

				if( m_scaleTween != null )
				{
					m_scaleTween.Kill();
				}
				
				// Grows the mesh from zero to full size over 0.17 s (0.5667 × 0.3); any running
				// shrink or grow is killed first so two tweens never fight over localScale.
				m_scaleTween = DOTween.To(x =>
				{
					m_nemesisMeshTransform.localScale = Vector3.one * x;
				}, 0.0f, 1.0f, 0.56666666f * k_scaleTimeAugment).SetEase(Ease.OutCubic);
				
				break;
			case AnimState.DEPART_FROM_MAP:
				// should only play when depart state is set
				m_prevParticleWorldPos = m_nemesisGO.transform.position;
				m_departPopEffectGO.transform.position = m_prevParticleWorldPos;
				
				PlayDepartParticles();

				m_nemesisAnimator.SetTrigger(k_mapDepartAnimTrigger);

				if( m_scaleTween != null )
				{
					m_scaleTween.Kill();
				}
				
				// Shrinks to zero over 0.12 s after a 0.28 s delay, letting the depart animation
				// play before the mesh vanishes.
				m_scaleTween = DOTween.To(x =>
				{
					m_nemesisMeshTransform.localScale = Vector3.one * x;
				}, 1.0f, 0.0f, 0.4f * k_scaleTimeAugment).SetEase(Ease.InCubic).SetDelay(0.93333333f * k_scaleTimeAugment);
				
				break;
		}
	}

	/// <summary>
	/// Clears the callback and stops the tween so nothing touches this object after release;
	/// unsubscribing is skipped if the streaming system is already gone.
	/// </summary>
	public override void OnRelease()
	{
		m_completeAction = null;

		if( SceneSingleton<MapStreamingSystem>.GetInstance() != null )
		{
			SceneSingleton<MapStreamingSystem>.GetInstance().OnLoadedEarly -= OnSegmentsUpdated;
		}

		if( m_scaleTween != null )
		{
			m_scaleTween.Kill();

			m_scaleTween = null;
		}
	}

	private void LoadData()
	{
		string fileName = AppSingleton<LocalUserSystem>.GetInstance().BuildLocalUserFilename(k_localFileCache);
		
		// On first run an empty JSON object is written and the in-memory dictionary stays empty,
		// so islands get entries later from UpdateNemesisEndPointsData.
		if( !TextFileUtils.DoesFileExist(fileName, TextFileUtils.Location.PERSISTENT) )
		{
			TextFileUtils.SaveToFilePossiblyEncrypted("{}", fileName, TextFileUtils.Location.PERSISTENT);
			
		}
		else
		{
			string unencryptedText = TextFileUtils.ReadFromFilePossiblyEncrypted(fileName, TextFileUtils.Location.PERSISTENT, null);

			Maybe<Dictionary<string, int>> maybeDict = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, int>>(unencryptedText);
			
			m_nemesisLvlIndex = maybeDict.GetValue();
		}
	}

	private void SaveData()
	{
		string json = JsonUtils.SerialiseDataToJson(m_nemesisLvlIndex, false);
		
		string fileName = AppSingleton<LocalUserSystem>.GetInstance().BuildLocalUserFilename(k_localFileCache);
		
		TextFileUtils.SaveToFilePossiblyEncrypted(json, fileName, TextFileUtils.Location.PERSISTENT);
	}
	
	/// <summary>
	/// Forcing skips the random draw and always moves the pig; otherwise COMPLETE, TAUNT and FAILED
	/// are equally likely.
	/// </summary>
	private void PlayPigCeremony(bool in_forceMove = false)
	{
		// on pig that blocks progress
		AnimState animState = in_forceMove ? AnimState.COMPLETE : GetCeremonyAnimState();
		StartCoroutine(CoroutineUtils.Schedule(k_ceremonyDelay, () =>
	    {
			ChangeAnimState(animState);
		}));
	}

	private AnimState GetCeremonyAnimState()
	{
		int select = Random.Range(0, k_possibleCeremonyOutcomes.Length);
		return k_possibleCeremonyOutcomes[select];
	}
	
	private void RemoveNemesisFromSagaMap()
	{
		m_nemesisGO.SetActive(false);
	}
	
	/// <summary>
	/// Indices up to the island's playable level count map to a level marker; anything larger puts
	/// the pig at the scene object named by k_endMapMarker, and a missing marker or end object
	/// hides the pig.
	/// </summary>
	private void PositionNemesis( int in_levelIndex )
	{
		int maxLvlIndex = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(m_highestLvlInfo.IslandName);
		
		// place next to pigs in between
		if( in_levelIndex <= maxLvlIndex )
		{
			// set based on highest unlocked level
			LevelsListSystem.LevelInfo lvlInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(m_highestLvlInfo.IslandName, in_levelIndex);
			
			Maybe<LevelMarkerData> maybeData = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(lvlInfo.LevelName);
			
			LevelMarkerData data = maybeData.GetValueOrDefault(null);
			
			if( data != null )
			{
				m_nemesisGO.SetActive(true);
				
				// Hands the pig to the marker, which positions it; the extra rotation and the
				// unlockable-display call depend on that placement.
				data.GetComponent<LevelMarkerController>().SetMarkerAsOccupied(m_nemesisGO);
				
				m_nemesisGO.transform.Rotate(k_adjustmentRoation);
				
				SceneSingleton<LevelMarkersSystem>.GetInstance().TrySetUnlockableDisplay(false, in_levelIndex, m_highestLvlInfo.IslandName);
			}
			else
			{
				RemoveNemesisFromSagaMap();
			}
		}
		// select end spot once all levels are cleared or no levels are placed
		else
		{
			GameObject endPoint = GameObject.Find(k_endMapMarker);
			
			if( endPoint != null )
			{
				m_nemesisGO.SetActive(true);
				
				m_nemesisGO.transform.position = endPoint.transform.position;
				
				m_nemesisGO.transform.rotation = endPoint.transform.rotation;
			}
			else
			{
				RemoveNemesisFromSagaMap();
			}
		}
	}

	/// <summary>
	/// Creates a first entry for an island and pins the pig to the island's end as the player nears
	/// it. Example with 20 playable levels: highest 19 or more gives 21, which places the pig at
	/// the end marker; highest 17 or 18 gives 20; a new island at level 5 starts at min(20, 5 + 2)
	/// = 7.
	/// </summary>
	private void UpdateNemesisEndPointsData()
	{
		int islandMaxLvlIndex = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(m_highestLvlInfo.IslandName);

		if( !m_nemesisLvlIndex.ContainsKey(m_highestLvlInfo.IslandName) )
		{
			int lvlIndex = Mathf.Min(islandMaxLvlIndex, m_highestLvlInfo.LevelIndex + Random.Range(k_minLvlLead, k_maxLvlLead));
			
			m_nemesisLvlIndex.Add(m_highestLvlInfo.IslandName, lvlIndex);
		}
		
		// player is about to finish or has finished island
		// set level placement to end of island to indicate they
		// should move on if next island is unlocked
		if( m_highestLvlInfo.LevelIndex >= islandMaxLvlIndex - 1 )
		{
			m_nemesisLvlIndex[m_highestLvlInfo.IslandName] = islandMaxLvlIndex + 1;
		}
		// if player is within maxLvlLead levels from goal keep nemesis at end of island
		else if( m_highestLvlInfo.LevelIndex >= islandMaxLvlIndex - k_maxLvlLead )
		{
			m_nemesisLvlIndex[m_highestLvlInfo.IslandName] = islandMaxLvlIndex;
		}
	}

	/// <summary>
	/// Falls back to the island's first level when no highest unlocked level is known, then makes
	/// sure an entry exists before placing the pig.
	/// </summary>
	public void OnLevelMarkersLoaded( string in_island )
	{
		LevelsListSystem.LevelInfo defaultLvlInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(in_island, 1);
		
		m_highestLvlInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_island).GetValueOrDefault(defaultLvlInfo);
		
		UpdateNemesisEndPointsData();
		
		PositionNemesis(m_nemesisLvlIndex[m_highestLvlInfo.IslandName]);
	}

	/// <summary>
	/// Entry point after a level is played; the callback is stored for whichever ceremony branch
	/// finishes.
	/// </summary>
	public void PlayNemesisCeremony( LevelsListSystem.LevelInfo in_lastPlayedLevel, System.Action in_completeAction = null )
	{
		m_completeAction = in_completeAction;
		
		LevelsListSystem.LevelInfo defaultLvlInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(in_lastPlayedLevel.IslandName, 1);
		
		// use highest unlocked level to see if player beat a pig
		m_highestLvlInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_lastPlayedLevel.IslandName).GetValueOrDefault(defaultLvlInfo);
		
		int leadLevels = m_nemesisLvlIndex[m_highestLvlInfo.IslandName] - in_lastPlayedLevel.LevelIndex;
		
		// A lead of 2 or less forces a move. Example: pig at 7 and last played level 5 gives 2, so
		// the pig moves; a lead of 3 leaves the outcome random.
		PlayPigCeremony(leadLevels <= k_minLvlLead);
	}
}
