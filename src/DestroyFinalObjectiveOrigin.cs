/*
 * Lets a destroy objective be completed only by the totem's final hit, and the component removes
 * itself at room awake when no ObjectiveProgressNotifier shares its object.
 */
using System;
using UnityEngine;

public class DestroyFinalObjectiveOrigin : FinalObjectiveOrigin
{
	private TotemPoleController m_totemController;

	protected sealed override void OnRoomAwake()
	{
		ObjectiveProgressNotifier component = base.GetComponent<ObjectiveProgressNotifier>();
		if (component == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this.m_totemController = base.GetComponent<TotemPoleController>();
	}

	public override bool IsIncomingObjectQualifiedToCompleteObjective(GameObject in_object)
	{
		// When no totem controller was found, no incoming object qualifies.
		return this.m_totemController != null && this.m_totemController.IsFinalHit();
	}

	public override ObjectiveUtils.ObjectiveTypes GetObjectiveType()
	{
		return ObjectiveUtils.ObjectiveTypes.DESTROY;
	}
}
