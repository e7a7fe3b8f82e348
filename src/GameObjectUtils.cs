using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUtils
{
	/// <summary>
	/// Searches every descendant of in_parent (not in_parent itself), inactive ones included, depth
	/// first, and returns the first one with the exact name.
	/// </summary>
	public static Maybe<GameObject> FindChildByName(this GameObject in_parent, string in_name)
	{
		return FindChild(in_parent.transform, in_name).ToMaybe();
	}

	/// <summary>
	/// Every descendant with the exact name, in depth-first order; None when there are none.
	/// </summary>
	public static Maybe<GameObject[]> FindChildrenByName(this GameObject in_parent, string in_name)
	{
		List<GameObject> found = new List<GameObject>();
		CollectChildren(in_parent.transform, in_name, found);
		return found.Count > 0 ? Maybe<GameObject[]>.Some(found.ToArray()) : Maybe<GameObject[]>.None();
	}

	/// <summary>
	/// The component of type T on the named descendant; None when the child or the component is
	/// missing.
	/// </summary>
	public static Maybe<T> FindComponentFromChildObject<T>(this GameObject in_parent, string in_name) where T : Component
	{
		GameObject child = FindChild(in_parent.transform, in_name);
		if (child == null)
		{
			return Maybe<T>.None();
		}
		return child.GetComponent<T>().ToMaybe();
	}

	/// <summary>
	/// An object taken from a pool (it carries a PooledGameObject) goes back to its pool, after
	/// in_delay seconds when that is above zero; any other object is destroyed after in_delay.
	/// </summary>
	public static void ReleasePooledObjectOrDestory(GameObject in_object, float in_delay = 0f)
	{
		PooledGameObject pooledObject = in_object.GetComponent<PooledGameObject>();
		if (pooledObject == null)
		{
			Object.Destroy(in_object, in_delay);
		}
		else if (in_delay > 0f)
		{
			pooledObject.Invoke("ReturnToPool", in_delay);
		}
		else
		{
			pooledObject.ReturnToPool();
		}
	}

	private static GameObject FindChild(Transform in_parent, string in_name)
	{
		for (int i = 0; i < in_parent.childCount; ++i)
		{
			Transform child = in_parent.GetChild(i);
			if (child.name == in_name)
			{
				return child.gameObject;
			}

			GameObject found = FindChild(child, in_name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private static void CollectChildren(Transform in_parent, string in_name, List<GameObject> inout_found)
	{
		for (int i = 0; i < in_parent.childCount; ++i)
		{
			Transform child = in_parent.GetChild(i);
			if (child.name == in_name)
			{
				inout_found.Add(child.gameObject);
			}
			CollectChildren(child, in_name, inout_found);
		}
	}
}
