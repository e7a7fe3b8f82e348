/*
 * Lets any incoming object complete a rampage objective, and removes itself at room awake when its
 * object has no ObjectiveProgressNotifier.
 */
using System;
using UnityEngine;

public class RampageFinalObjectiveOrigin : FinalObjectiveOrigin
{
	protected sealed override void OnRoomAwake()
	{
		ObjectiveProgressNotifier component = base.GetComponent<ObjectiveProgressNotifier>();
		if (component == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
	}

	public override bool IsIncomingObjectQualifiedToCompleteObjective(GameObject in_object)
	{
		return true;
	}

	public override ObjectiveUtils.ObjectiveTypes GetObjectiveType()
	{
		return ObjectiveUtils.ObjectiveTypes.RAMPAGE;
	}
}
