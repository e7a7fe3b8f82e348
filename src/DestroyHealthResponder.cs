/*
 * Destroys or returns its game object to a pool once health falls to zero or below. Each health
 * decrease queues a deferred check. The first check that qualifies sets a guard flag, raises the
 * trigger event, logs an analytics record with the object's name, and schedules the release after
 * the configured delay. Room start and pool start clear the flag, so a reused object can be
 * destroyed again.
 */
using System;
using UnityEngine;

public class DestroyHealthResponder : DeferredResponse, IHealthResponder
{
	private const float k_deadPercentage = 0f;
	private bool m_destructionInProgress = false;
	private float m_destructionDelaySeconds = 0.001f;
	
	public event Action OnDelayedDestructionTriggeredEvent;

	// Documentation in base.
	protected sealed override void OnRoomStart()
	{
		m_destructionInProgress = false;
	}
	
	private void OnPoolStart()
	{
		m_destructionInProgress = false;
	}

	// Documentation in base.
	public override void InitDeferredResponse()
	{
		SetAffectedRules(DeferredResponse.AffectedBy.TIME, true);
		SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
	}
	
	public void SetDestructionDelay(float in_destructionDelaySeconds)
	{
		m_destructionDelaySeconds = in_destructionDelaySeconds;
	}

	// Documentation in interface.
	public void OnHealthIncreased(float in_healthPercentage)
	{
		// ... do nothing
	}

	// Documentation in interface.
	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{

		m_deferredActions.Enqueue(
			delegate() {
				
				// if the object should be destroyed...
				if (in_healthPercentage <= k_deadPercentage && !m_destructionInProgress)
				{
					// The flag is set before the event and the scheduling, so later queued
					// decreases while the delay runs do not repeat the destruction.
					m_destructionInProgress = true;
					if (OnDelayedDestructionTriggeredEvent != null)
						OnDelayedDestructionTriggeredEvent();

					AppSingleton<AnalyticsEventSystem>.GetInstance ().CreateData (AnalyticMicroEvents.DESTROYED, 
						new string[] {this.name});

					StartCoroutine(CoroutineUtils.Schedule(m_destructionDelaySeconds, delegate() {
						GameObjectUtils.ReleasePooledObjectOrDestory(gameObject, 0f);
					}));
				}
			}
		);
	}
}
