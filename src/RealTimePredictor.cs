using System;
using UnityEngine;

/// <summary>
/// Predicts, every room update and on request, where the travelling object (the traveller this
/// sits on or under) will go from where it is now, into this object's AimLine. A target type makes
/// the line end as TARGET at the first object carrying that component.
/// </summary>
[RequireComponent(typeof(AimLine))]
public class RealTimePredictor : RoomBehaviour
{
	private AimLine m_aimLine;
	private GameObject m_travellingObject;
	private AimLineGenerator.ExtentParameters m_extents = new AimLineGenerator.ExtentParameters();
	private Type m_targetType;

	protected sealed override void OnRoomUpdate()
	{
		Predict();
	}

	public AimLine GetAimLine()
	{
		if (m_aimLine == null)
		{
			m_aimLine = GetComponent<AimLine>();
		}
		return m_aimLine;
	}

	public GameObject GetTravellingObject()
	{
		if (m_travellingObject == null)
		{
			AimLineTraveller traveller = GetComponentInParent<AimLineTraveller>();
			m_travellingObject = traveller != null ? traveller.gameObject : gameObject;
		}
		return m_travellingObject;
	}

	public void SetExtents(AimLineGenerator.ExtentParameters in_extents)
	{
		m_extents = in_extents;
	}

	public void SetTargetType(Type in_targetType)
	{
		m_targetType = in_targetType;
	}

	public void Predict()
	{
		GameObject travellingObject = GetTravellingObject();
		AimLineTraveller traveller = travellingObject.GetComponent<AimLineTraveller>();
		bool airborne = traveller != null && traveller.IsTravelling() && traveller.IsAirborne();

		AimLineGenerator.GenerationParameters parameters = AimLineGenerator.CreateGenerationParametersForObject(travellingObject, AimLineTraveller.GetTravellingVelocity(travellingObject), airborne, m_extents);
		parameters.m_targetType = m_targetType;
		AimLineGenerator.GenerateAimLine(parameters, GetAimLine());
	}
}
