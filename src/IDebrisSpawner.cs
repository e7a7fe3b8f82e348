/*
 * Spawn takes a health value and returns the spawned GameObjects as an array.
 */
using UnityEngine;

public interface IDebrisSpawner
{
	GameObject[] Spawn( float in_health );
}
