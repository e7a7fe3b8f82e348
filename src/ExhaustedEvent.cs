/*
 * Relays exhausted and revived notifications to subscribers, passing this component's GameObject;
 * the empty starting handlers let both events be invoked without null checks.
 */
using UnityEngine;

public class ExhaustedEvent : RoomBehaviour
{
	public event System.Action<GameObject> OnExhausted = new System.Action<GameObject>((GameObject a) => { });
	public event System.Action<GameObject> OnRevived = new System.Action<GameObject>((GameObject a) => { });
    
	public void NotifyExhausted()
	{
		OnExhausted.Invoke(gameObject);
	}

	public void NotifyRevived()
	{
		OnRevived.Invoke(gameObject);
	}
}
