/*
 * Subscribes to the sibling Goal's OnGoal event and reports one unit of objective progress for
 * each goal scored.
 */
using UnityEngine;

[RequireComponent(typeof(Goal))]
public class GoalObjectiveEvent : ObjectiveProgressNotifier
{
	private Goal m_goal;

	protected sealed override void OnRoomStart()
	{
		this.m_goal = base.GetComponent<Goal>();
		this.m_goal.OnGoal += new Goal.GoalDelegate(this.OnGoal);
	}

	private void OnGoal()
	{
		this.WillNotify(1);
		this.Notify(1);
	}
}
