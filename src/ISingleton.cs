/*
 * Singleton lifecycle contract exposing the Awake and OnDestroy hooks.
 */
using UnityEngine;

public interface ISingleton
{
	void Awake();
	void OnDestroy();
}
