/*
 * Keeps the level-end state open while any registered rule asks to delay it, then switches the
 * scene to ReviewLoseState. Rules are added and removed from outside. Each rule is told when this
 * state becomes active and when it becomes inactive, and every update checks the rules in list
 * order.
 */
using UnityEngine;

public class DelayLevelEndState : SceneState<DelayLevelEndState> 
{
	private System.Collections.Generic.List<DelayLevelEndRule> m_rulesList = new System.Collections.Generic.List<DelayLevelEndRule>();

	protected override void OnActive()
	{
		for(int i=0; i<m_rulesList.Count; ++i)
		{
			m_rulesList[i].OnDelayLevelEndStateActive();
		}
	}

	protected override void OnUpdate()
	{
		bool shouldDelay = false;
		// The loop stops at the first rule that asks for a delay. With no rules registered, the
		// state moves to the review screen on its first update.
		for(int i=0; i<m_rulesList.Count; ++i)
		{
			if(m_rulesList[i].ShouldDelayLevelEnd())
			{
				shouldDelay = true;
				break;
			}
		}

		//if nothing blocks us anymore we should go to review screen.
		if(!shouldDelay)
		{
			SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<ReviewLoseState>.GetInstance());
		}
	}

	protected override void OnInactive()
	{
		for(int i=0; i<m_rulesList.Count; ++i)
		{
			m_rulesList[i].OnDelayLevelEndStateInactive();
		}
	}

	public void AddRule(DelayLevelEndRule in_ruleToAdd)
	{
		m_rulesList.Add(in_ruleToAdd);
	}

	public void RemoveRule(DelayLevelEndRule in_ruleToRemove)
	{
		bool removed = m_rulesList.Remove(in_ruleToRemove);
	}
}
