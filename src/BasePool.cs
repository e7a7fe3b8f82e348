/*
 * Abstract pool that pre-instantiates prefab copies and hands them out by activating and
 * positioning them. CreatePool must run first: for each slot it picks a random prefab, records the
 * instance in m_pool and pushes it onto m_freeObjects. Subclasses choose which instance to reuse
 * through FindFreeItem. GetPooledObject then sets the instance up and sends OnPoolStart, while
 * ReturnToPool sends OnPoolRelease, parks it at the idle position and pushes it back on the free
 * stack. Every tracked instance is destroyed along with the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BasePool : MonoBehaviour
{
	/// <summary>
	/// Inactive instances are parked at this position by PooledGameObject.Reset.
	/// </summary>
	readonly Vector3 m_idlePosition = new Vector3(100, 0, 0);

	protected List<PooledGameObject> m_pool = new List<PooledGameObject>();
	protected Stack<PooledGameObject> m_freeObjects = new Stack<PooledGameObject>();
	protected Queue<PooledGameObject> m_usedObjects = new Queue<PooledGameObject>();

	GameObject[] m_prefabs = new GameObject[]{};

	const string k_poolStartMethod = "OnPoolStart";
	const string k_poolReleaseMethod = "OnPoolRelease";

	private void OnDestroy()
	{
		for(int x = 0; x < m_pool.Count; ++x)
		{
			// Unity's overloaded null check also skips instances already destroyed elsewhere.
			if(m_pool[x] != null)
			{
				Destroy(m_pool[x].gameObject);
			}
		}
		m_pool.Clear();
	}

	protected void CreatePool(int in_poolSize, GameObject[] in_prefabs)
	{
		m_prefabs = in_prefabs;
		m_pool = new List<PooledGameObject>(in_poolSize);
		m_freeObjects = new Stack<PooledGameObject>(in_poolSize);
		m_usedObjects = new Queue<PooledGameObject>(in_poolSize);
		FillPool(in_poolSize);
	}

	protected virtual void FillPool(int in_poolSize)
	{
		for(int i = 0; i < in_poolSize; ++i)
		{
			PooledGameObject newItem = CreateItem(i);
			m_pool.Add(newItem);
			m_freeObjects.Push(newItem);
		}
	}

	protected PooledGameObject CreateItem(int in_index)
	{
		// Random.Range with ints excludes the upper bound, so any prefab can be picked; an empty
		// prefab array throws here.
		GameObject newItem = Instantiate(m_prefabs[Random.Range(0, m_prefabs.Length)]);
		PooledGameObject pooledItem = newItem.GetComponent<PooledGameObject>();
		if(pooledItem == null) { pooledItem = newItem.AddComponent<PooledGameObject>(); }

		pooledItem.Init(this, in_index, m_idlePosition);
		return pooledItem;
	}

	public Maybe<PooledGameObject> GetPooledObject(string in_name, Vector3 in_position, Vector3 in_rotation, Vector3 in_scale)
	{
		Maybe<PooledGameObject> mNewItem = FindFreeItem();
		if (mNewItem.HasValue())
		{
			PooledGameObject pooledItem = mNewItem.GetValue ();
			pooledItem.gameObject.SetActive (true);
			pooledItem.name = in_name;
			pooledItem.transform.localScale = in_scale;
			pooledItem.transform.eulerAngles = in_rotation;
			pooledItem.transform.position = in_position;
			pooledItem.SendMessage (k_poolStartMethod, SendMessageOptions.DontRequireReceiver);
		}
		return mNewItem;
	}

	public virtual void ReturnToPool(PooledGameObject in_itemToReturn)
	{
		in_itemToReturn.SendMessage (k_poolReleaseMethod, SendMessageOptions.DontRequireReceiver );
		in_itemToReturn.Reset(m_idlePosition);
		m_freeObjects.Push(in_itemToReturn);
	}

	protected abstract Maybe<PooledGameObject> FindFreeItem();
}
