/*
 * Broadcasts an event name synchronously to every handler combined into OnEvent.
 */
using UnityEngine;

public class GameEventSystem : AppSingleton<GameEventSystem> 
{
	public delegate void EventDelegate( string in_event );

	public EventDelegate OnEvent;

	public void TriggerEvent( string in_event )
	{
		if ( OnEvent != null )
		{
			OnEvent( in_event );
		}
	}
}
