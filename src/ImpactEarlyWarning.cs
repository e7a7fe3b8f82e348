/*
 * Scans the predicted flight path each room update and raises ImpactWarning once when a rebound
 * event lies under the threshold, then raises ImpactWarningEnds when no such event remains. The
 * aim line comes from a RealTimePredictor on the same object, fetched in OnRoomAwake. Events that
 * hit objects outside the brace-for-impact layer mask, cannons, swing poles or the target of the
 * ObjectiveSystem objective pair are ignored.
 */
using UnityEngine;

public class ImpactEarlyWarning : RoomBehaviour
{
	public delegate void ImpactWarningDelegate(float in_time, SimpleCollisionData in_collision);
	public delegate void ImpactWarningEndsDelegate();
	public enum WarningParameter
	{
		TIME,
		DISTANCE,
		TOTAL
	}


	public ImpactWarningDelegate ImpactWarning;
	public ImpactWarningEndsDelegate ImpactWarningEnds;
	/// <summary>
	/// Compared with either node time or node distance, as chosen by m_warningParameter.
	/// </summary>
	public float m_warningThreshold = 0.3f;//Ability always will be able to trigger threshold 0.3 seconds in advance
	public WarningParameter m_warningParameter = WarningParameter.TIME;
	public bool m_allowObservedEvents = false;

	private bool m_warningActive = false;
	
	private RealTimePredictor m_predictor = null;
	private AimLine m_aimLine = null;
	protected override sealed void OnRoomAwake()
	{
		m_predictor = GetComponent<RealTimePredictor>();
		m_aimLine = m_predictor.GetAimLine();
	}

	protected override sealed void OnRoomUpdate()
	{
		bool impactWarning = false;
		int eventCount = m_aimLine.GetEventCount();
		for (int index = 0; index < eventCount; index++)
		{
			if(DoesEventCauseImpact(m_aimLine.GetEventAtIndex(index)))
			{
				AimLine.AimLineEvent aimLineEvent = m_aimLine.GetEventAtIndex(index);
				// Events not yet tied to a path node are skipped.
				if(aimLineEvent.m_nodeIndex < 0)
				{
					//Skip until valid index
					continue;
				}
				AimLine.AimLineNode aimLineNode = m_aimLine.GetNodeAtIndex(aimLineEvent.m_nodeIndex);
				float parameter = 0f;
				switch(m_warningParameter)
				{
					case WarningParameter.DISTANCE	:
						parameter = aimLineNode.m_distance;
						break;

					case WarningParameter.TIME	:
						parameter = aimLineNode.m_time;
						break;

					// TOTAL logs an error and leaves parameter at 0, which is under any positive
					// threshold.
					default:
						LogUtils.ErrorLog(GetType() + "::OnRoomUpdate - proximity has not been set");
						break;
				}

				if(parameter < m_warningThreshold)
				{
					impactWarning = true;
					// Only the first qualifying event of a warning period fires ImpactWarning;
					// later ones only keep the warning active.
					if(!m_warningActive)
					{
						m_warningActive=true;
						if(ImpactWarning != null)
						{
							ImpactWarning(parameter, aimLineEvent.m_collision);
						}
					}
				}
			}
		}

		if(m_warningActive && !impactWarning)
		{
			// The flag is cleared whether or not an end handler exists, so the warning can fire
			// again on a later frame.
			m_warningActive=false;
			if(ImpactWarningEnds != null)
			{
				ImpactWarningEnds();
			}
		}
	}

	private bool DoesEventCauseImpact(AimLine.AimLineEvent in_event)
	{
		// Events without a target skip the object filters and are judged by type alone.
		if(in_event.m_target != null)
		{
			if(!LayerUtils.IsLayerInMask(in_event.m_target.layer, LayerMaskConstants.k_braceForImpactMask))
			{
				return false;
			}

			if(in_event.m_target.GetComponent<Cannon>() != null || in_event.m_target.GetComponent<Swingpole>() != null)
			{
				return false;
			}

			if( AppSingleton<ObjectiveSystem>.GetInstance().GetAttackerObjectivePair() != null && 
			    in_event.m_target.Equals( AppSingleton<ObjectiveSystem>.GetInstance().GetAttackerObjectivePair().m_target ) )
			{
				return false;
			}
		}

		AimLine.AimLineEvent.AimLineEventType eventType = in_event.m_type;
		switch(eventType)
		{
			case AimLine.AimLineEvent.AimLineEventType.REBOUND	:
				// Only rebound events count, and observed ones count only when
				// m_allowObservedEvents is set.
				return !in_event.m_observed || m_allowObservedEvents;
		}
		return false;
	}
}
