/*
 * Places an action camera for a pair of targets on each update. The line of action runs
 * horizontally from the far target to the near one, and the camera sits a set distance from the
 * near target, rotated off that line by a set angle. Reset must run first, because
 * UpdatePositionAndLookAt reads the targets and settings that Reset stores. Each update picks a
 * look-at point and sight lines from the look-at policy, raises the camera above walls and nearby
 * geometry, and climbs higher if a sight line is blocked. GetPosition and GetLookAt return the
 * results.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionCameraDirector
{
	private ActionCameraTarget m_nearTarget = null;
	private ActionCameraTarget m_farTarget = null;
	private ActionCameraSettings m_settings = new ActionCameraSettings();
	private Vector3 m_lineOfAction = Vector3.zero;
	private Vector3 m_position = Vector3.zero;
	private Vector3 m_lookAt = Vector3.zero;
	/// <summary>
	/// Height from the last update. With RestrictVerticalMovement the camera never drops below it,
	/// and Reset does not change it.
	/// </summary>
	private float m_previousHeight = FinalObjectiveConstants.k_minimumHeight;
	private int m_lineOfActionDirection = 1;
	/// <summary>
	/// Focus points the camera must be able to see from its position; the list is rebuilt on every
	/// update.
	/// </summary>
	private List<Vector3> m_sightLines = new List<Vector3>();

	public void Reset(ActionCameraTarget in_nearTarget, ActionCameraTarget in_farTarget, ActionCameraSettings in_settings)
	{
		m_nearTarget = in_nearTarget;
		m_farTarget = in_farTarget;
		m_settings = in_settings;
		m_position.y = FinalObjectiveConstants.k_minimumHeight;

		m_lineOfAction = in_nearTarget.GetLastKnownPosition() - in_farTarget.GetLastKnownPosition();
		m_lineOfAction.y = 0;
		// The side is fixed here from the starting line of action. Later updates recompute the
		// line but keep this sign, so the camera stays on one side of the targets.
		m_lineOfActionDirection = CalculateDirectionLOA(m_lineOfAction);

		UpdatePositionAndLookAt();
	}

	public void UpdatePositionAndLookAt()
	{
		Vector3 nearTargetRoughPos = m_nearTarget.GetLastKnownPosition();
		Vector3 farTargetRoughPos = m_farTarget.GetLastKnownPosition();
		Vector3 nearTargetPreciseFocusPoint = m_nearTarget.GetFocusPoint();
		Vector3 farTargetPreciseFocusPoint = m_farTarget.GetFocusPoint();
		
		m_sightLines.Clear();

		switch (m_settings.CurrentLookAtPolicy)
		{
		case ActionCameraSettings.LookAtPolicy.LOOK_AT_NEAR:
			m_lookAt = nearTargetPreciseFocusPoint;
			m_sightLines.Add(nearTargetPreciseFocusPoint);
			break;
			
		case ActionCameraSettings.LookAtPolicy.LOOK_AT_MIDPOINT:
			Vector3 targetsLineOfSight = (farTargetPreciseFocusPoint - nearTargetPreciseFocusPoint);
			m_lookAt = nearTargetPreciseFocusPoint + targetsLineOfSight * 0.5f;
			m_sightLines.Add(nearTargetPreciseFocusPoint);
			m_sightLines.Add(farTargetPreciseFocusPoint);
			break;
			
		case ActionCameraSettings.LookAtPolicy.LOOK_AT_FAR:
			m_lookAt = farTargetPreciseFocusPoint;
			m_sightLines.Add(farTargetPreciseFocusPoint);
			break;
		}

		// Rough positions drive placement while precise focus points drive aiming. Setting y to
		// zero keeps the camera offset horizontal.
		m_lineOfAction = nearTargetRoughPos - farTargetRoughPos;
		m_lineOfAction.y = 0;

		m_position = CalculateIdealPosition(nearTargetRoughPos);
		m_position.y = CalculateHeightAtPosition(m_position);
		m_position.y = Mathf.Max(m_position.y, FinalObjectiveConstants.k_minimumHeight);

		if (m_settings.RestrictVerticalMovement)
		{
			m_position.y = Mathf.Max(m_position.y, m_previousHeight);
		}

		if (AreSightLinesObscured(m_position, m_sightLines))
		{
			// When no sampled height shows the first sight line, the camera keeps the unraised
			// position.
			m_position = GetBetterView(m_position, m_sightLines).GetValueOrDefault(m_position);
		}

		m_previousHeight = m_position.y;
	}

	private Vector3 CalculateIdealPosition(Vector3 in_nearTargetPos)
	{
		// Example: near at the origin and far at (0,0,-4) give a line of (0,0,1) and a direction
		// of +1. Rotating that by 45 degrees about up gives (0.707,0,0.707), and a distance of 4
		// puts the camera near (2.83,y,2.83), behind the near target.
		Vector3 dirFromLookAt = Quaternion.AngleAxis(m_settings.AngleFromLOA * m_lineOfActionDirection, Vector3.up) * m_lineOfAction.normalized;
		Vector3 idealPos = in_nearTargetPos + dirFromLookAt * m_settings.DistanceToTarget;
		return idealPos;
	}

	private float CalculateHeightAtPosition(Vector3 in_position)
	{
		float newHeight = in_position.y;
		if (IsPointNearWall(in_position, FinalObjectiveConstants.k_wallProximityThreshold) &&
		    in_position.y < FinalObjectiveConstants.k_camHeightOnWall)
		{
			newHeight = FinalObjectiveConstants.k_camHeightOnWall;
		}

		Collider[] objectsInCameraRadius = Physics.OverlapSphere(in_position, FinalObjectiveConstants.k_colliderRadius);
		for(int i = 0; i < objectsInCameraRadius.Length; i++)
		{
			if (!shouldIgnoreCollider(objectsInCameraRadius[i]))
			{
				// Each solid collider touching the point lifts the camera to that collider's top
				// plus a margin, and the highest one wins.
				float colliderHeight = objectsInCameraRadius[i].bounds.max.y + FinalObjectiveConstants.k_heightAboveObjects;
				if (colliderHeight > newHeight)
				{
					newHeight = colliderHeight;
				}
			}
		}
		return newHeight;
	}

	private Maybe<Vector3> GetBetterView(Vector3 in_viewingPosition, List<Vector3> in_sightLines)
	{
		const float heightDiff = 0.25f;

		float maxHeightDiff = FinalObjectiveConstants.k_maxHeight - in_viewingPosition.y;
		// Example: a start height of 1 and a max of 15 give a difference of 14. That makes 56
		// samples in steps of 0.25, at heights 1, 1.25 and so on up to 14.75. At max height the
		// count is 0 and None is returned.
		int positionsToCheck = Mathf.CeilToInt(maxHeightDiff / heightDiff);
		Vector3 posDifference = Vector3.up * maxHeightDiff;
		Maybe<Vector3> newViewingPosition = Maybe<Vector3>.None();
		int maxVisibleSightLines = 0;
		for (int i = 0; i < positionsToCheck; ++i)
		{
			Vector3 posToCheck = in_viewingPosition + posDifference / positionsToCheck * i;
			if (posToCheck.y > FinalObjectiveConstants.k_maxHeight)
			{
				posToCheck.y = FinalObjectiveConstants.k_maxHeight;
			}

			// The caller only gets here when a line is blocked, so the list is not empty. The
			// first sight line must be clear before any lines are counted. A higher sample
			// replaces the best only when it sees strictly more lines, so ties keep the lower
			// height.
			if (!IsSightLineObscured(posToCheck, in_sightLines[0]))
			{
				int sightLinesVisible = 0;
				for (int j = 0; j < in_sightLines.Count; ++j)
				{
					if (!IsSightLineObscured(posToCheck, in_sightLines[j]))
					{
						++sightLinesVisible;
					}
				}
				if (sightLinesVisible > maxVisibleSightLines)
				{
					newViewingPosition = Maybe<Vector3>.Some(posToCheck);
					maxVisibleSightLines = sightLinesVisible;
					if (sightLinesVisible == in_sightLines.Count)
					{
						// We can see everything that we need to, no need to continue
						break;
					}
				}
			}
		}
		return newViewingPosition;
	}

	// Check whether the point is close to the edge of the current segment's ground, if it is then the camera should be increased in height to frame properly
	private bool IsPointNearWall(Vector3 in_point, float in_proximityThreshold)
	{
		RoomStreamingSystem roomStreamingSystem = SceneSingleton<RoomStreamingSystem>.GetInstance();
		if(!roomStreamingSystem.IsFinishedLoading())
		{
			return false;
		}

		BoxCollider currentSegmentCollider = roomStreamingSystem.GetCurrentSegmentGround();

		// With a threshold of 3 and ground spanning x from 0 to 10, only points with x strictly
		// between 3 and 7 count as inside. Anything else, including points off the ground, counts
		// as near a wall.
		bool isInsideColliderBounds =
			in_point.x > currentSegmentCollider.bounds.min.x + in_proximityThreshold 
			&& in_point.x < currentSegmentCollider.bounds.max.x - in_proximityThreshold
			&& in_point.z > currentSegmentCollider.bounds.min.z + in_proximityThreshold 
			&& in_point.z < currentSegmentCollider.bounds.max.z - in_proximityThreshold;
		
		return !isInsideColliderBounds;
	}

	private bool AreSightLinesObscured(Vector3 in_viewingPosition, List<Vector3> in_sightLines)
	{
		for (int i = 0; i < in_sightLines.Count; ++i)
		{
			if (IsSightLineObscured(in_viewingPosition, in_sightLines[i]))
			{
				return true;
			}
		}

		return false;
	}

	private bool IsSightLineObscured(Vector3 in_viewingPosition, Vector3 in_targetPosition)
	{
		Vector3 difference = (in_targetPosition - in_viewingPosition);
		// Cast from the camera to the target to see if there are any objects in our way
		RaycastHit[] colliders = Physics.RaycastAll(in_viewingPosition, difference.normalized, Mathf.Abs(difference.magnitude));
		if (colliders.Length > 0)
		{
			// Found objects in our way, check if they should be ignored
			for(int i = 0; i < colliders.Length; i++)
			{
				// One hit that is not ignored anywhere along the ray is enough to call the line
				// blocked.
				if (shouldIgnoreCollider(colliders[i].collider))
				{
					continue;
				}
				return true;
			}
		}
		return false;
	}

	private bool shouldIgnoreCollider(Collider in_collider)
	{
		MeshRenderer meshRenderer = in_collider.gameObject.GetComponentInChildren<MeshRenderer>();

		bool isNearTarget = false;
		if(m_nearTarget.HasValidGameobject() && m_nearTarget.GetTransform().gameObject == in_collider.gameObject)
		{
			isNearTarget = true;
		}

		bool isFarTarget = false;
		if(m_farTarget.HasValidGameobject() && m_farTarget.GetTransform().gameObject == in_collider.gameObject)
		{
			isFarTarget = true;
		}

		// Colliders with no MeshRenderer on the object or its children, triggers, and the targets'
		// own objects never block or lift the camera.
		return meshRenderer == null || in_collider.isTrigger || isNearTarget || isFarTarget;
	}

	private int CalculateDirectionLOA(Vector3 in_lineOfAction)
	{
		// We want to know if line of action is to the right or the left of the global x-axis.
		// If we use the dot product, we know if it's to the right or the left, but we don't know which pole is pointing to the direction.
		// For that we must fetch its sign: true if it's pointing to an increasing direction in x-axis, false otherwise.
		float dot = Vector3.Dot(Vector3.right, in_lineOfAction.normalized);
		// Mathf.Sign returns 1 for zero, so a line of action running purely along z counts as +1.
		return (int)Mathf.Sign(dot);
	}

	public Vector3 GetPosition()
	{
		return m_position;
	}

	public Vector3 GetLookAt()
	{
		return m_lookAt;
	}
}
