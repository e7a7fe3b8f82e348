/*
 * Reports one unit of objective progress each time the sibling Collectable fires its collected
 * event, announcing it before notifying.
 */
using UnityEngine;
[RequireComponent(typeof(Collectable))]
public class CollectObjectiveProgressEvent : ObjectiveProgressNotifier
{
	protected sealed override void OnRoomStart()
	{
		Collectable collectable = base.GetComponent<Collectable>();
		collectable.OnCollected += new Collectable.CollectedDelegate(this.OnCollected);
	}

	private void OnCollected(GameObject in_collected)
	{
		this.WillNotify(1);
		this.Notify(1);
	}
}
