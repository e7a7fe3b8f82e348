/*
 * When a health decrease brings health to zero or below, queues a deferred action that fires a
 * game event named after this object and reports one unit of objective progress.
 */
using UnityEngine;

public class DestroyObjectiveProgressEvent : ObjectiveProgressNotifier, IHealthResponder
{
	public void OnHealthIncreased(float in_healthPercentage)
	{
	}

	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{
		this.m_deferredActions.Enqueue(delegate
		{
			if (in_healthPercentage <= 0f)
			{
				AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DestroyObjectiveDestroyed_" + base.gameObject.name);
				this.WillNotify(1);
				this.Notify(1);
			}
		});
	}
}
