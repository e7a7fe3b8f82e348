/*
 * Runs the launcher for the current room. It reloads the room's magazine, takes the launcher
 * transform and aiming arc from the streamed room's "Launcher" child, and tracks the bird now
 * loaded along with the birds already fired. LoadLaunchable subscribes the bird to its
 * ExhaustedEvent. When that event fires, OnLaunchableSpent moves the bird to the spent list and,
 * unless a ceremony is running, switches the scene to the bird selection state. Spent birds stay
 * in the scene until the next load destroys them with a dust puff, or until a premium shot reloads
 * the last one. SetupRoomLauncher must run before the position, direction or aiming calls, because
 * those read the transform and angle it sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LauncherSystem : SceneSingleton<LauncherSystem>
{
	private const int k_premiumShotNumberBirds = 1;					// number of birds for premium shot

	private List<GameObject> m_spentLaunchables = new List<GameObject>();
	private GameObject m_currentLaunchable;

	private Transform m_launcherTransform;

	private float m_maxLaunchAngle = 360f;

	private bool m_ceremonyInProgress = false;

	/// <summary>
	/// Observable event triggered when a new launchable is loaded into the launcher system
	/// </summary>
	public event Action OnLaunchableLoaded = delegate {};

    public void SetupRoomLauncher()
    {
		// init data
		Maybe<LauncherMagazine> magazine = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
		// The current scene's level config supplies one bird list per room, and the magazine keeps
		// only its own room's list.
		magazine.GetValue().Reload( LevelConfigUtil.Load(SceneLoadSystem.GetCurrentSceneName()).GetBirds() );

		// init from launcher from room
		Clear();
		// The transform and arc come from the room now streamed in and replace those of any
		// earlier room.
		m_launcherTransform = SceneSingleton<RoomStreamingSystem>.GetInstance().FindChildTransform( "Launcher" ).gameObject.transform;
		LauncherConfig config = m_launcherTransform.GetComponent<LauncherConfig>();
		m_maxLaunchAngle = config.GetMaxLaunchAngle();
    }

	public Vector3 GetLauncherPosition()
	{
		return m_launcherTransform.position;
	}

	public Vector3 GetLauncherDirection()
	{
		return m_launcherTransform.forward;
	}

	/// <summary>
	/// Drops the loaded bird and destroys every spent one, without the dust and feather effects
	/// that DestroySpentLaunchables plays.
	/// </summary>
	private void Clear()
    {
		// reset data in launcher logic
		UnloadCurrentLaunchable();

		for(int i = 0; i < m_spentLaunchables.Count; ++i)
		{
			GameObject.Destroy(m_spentLaunchables[i]);
		}
		m_spentLaunchables.Clear();
	}

	public void RemoveListenersFromCurrentLaunchable()
	{
		if(m_currentLaunchable == null)
		{
			return;
		}

		m_currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted -= OnLaunchableSpent;
	}

	public void UnloadCurrentLaunchable()
	{
		if(m_currentLaunchable != null)
		{
			// The field is cleared before the object is destroyed, so no later call treats the
			// destroyed bird as loaded.
			GameObject currentLaunchable = m_currentLaunchable;
			m_currentLaunchable = null;
			currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted -= OnLaunchableSpent;

			// If this launchable left over from a previous viewing due to returning to world map,
			// return to the Ready to Aim state
			BirdController BirdController = currentLaunchable.GetComponent<BirdController>();
			if (BirdController != null)
			{
				BirdController.CancelAimingExternal();
			}

			GameObject.Destroy( currentLaunchable );

		}
	}

	/// <summary>
	/// Spent birds are removed before the new bird is registered. OnLaunchableLoaded fires only
	/// after the exhaustion handler is attached.
	/// </summary>
	public void LoadLaunchable( GameObject in_launchable )
	{
		DestroySpentLaunchables();
		m_currentLaunchable = in_launchable;
		m_currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted += OnLaunchableSpent;

		OnLaunchableLoaded();
	}

	// used by premium shot
	public void ReloadLastLaunchable( bool in_inPlace )
	{
		// Requires at least one spent bird. The bird stays in the spent list, so the next
		// LoadLaunchable or Clear still destroys it.
		GameObject last = m_spentLaunchables[m_spentLaunchables.Count-1];

		// When in_inPlace is false, the bird is moved back onto the launcher and turned to its
		// forward direction. Otherwise it launches again from where it stopped.
		if( !in_inPlace )
		{
			Transform lastTransform = last.transform;
			lastTransform.forward = m_launcherTransform.forward;
			lastTransform.position = m_launcherTransform.position;
		}

		m_currentLaunchable = last;
		m_currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted += OnLaunchableSpent;

		OnLaunchableLoaded();
	}

    void DestroySpentLaunchables()
    {
		// Get the DustParticlePool
		Maybe<PoolsManagerPool> pool = Maybe<PoolsManagerPool>.None();
		// Select runs only if the room has a RoomPoolsManager. Otherwise pool stays None, and it
		// also stays None when TryGetPool finds no pool of that name.
		SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>().Select( in_mgr => pool = in_mgr.TryGetPool( "DustParticlePool" ) );

		// make all spent bird objects disappear... and have a little puff happen
        foreach (GameObject launchable in m_spentLaunchables)
        {
			// Spawn a dust puff
			Maybe<PooledGameObject> maybeDustEffect = MaybeUtils.Then( pool, x => x.GetPooledObject( "DustEffect", launchable.transform.position, Vector3.zero, Vector3.one * 2 ) );
			// The puff is skipped when there is no pool or no pooled object, but the bird is
			// destroyed either way.
			if( maybeDustEffect.HasValue() )
			{
				ParticleSystem particleSystem = maybeDustEffect.GetValue().GetComponentInChildren<ParticleSystem>();
				particleSystem.Play();
			}
                      
            // Only birds that have a BirdViewController somewhere below them show the feather
            // effect.
            if (launchable.GetComponentInChildren<BirdViewController>() != null)
            {  
                launchable.GetComponentInChildren<BirdViewController>().ShowFeatherEffect();
            }

			// Destroy the Bird
            GameObject.Destroy(launchable);
        }
        m_spentLaunchables.Clear();      
    }

    public void BeginAiming()
    {
        // Requires a loaded launchable, and passes it the room's allowed arc read in
        // SetupRoomLauncher.
        m_currentLaunchable.GetComponent<BirdController>().StartLaunchReadyToAim(m_maxLaunchAngle);
    }

	public Maybe<GameObject> GetCurrentLaunchable()
	{
		return MaybeUtils.ToMaybe( m_currentLaunchable );
	}

	public List<GameObject> GetSpentLaunchables()
	{
		return m_spentLaunchables;
	}

	public Maybe<GameObject> GetLastUsedLaunchable()
	{
		// Returns the loaded bird first, otherwise the newest spent one, so it still has an answer
		// between the end of a shot and the next load.
		if(m_currentLaunchable != null)
		{
			return Maybe<GameObject>.Some( m_currentLaunchable );
		}
		else if(m_spentLaunchables.Count > 0)
		{
			return Maybe<GameObject>.Some( m_spentLaunchables[m_spentLaunchables.Count-1] );
		}
		return Maybe<GameObject>.None();
	}

	private void OnLaunchableSpent( GameObject in_gameObject )
	{
		// Unsubscribes first so the spent bird no longer calls back here, then moves the loaded
		// bird to the spent list.
		m_currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted -= OnLaunchableSpent;

		m_spentLaunchables.Add( m_currentLaunchable );
		m_currentLaunchable = null;

		// make sure we unload the launchable if we are not in a ceremony
        if (m_ceremonyInProgress == false)
        {
           // While a ceremony runs, the scene state is left alone. SetCeremonyFinished only clears
           // the flag and does not make this switch afterward.
           SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<SelectBirdState>.GetInstance());
        }
	}

	/// <summary>
	/// Callers bracket a ceremony with this and SetCeremonyFinished, and only OnLaunchableSpent
	/// reads the flag.
	/// </summary>
	public void SetCeremonyInProgress()
	{
		m_ceremonyInProgress = true;
	}

	public void SetCeremonyFinished()
	{
		m_ceremonyInProgress = false;
	}
}
