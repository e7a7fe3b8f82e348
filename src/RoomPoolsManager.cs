/*
 * Room system that sets up its pools manager when the room wakes, using its own transform as the
 * container for the pools, and forwards pool lookups by name to it.
 */
using UnityEngine;

public class RoomPoolsManager : RoomBehaviour, IRoomSystem
{
	[Tooltip("Pools Manager Component")]
	public PoolsManagerComponent m_poolsManagerComponent = new PoolsManagerComponent();

	protected sealed override void OnRoomAwake()
	{
		m_poolsManagerComponent.Init( transform );
	}

	public Maybe<PoolsManagerPool> TryGetPool( string in_key )
	{
		return m_poolsManagerComponent.TryGetPool( in_key );
	}
}
