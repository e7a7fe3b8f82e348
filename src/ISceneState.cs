/*
 * Scene state with Update and FixedUpdate, plus internal hooks for activation, updates and
 * deactivation.
 */
using UnityEngine;

public interface ISceneState
{
	void Update();
	void FixedUpdate();

	void OnActiveInternal();
	void OnUpdateInternal();
	void OnFixedUpdateInternal();
	void OnInactiveInternal();
}
