/*
 * Spawns debris objects from a room's pools around the centre of a child collider, picking the
 * pool by spawn type and the current entry of the debris type array. The room pools manager is
 * looked up at room start, and looked up again inside Spawn if it is still absent. Each spawn that
 * fills its whole batch bumps a counter, and the counter is checked against threshold values so
 * the debris material can change after a set number of spawns. The collider is cached on room
 * awake, so that must run before any Spawn call.
 */
using System;
using UnityEngine;

public class SplinterChunkSpawner : RoomBehaviour, IDebrisSpawner {
	public enum SpawnType
	{
		SPLINTER,
        CHUNK,
	}

	public enum DebrisType
	{
		GLASS,
		WOOD,
		STONE,
		ARMOUR,
		EXPLOSION_ARMOUR,
	}

	const string k_debrisName = "Debris";
    const int k_minHealthChunks = 1;
	[Tooltip("The Audio ID of the sound to be played on spawn")]
	public string m_spawnSound = string.Empty;
	[Tooltip("What type of debris does this object generate when hit?")]
	public SpawnType m_spawnType;
	[Tooltip("What material of debris does this object generate when hit?")]
	public DebrisType[] m_debrisType;
	[Tooltip("When the health of the object reaches a threshold value the debris type will change to the type in the corresponding index in the debris type array. Must be one less than the length of the debris type array")]
	public int[] m_thresholdValues;
	[Tooltip("Minimum numbder Spawned"), Range(0, 20)]
	public int m_minSpawned = 6;
	[Tooltip("Maximum numbder Spawned"), Range(0, 20)]
	public int m_maxSpawned = 13;
	int m_numOfSpawns = 0;
	/// <summary>
	/// Index into m_debrisType, advanced only by the threshold loop in Spawn; it stays in range
	/// when m_thresholdValues has exactly one fewer entry than m_debrisType.
	/// </summary>
	int m_currentDebrisIndex = 0;
	Collider m_objectCollider;

	Maybe<RoomPoolsManager> m_poolManager = Maybe<RoomPoolsManager>.None();

	protected sealed override void OnRoomAwake()
	{
		m_objectCollider = this.GetComponentInChildren<Collider>();
	}

	protected sealed override void OnRoomStart()
	{
		InitialisePoolsManagerReference();
	}

	void InitialisePoolsManagerReference()
	{
		// Asks the room system manager for the RoomPoolsManager of the room this game object
		// occupies.
		Maybe<RoomPoolsManager> poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);
		m_poolManager = poolsManager;
	}

	public GameObject[] Spawn(float in_health)
	{
		return Spawn(in_health, false);
	}

	public GameObject[] Spawn(float in_health, bool in_autoLaunch)
	{
		// If the spawner is not a splinter exit
		if(m_spawnType == SpawnType.CHUNK)
		{
			return new GameObject[0];
		}

		// The integer Random.Range excludes its maximum, so with the defaults 6 and 13 the count
		// is 6 to 12.
		int spawnAmount = UnityEngine.Random.Range (m_minSpawned, m_maxSpawned);
		string poolName = GetPoolNameFromEnum(m_debrisType[m_currentDebrisIndex]);

		if (m_poolManager.HasValue() == false)
		{
			InitialisePoolsManagerReference();
		}

        RoomPoolsManager poolsManager = m_poolManager.GetValue();
		Maybe<PoolsManagerPool> poolMaybe = poolsManager.TryGetPool(poolName);
		if (!poolMaybe.HasValue())
		{
            return new GameObject[0];
		}
		PoolsManagerPool pool = poolMaybe.GetValue();

		GameObject[] chunks = new GameObject[spawnAmount];
		for (int i = 0; i < spawnAmount; i++) 
		{
			Vector3 spawnPos = m_objectCollider.bounds.center;
			// Raises the point by half the y extent; the x and z offsets span minus half to plus
			// half the extent, so an x extent of 2 gives an offset from -1 to 1.
			spawnPos.y+= m_objectCollider.bounds.extents.y * 0.5f;
			spawnPos.x+= UnityEngine.Random.Range(0, m_objectCollider.bounds.extents.x) - m_objectCollider.bounds.extents.x * 0.5f;
			spawnPos.z+= UnityEngine.Random.Range(0, m_objectCollider.bounds.extents.z) - m_objectCollider.bounds.extents.z * 0.5f;
			Maybe<PooledGameObject> chunkMaybe = pool.GetPooledObject(k_debrisName, spawnPos, Vector3.zero, Vector3.one);
			if (!chunkMaybe.HasValue())
			{
                // When the pool runs dry, only the objects gathered so far are returned, and the
                // spawn counter and debris index are left unchanged; the sound plays only if at
                // least one object was spawned.
                GameObject[] truncatedChunks = new GameObject[i];
                Array.Copy(chunks, truncatedChunks, i);

                if (truncatedChunks.Length > 0 && !string.IsNullOrEmpty(m_spawnSound)) 
				{
					AppSingleton<AudioSystem>.GetInstance ().Play (m_spawnSound, 0f, 0);
				}

                return truncatedChunks;
			}
			PooledGameObject chunk = chunkMaybe.GetValue();
			GameObject chunkObject = chunk.gameObject;
			IDebrisLauncher launcher = chunkObject.GetComponent<IDebrisLauncher>();
			if (launcher == null)
			{
                // Adds a RandomDirectionalLauncher to debris that has no launcher, so the Launch
                // call below always has one to use.
                launcher = chunkObject.AddComponent<RandomDirectionalLauncher>();
			}
			if(in_autoLaunch == true)
			{
				// Uses half the larger of the collider's width and height, so a 4 by 2 box gives a
				// radius of 2.
				float spawnRadius = Mathf.Max(m_objectCollider.bounds.size.x, m_objectCollider.bounds.size.y) / 2f;
				launcher.Launch(this.transform.position, 1f, spawnRadius);
			}
			chunks[i] = chunkObject;
		}
		m_numOfSpawns++;
		// The last threshold reached wins, so with ascending thresholds {2, 5} spawn 1 uses index
		// 0, spawns 2 to 4 use index 1, and spawn 5 onward uses index 2.
		for (int i = 0; i < m_thresholdValues.Length; i++)
		{
			if (m_numOfSpawns >= m_thresholdValues[i])
			{
				m_currentDebrisIndex = i + 1;
			}
		}
		if (!string.IsNullOrEmpty(m_spawnSound)) 
		{
			AppSingleton<AudioSystem>.GetInstance ().Play (m_spawnSound, 0f, 0);
		}

		return chunks;
	}
	string GetPoolNameFromEnum (DebrisType in_type)
	{
        if (m_spawnType == SpawnType.SPLINTER)
		{
			switch (in_type) 
			{
			case DebrisType.GLASS:
				return "GlassSplinterPool";
			case DebrisType.WOOD:
				return "WoodSplinterPool";
			case DebrisType.STONE:
				return "StoneSplinterPool";
            case DebrisType.ARMOUR:
                return "ArmourSplinterPool";
            case DebrisType.EXPLOSION_ARMOUR:
                return "ExplosionOnlyArmourSplinterPool";
			default:
				return string.Empty;
			}
		} 
		else 
		{
			switch (in_type) 
			{
			case DebrisType.GLASS:
				return "GlassChunkPool";
			case DebrisType.WOOD:
				return "WoodChunkPool";
			case DebrisType.STONE:
				return "StoneChunkPool";
			default:
				return string.Empty;
			}
		}
	}
}
