using System;
using System.Collections.Generic;

/// <summary>
/// Base for responses that queue their actions and run them only while no rule holds them back:
/// deferred time (the game waits while a rage plays out) and a sticky ball stuck to the object.
/// Subclasses pick their rules in InitDeferredResponse and enqueue onto m_deferredActions.
/// </summary>
public abstract class DeferredResponse : RoomBehaviour
{
	public enum AffectedBy
	{
		TIME,
		STICKY,
		COUNT
	}

	protected Queue<Action> m_deferredActions = new Queue<Action>();

	/// <summary>
	/// True while the queue is held back by a rule; refreshed every room update.
	/// </summary>
	protected bool m_isPausedDeferrel = false;

	private bool[] m_affectedRules = new bool[(int)AffectedBy.COUNT];
	private int[] m_deferCounts = new int[(int)AffectedBy.COUNT];

	public virtual void InitDeferredResponse()
	{
	}

	protected virtual void OnDeferredAwake()
	{
	}

	protected virtual void OnDeferredUpdate()
	{
	}

	protected virtual void OnDeferredDestroy()
	{
	}

	protected void SetAffectedRules(AffectedBy in_rule, bool in_affected = true)
	{
		m_affectedRules[(int)in_rule] = in_affected;
	}

	/// <summary>
	/// Calls are counted, so each Defer needs its own UnDefer.
	/// </summary>
	public void Defer(AffectedBy in_rule)
	{
		m_deferCounts[(int)in_rule]++;
	}

	public void UnDefer(AffectedBy in_rule)
	{
		m_deferCounts[(int)in_rule] = Math.Max(0, m_deferCounts[(int)in_rule] - 1);
	}

	public bool IsReadyForExecution()
	{
		if (m_affectedRules[(int)AffectedBy.STICKY] && m_deferCounts[(int)AffectedBy.STICKY] > 0)
		{
			return false;
		}
		if (m_affectedRules[(int)AffectedBy.TIME])
		{
			if (m_deferCounts[(int)AffectedBy.TIME] > 0)
			{
				return false;
			}
			TimeScaleSystem timeScaleSystem = SceneSingleton<TimeScaleSystem>.GetInstance();
			if (timeScaleSystem != null && timeScaleSystem.IsDeferredTimeEnabled())
			{
				return false;
			}
		}
		return true;
	}

	protected sealed override void OnRoomAwake()
	{
		InitDeferredResponse();
		OnDeferredAwake();
	}

	/// <summary>
	/// Runs the queued actions in order while ready; actions queued by an action wait for the next
	/// update.
	/// </summary>
	protected sealed override void OnRoomUpdate()
	{
		m_isPausedDeferrel = !IsReadyForExecution();
		if (!m_isPausedDeferrel)
		{
			int count = m_deferredActions.Count;
			for (int i = 0; i < count && m_deferredActions.Count > 0; i++)
			{
				m_deferredActions.Dequeue()();
			}
		}
		OnDeferredUpdate();
	}

	protected sealed override void OnObjectDestroy()
	{
		m_deferredActions.Clear();
		OnDeferredDestroy();
	}
}
