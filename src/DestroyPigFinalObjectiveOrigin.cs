/*
 * Lets a pig's destroy objective be completed only while the pig's stored health equals exactly 1.
 * A missing HealthStorage is logged, and the component removes itself when no
 * ObjectiveProgressNotifier is present.
 */
using System;
using UnityEngine;

public class DestroyPigFinalObjectiveOrigin : FinalObjectiveOrigin
{
	private HealthStorage m_healthStorage;

	protected sealed override void OnRoomAwake()
	{
		this.m_healthStorage = base.GetComponent<HealthStorage>();
		if (this.m_healthStorage == null)
		{
			LogUtils.WarningLog(string.Format("{0}::Awake - Could not find pig Health Storage on {1}", base.GetType(), base.gameObject.name));
		}
		ObjectiveProgressNotifier component = base.GetComponent<ObjectiveProgressNotifier>();
		if (component == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
	}

	public override bool IsIncomingObjectQualifiedToCompleteObjective(GameObject in_object)
	{
		// This is an exact float comparison, so a health of 0.99 does not qualify.
		return this.m_healthStorage.GetHealth() == 1f;
	}

	public override ObjectiveUtils.ObjectiveTypes GetObjectiveType()
	{
		return ObjectiveUtils.ObjectiveTypes.DESTROY;
	}
}
