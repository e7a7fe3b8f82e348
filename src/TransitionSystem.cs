/*
 * Owns the app-wide scene transition: it builds the transition prefab lazily, picks an atlas per
 * island, and banishes the cover once loading is done. Callers register named locks while loading.
 * Update waits in LOADING until every lock is released, then starts the banish and raises
 * OnLoaded. The state returns to NONE only through the controller's Banish callbacks, whether the
 * slide completes or fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransitionSystem : AppSingleton<TransitionSystem>
{
	// delegates
	public delegate void LoadedDelegate();

	// events
	public event LoadedDelegate OnLoaded = delegate { };

	public enum State
	{
		NONE,
		LOADING,
		BANISHING
	}

	public enum TransitionType
	{
		GENERIC,
		BIRD_ISLAND,
		PIG_ISLAND,
		NONE
	}

	private const string k_prefabName					= "Transition/Transition";
	private const string k_transitionAtlasGeneric 		= "TransitionUI/TransitionUI";
	private const string k_transitionAtlasPisIsland 	= "TransitionUIPigIsland/TransitionUIPigIsland";
	private const string k_transitionAtlasBirdIsland	= "TransitionUIBirdIsland/TransitionUIBirdIsland";

	// System
	private State					m_state;
	private TransitionController	m_transitionController;

	// Locks
	private List<string> 		m_loadingReferences	= new List<string>();
	private TransitionType 		m_currTransitionType = TransitionType.NONE;

	/// <summary>
	/// Instantiates the prefab under this object with an identity local transform; Show or Banish
	/// calls the controller's own Initialise one frame later.
	/// </summary>
	void Initialise()
	{
		GameObject prefab 		= AssetBundleLoaderSystem.LoadResource<GameObject>(k_prefabName, ".prefab");
		GameObject instance 	= Instantiate(prefab);
		instance.name 			= prefab.name;
		instance.transform.SetParent(gameObject.transform);
		instance.transform.localPosition 	= Vector3.zero;
		instance.transform.localRotation 	= Quaternion.identity;
		instance.transform.localScale 		= Vector3.one;
		m_transitionController = instance.GetComponent<TransitionController>();
	}

	/// <summary>
	/// For a MAP to MAP change the result is the other island, so BirdIsland gives PIG_ISLAND. MAP
	/// to LEVEL is always GENERIC, and any other pair uses the current island, with unknown islands
	/// giving GENERIC.
	/// </summary>
	public TransitionType DetermineTransitionType(SceneLoadSystem.Scenes in_sceneFrom, SceneLoadSystem.Scenes in_sceneTo)
	{
		TransitionType transitionType = TransitionType.GENERIC;

		if(in_sceneFrom == SceneLoadSystem.Scenes.MAP && in_sceneTo == SceneLoadSystem.Scenes.MAP)
		{
			string currIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
			switch(currIsland)
			{
				case "BirdIsland":
					transitionType = TransitionType.PIG_ISLAND;
					break;
				case "PigIsland":
					transitionType = TransitionType.BIRD_ISLAND;
					break;
				default:
					transitionType = TransitionType.GENERIC;
					break;
			}
		}
		else if(in_sceneFrom == SceneLoadSystem.Scenes.MAP && in_sceneTo == SceneLoadSystem.Scenes.LEVEL)
		{
			transitionType = TransitionType.GENERIC;
		}
		else
		{
			string currIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
			switch (currIsland)
			{
			case "BirdIsland":
				transitionType = TransitionType.BIRD_ISLAND;
				break;
			case "PigIsland":
				transitionType = TransitionType.PIG_ISLAND;
				break;
			default:
				transitionType = TransitionType.GENERIC;
				break;
			}
		}

		return transitionType;
	}

	public void ShowAsync(TransitionType in_transitionType, System.Action in_onComplete = null)
	{
		StartCoroutine(Show(in_transitionType, in_onComplete));
	}

	IEnumerator Show(TransitionType in_transitionType, System.Action in_onComplete = null)
	{
		// we need to lazy load, make sure we only do this the first time we need to show.
		if(m_transitionController == null)
		{
			Initialise();
			// Waits one frame after instantiation before the controller looks up its children.
			yield return null;
			m_transitionController.Initialise();
		}

		// The first call always loads an atlas, because the stored type starts as NONE.
		ChangeTransitionType(in_transitionType);
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

		// m_state is not changed here, so IsTransitioning stays false until IncrementLock moves
		// the state to LOADING.
		m_transitionController.Show(in_onComplete);
	}

	private void ChangeState(State in_state)
	{
		if(m_state == in_state)
		{
			return;
		}

		m_state = in_state;
	}

	private void ChangeTransitionType(TransitionType in_transitionType)
	{
		if(m_currTransitionType == in_transitionType)
		{
			return;
		}
		m_currTransitionType = in_transitionType;

		string atlasPath;
		switch(m_currTransitionType)
		{
			case TransitionType.GENERIC:
			default:
				atlasPath = k_transitionAtlasGeneric;
				break;
			case TransitionType.BIRD_ISLAND:
				atlasPath = k_transitionAtlasBirdIsland;
				break;
			case TransitionType.PIG_ISLAND:
				atlasPath = k_transitionAtlasPisIsland;
				break;
		}

		m_transitionController.InitialiseSprites(atlasPath);
	}
	
	public void IncrementLock(string in_referenceName)
	{
		// Each call adds one entry, so a name locked twice needs two DecrementLock calls.
		m_loadingReferences.Add(in_referenceName);
		ChangeState(State.LOADING);
	}
	
	public void DecrementLock(string in_referenceName)
	{
		// List.Remove drops only the first matching entry and does nothing for an unknown name.
		m_loadingReferences.Remove(in_referenceName);
	}

	public void BanishAsync()
	{
		StartCoroutine(Banish());
	}

	IEnumerator Banish()
	{
		// Set before the first yield, which runs inside StartCoroutine, so the next Update no
		// longer sees LOADING and does not start a second banish.
		ChangeState(State.BANISHING);
		// we need to lazy load, make sure we only do this the first time we need to show.
		if(m_transitionController == null)
		{
			Initialise();
			yield return null;
			m_transitionController.Initialise();
		}
		ChangeState(State.BANISHING);

		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

		// Success and failure both return the state to NONE, which ends IsTransitioning.
		m_transitionController.Banish(()=>
			{
				ChangeState(State.NONE);
			},
			()=>
		    {
				ChangeState(State.NONE);
		    }
		);
	}

	void Update()
	{
		switch(m_state)
		{
		case State.LOADING:
				// Once the last lock is released, banishing starts before the OnLoaded listeners
				// run.
				if(m_loadingReferences.Count == 0)
				{
					BanishAsync();
					OnLoaded();
				}
			break;
		}
	}

	public bool IsLoading()
	{
		return m_state == State.LOADING;
	}

	public bool IsTransitioning()
	{
		return m_state != State.NONE;
	}
}
