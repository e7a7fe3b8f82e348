using System;
using UnityEngine;

[RequireComponent(typeof(HealthController))]
public class RegenerateHealthResponder : DeferredResponse, IHealthResponder
{
	private const float k_deadPercentage = 0f;
	[Tooltip("Delay time in seconds before item regenerates")]
	public float m_regenTime;

	private HealthController m_healthController = null;

	private bool m_regenTimerInProgress = false;

	private float m_regenTimeRemaining = 0.0f;

	//events
	public event Action OnRegenerationStarted = delegate() { }; // start sound, animation
	public event Action OnRegenerationCompleted = delegate() { }; // stop sound, animation

	private bool m_paused = false;

	protected override sealed void OnDeferredAwake ()
	{
		// RequireComponent ensures this lookup finds a controller.
		m_healthController = GetComponent<HealthController>();
	}

	// Documentation in base.
	public override void InitDeferredResponse()
	{
		SetAffectedRules(DeferredResponse.AffectedBy.TIME, true);
		SetAffectedRules(DeferredResponse.AffectedBy.STICKY, false);
	}

	// Documentation in base.
	protected sealed override void OnDeferredDestroy()
	{
		OnRegenerationCompleted = null;
		OnRegenerationStarted = null;
	}

	// Documentation in interface.
	public void OnHealthIncreased(float in_healthPercentage)
	{
		// when health is restored, signal that regeneration has completed
		m_deferredActions.Enqueue(
			delegate()
			{
				// Only full health counts, so partial heals don't signal completion.
				if (in_healthPercentage >= 100f)
				{
					OnRegenerationCompleted();
				}
			}
		);
	}

	// Documentation in interface.
	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{

		m_deferredActions.Enqueue(
			delegate()
			{
				if (in_healthPercentage <= k_deadPercentage && !m_regenTimerInProgress)
				{
					// Guards against later zero-health hits restarting the countdown before the
					// restore is requested.
					m_regenTimerInProgress = true;
					OnRegenerationStarted();
					m_regenTimeRemaining = m_regenTime;
				}
			}
		);
	}

	public void SetPaused(bool in_paused)
	{
		m_paused = in_paused;
	}

	protected override sealed void OnDeferredUpdate()
	{
		// if we are in the process of regenerating our health, continue the timer
		if(m_regenTimerInProgress)
		{
			// Time still counts down while paused, and pausing only holds back the restore. After
			// a long pause the restore fires on the first unpaused update.
			m_regenTimeRemaining -= Time.getDeltaTime(Time.Channel.GAME);
			// it's rare, but at times the m_reGenTimeRemaining would flash below zero, even with the !m_paused check.
			// added the below extra logic to avoid this.
			if(!m_paused && m_regenTimeRemaining <= 0.0f)
			{
				m_regenTimeRemaining = 0.0f;
				// if the regenerate timer is complete, restore our health if we are not paused and clear out the regeneration timer.
				m_healthController.RequestHealthRestore();
				// Cleared so the next death starts a fresh countdown.
				m_regenTimerInProgress = false;
			}
		}
	}

}
