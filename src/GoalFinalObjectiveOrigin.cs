/*
 * Decides whether a TransformingRollable arriving at a goal would complete the room's objective.
 * It qualifies only when exactly one objective target remains, the goal still has capacity, and
 * the object's rigidbody has a nonzero velocity.
 */
using System;
using UnityEngine;

public class GoalFinalObjectiveOrigin : FinalObjectiveOrigin
{
	private Goal m_goal;

	protected sealed override void OnRoomAwake()
	{
		this.m_goal = base.GetComponent<Goal>();
	}

	public override bool IsIncomingObjectQualifiedToCompleteObjective(GameObject in_object)
	{
		int remainingCapacity = this.m_goal.GetRemainingCapacity();
		int remainingTargets = (int)AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingObjectiveTargets();
		Rigidbody body = in_object.GetComponent<Rigidbody>();
		return remainingTargets == 1 && remainingCapacity > 0 && body.velocity.sqrMagnitude > 0f;
	}

	public override Type GetTriggeringType()
	{
		return typeof(TransformingRollable);
	}

	public override ObjectiveUtils.ObjectiveTypes GetObjectiveType()
	{
		return ObjectiveUtils.ObjectiveTypes.GOAL;
	}
}
