/*
 * Samples a camera path baked into the "Rail" animation: the Animator jumps to a normalised time,
 * is frozen and forced to evaluate, then the child camera node's world position is read. Awake
 * must run first to find the Animator and the node.
 */
using UnityEngine;
using System.Collections.Generic;
using Anim = UnityEngine.Animation;
[RequireComponent (typeof (Animator))]
public class CameraRail : MonoBehaviour 
{
	const string k_AnimationName       = "Rail";
	const string k_NodePath            = "CameraNode/CameraNodeAxisAdjusted";

	Animator          m_transitionAnimator;
	Transform	      m_cameraNodeTransform;
	RailInfo[]        railResults;


	void Awake( )
	{
		m_transitionAnimator = GetComponent<Animator>();
		m_cameraNodeTransform = transform.FindChild(k_NodePath);
	}

	/// <summary>
	/// A linear scan; on equal distances the earlier entry wins, and a null or empty array gives a
	/// default RailInfo.
	/// </summary>
	public static RailInfo FindClosestPointOnRail( RailInfo[] inputArray, Vector3 in_position)
	{
		if (inputArray == null || inputArray.Length == 0)
		{
			return new RailInfo();
		}
		float minDistance = float.MaxValue;
		int shortestIndex = 0;
		for (int i = 0, count = inputArray.Length; i < count; i++) 
		{
			float tempDist = Vector3.Distance(in_position, inputArray[i].m_position);
			
			if ( tempDist < minDistance )
			{
				shortestIndex = i;
				minDistance = tempDist;
			}
		}
		return inputArray[shortestIndex];
	}

	public RailInfo[] GetPointsOnRail()
	{
		List<RailInfo> railResults = new List<RailInfo>();
		const float k_distanceInterval	= 0.1f;
		for (float normalizedTime = 0.0f; normalizedTime <= 1.0f; normalizedTime += k_distanceInterval)
		{
			m_transitionAnimator.Play(k_AnimationName, -1, normalizedTime);
			// Zero speed keeps the forced update from advancing past the requested time, so the
			// node pose matches normalizedTime.
			m_transitionAnimator.speed = 0.0f;
			m_transitionAnimator.Update(Time.getDeltaTime(Time.Channel.GAME_UNSCALED));
			RailInfo newInfo = new RailInfo();
			newInfo.m_normalisedValue = normalizedTime;
			newInfo.m_position = m_cameraNodeTransform.position;
			railResults.Add(newInfo);
		}
		
	
		return railResults.ToArray();
	}

	public Transform GetCameraTransformAtNormalisedTime(float in_animationTimeNormalised)
	{
		m_transitionAnimator.Play(k_AnimationName, -1, in_animationTimeNormalised);
		m_transitionAnimator.speed = 0.0f;
		m_transitionAnimator.Update(0.01f);
		// Returns the live node Transform, not a snapshot, so a later sample moves what the caller
		// holds.
		return m_cameraNodeTransform;
	}
}
