/*
 * Builds the named single-use pools that the rebuilder drop takes toys and crates from. When the
 * room wakes, each initialiser gets its own copy of the empty pool prefab. That copy is parented
 * under this object, named after the initialiser and asked to create m_size items from
 * m_population. TryGetPool then finds pools by that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RebuilderPoolsManager : RoomBehaviour, IRoomSystem
{
	[Serializable]
	public class ToysPoolInitialiser
	{
		[Tooltip("What goes into this pool?")]
		public GameObject[] m_population;

		[Tooltip("How many items are in the pool?")]
		public int m_size;

		[Tooltip("What is the the pool named?")]
		public string m_name;
	}

	private const string k_emptyToyPoolPrefabName = "Pools/EmptyToyPool";

	[Tooltip("The list of SingleUseObjectPool that will generate toys and crates")]
	public ToysPoolInitialiser[] m_toysPoolInitialisers;

	/// <summary>
	/// Filled only in OnRoomAwake, so TryGetPool works only after the room has woken.
	/// </summary>
	private Dictionary<string, SingleUseObjectPool> m_singleUsePools;

	protected sealed override void OnRoomAwake()
	{
		m_singleUsePools = new Dictionary<string, SingleUseObjectPool>();
		PopulateToyPoolsDictionary();
	}

	private void PopulateToyPoolsDictionary()
	{
		m_singleUsePools.Clear();
		GameObject original = AssetBundleLoaderSystem.LoadResource<GameObject>("Pools/EmptyToyPool", ".prefab");
		ToysPoolInitialiser[] toysPoolInitialisers = m_toysPoolInitialisers;
		foreach (ToysPoolInitialiser toysPoolInitialiser in toysPoolInitialisers)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(original);
			gameObject.transform.SetParent(base.transform);
			gameObject.name = toysPoolInitialiser.m_name;
			SingleUseObjectPool component = gameObject.GetComponent<SingleUseObjectPool>();
			component.RequestPoolCreation(toysPoolInitialiser.m_size, toysPoolInitialiser.m_population);
			// A repeated name is logged and kept out of the lookup, although its pool object has
			// already been created. The first pool with that name is the one returned.
			if (!m_singleUsePools.ContainsKey(toysPoolInitialiser.m_name))
			{
				m_singleUsePools.Add(toysPoolInitialiser.m_name, component);
			}
			else
			{
				LogUtils.ErrorLog(string.Format("{0}::PopulateToyPoolsDictionary: a pool with the same name already exists ({1}", GetType(), toysPoolInitialiser.m_name));
			}
		}
	}

	public Maybe<SingleUseObjectPool> TryGetPool(string in_poolName)
	{
		return DictionaryUtils.TryGetValue(m_singleUsePools, in_poolName);
	}
}
