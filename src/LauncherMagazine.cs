/*
 * Keeps the ordered queue of bird types that a room can still fire and spawns a bird object for
 * each type when asked. Reload copies this room's list out of a per-room array and resets both
 * shot counters. PopNextBird then takes birds from the front of the queue. SwapBird trades the
 * loaded bird for a queued type and keeps the queue position. Spawned birds are named after their
 * type and parented under this object at a fixed spawn point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LauncherMagazine : RoomBehaviour, IRoomSystem
{
	public struct MagazineItem
	{
		public BirdTypes.Birds m_type;
		public GameObject m_object;

		public MagazineItem( BirdTypes.Birds in_type, GameObject in_object )
		{
			m_type = in_type;
			m_object = in_object;
		}

	}

	private const string k_resourcesPath = "Birds/";

	private List<BirdTypes.Birds> m_birdTypes;
    /// <summary>
    /// Every new bird is instantiated at (1000, 1000, 1000) and stays there until something else
    /// moves it.
    /// </summary>
    private readonly Vector3 k_spawnPoint = Vector3.one * 1000;

    private int m_numberShots;
    private int m_numberShotsTaken;

    public void SetNumberShots( int in_numberShots )
    {
        m_numberShots = in_numberShots;
    }


	public void Reload( List<BirdTypes.Birds>[] in_birds )
	{
		// RoomIndex picks this room's list, and it is copied so that popping and swapping never
		// change the caller's array.
		m_birdTypes = new List<BirdTypes.Birds>( in_birds[RoomIndex] );

        m_numberShots = m_birdTypes.Count;
        m_numberShotsTaken = 0;
	}

	public Maybe<MagazineItem> PopNextBird()
	{
		// Emptiness is judged by the shot counter rather than the list size, so SetNumberShots
		// decides how many pops succeed.
		if(m_numberShots <= 0)
		{
			return Maybe<MagazineItem>.None();
		}
		else
		{
			BirdTypes.Birds type = m_birdTypes[0];

			GameObject obj = CreateNewBird(type);
            
			m_birdTypes.RemoveAt( 0 );
            
			--m_numberShots;
            ++m_numberShotsTaken;
            
			return Maybe<MagazineItem>.Some( new MagazineItem( type, obj ) );
		}
	}

	public Dictionary<BirdTypes.Birds, int> GetRemainingBirds()
	{
		Dictionary<BirdTypes.Birds, int> rtn = new Dictionary<BirdTypes.Birds, int>();
		for (int i = 0; i < m_birdTypes.Count; i++)
		{
			if( rtn.ContainsKey(m_birdTypes[i]) )
			{
				rtn[m_birdTypes[i]]++;
			}
			else
			{
				rtn.Add( m_birdTypes[i], 1 );
			}
		}
		return rtn;
    }

    public int GetTotalRemaining()
    {
        return m_numberShots;
    }

    public int GetShotsTaken()
    {
        return m_numberShotsTaken;
    }

	public Maybe<GameObject> SwapBird( BirdTypes.Birds in_desiredType, GameObject in_currentBird )
	{
		if( !m_birdTypes.Contains( in_desiredType ) ) 
		{
			return Maybe<GameObject>.None();
		}

		int index = m_birdTypes.FindIndex( delegate(BirdTypes.Birds element) 
		{ 
			return element == in_desiredType; 
		} );

		GameObject.Destroy( in_currentBird );
        GameObject newBird = CreateNewBird(in_desiredType);

		m_birdTypes.RemoveAt( index );

		// The outgoing bird's type is read back from its name, which CreateNewBird set to the type
		// string, and put into the freed slot. For example, queue [A, B, C] with X loaded and B
		// desired becomes [A, X, C].
		BirdTypes.Birds type = BirdTypes.GetBirdTypeFromString( in_currentBird.name );

		m_birdTypes.Insert( index, type );

		return Maybe<GameObject>.Some( newBird );
	}

    GameObject CreateNewBird(BirdTypes.Birds in_type)
    {
        GameObject prefabToLoad = AssetBundleLoaderSystem.LoadResource<GameObject>(k_resourcesPath + BirdTypes.GetBirdTypeAsString(in_type), ".prefab");
        GameObject obj = GameObject.Instantiate(prefabToLoad, k_spawnPoint, Quaternion.identity);
        obj.name = BirdTypes.GetBirdTypeAsString(in_type);
        obj.transform.SetParent(transform);
        return obj;
    }
}
