/*
 * Drives the Animator's look-at IK so the bird turns toward a chosen transform while its room is
 * active. LookAtTarget sets the target at full weight, and OnAnimatorIK applies it each IK pass.
 * CancelIK fades the shared m_ikWeight to zero through DoFade before clearing the target.
 * SetLookAtWeight picks how the weight spreads across body, head and eyes.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BirdIKController : RoomBehaviour
{
	public enum LookAtWeightSet
	{
		EYES_ONLY = 0,
		HEAD_AND_EYES = 1,
		FULL_LOOK = 2,
		COUNT = 3
	}

	private const float k_maxLookAngleDegrees = 125f;

	private const float k_lookHeight = 0.75f;

	private const float k_ikFadeTime = 0.75f;

	private Animator m_animator;

	private Transform m_target;

	private Coroutine m_fadeCoroutine;

	private readonly Vector3 m_lookOffset = new Vector3(0f, 0.75f, 0f);

	/// <summary>
	/// Offsets are added to the bird's position without its rotation, so they are fixed world-space
	/// points at a horizontal radius of 5.
	/// </summary>
	private readonly Vector3 m_maxLookOffsetFirstArc = new Vector3(Mathf.Cos(2.1816616f) * 5f, 0.75f, Mathf.Sin(2.1816616f) * 5f);

	private readonly Vector3 m_maxLookOffsetLastArc = new Vector3(Mathf.Cos(4.101524f) * 5f, 0.75f, Mathf.Sin(4.101524f) * 5f);

	/// <summary>
	/// Defaults match the FULL_LOOK preset.
	/// </summary>
	private float m_bodyWeight = 0.3f;

	private float m_headWeight = 0.5f;

	private float m_eyesWeight = 1f;

	private float m_totalWeight = 1f;

	private float m_clampWeight = 1f;

	/// <summary>
	/// Scales every look-at weight; only DoFade and LookAtTarget change it.
	/// </summary>
	private float m_ikWeight = 1f;

	public Coroutine FadeCoroutine
	{
		get
		{
			return m_fadeCoroutine;
		}
		set
		{
			m_fadeCoroutine = value;
		}
	}

	protected sealed override void OnRoomStart()
	{
		m_animator = GetComponent<Animator>();
	}

	private void OnAnimatorIK(int in_layerMask)
	{
		// m_animator is set in OnRoomStart, and this pass skips entirely while there is no target.
		if (SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex) && !(m_target == null))
		{
			Vector3 forward = base.transform.forward;
			forward.y = 0f;
			Vector3 toTarget = m_target.position - base.transform.position;
			toTarget.y = 0f;
			// Acos gives the flat angle between facing and target, from 0 to 180 degrees.
			float angleToTarget = Mathf.Acos(Vector3.Dot(forward.normalized, toTarget.normalized)) * 57.29578f;
			if (Vector3.Cross(forward, toTarget).y > 0f)
			{
				// The cross product's sign marks the side, so a 90 degree target on that side
				// becomes 270 and is then folded back to 90 below with isOnLastArc set.
				angleToTarget = 360f - angleToTarget;
			}
			bool isOnLastArc = false;
			if (angleToTarget > 180f)
			{
				angleToTarget = 360f - angleToTarget;
				isOnLastArc = true;
			}
			if (angleToTarget <= 125f)
			{
				m_animator.SetLookAtPosition(m_target.position + m_lookOffset);
				m_animator.SetLookAtWeight(m_ikWeight * m_totalWeight, m_ikWeight * m_bodyWeight, m_ikWeight * m_headWeight, m_ikWeight * m_eyesWeight, m_ikWeight * m_clampWeight);
			}
			else
			{
				// Past the limit the bird looks at the fixed edge point on the target's side.
				m_animator.SetLookAtPosition(base.transform.position + (isOnLastArc ? m_maxLookOffsetLastArc : m_maxLookOffsetFirstArc));
				m_animator.SetLookAtWeight(m_ikWeight * m_totalWeight, m_ikWeight * m_bodyWeight, m_ikWeight * m_headWeight, m_ikWeight * m_eyesWeight, m_ikWeight * m_clampWeight);
			}
		}
	}

	public void LookAtTarget(Transform in_target)
	{
		if (in_target == null)
		{
			LogUtils.WarningLog(string.Concat(GetType(), "::LookAtTarget in_target is null"));
		}
		if (FadeCoroutine != null)
		{
			StopCoroutine(FadeCoroutine);
		}
		// Stopping the fade first keeps a running fade from lowering the weight again or clearing
		// the new target when it finishes.
		m_ikWeight = 1f;
		m_target = in_target;
	}

	public void CancelIK()
	{
		FadeCoroutine = StartCoroutine(DoFade(0f, 0.75f, delegate
		{
			m_target = null;
		}));
	}

	private IEnumerator DoFade(float in_target, float in_fadeTime, Action in_completionDelegate = null)
	{
		while (m_ikWeight != in_target)
		{
			float remainingGap = in_target - m_ikWeight;
			// Each frame moves the weight by unscaled delta time over fade time, capped at the
			// remaining gap; at 60 fps over 0.75 s a step is about 0.022, so a full fade takes
			// about 45 frames.
			float step = Mathf.Min(Time.getDeltaTime(Time.Channel.GAME_UNSCALED) / in_fadeTime, Mathf.Abs(remainingGap));
			step *= ((remainingGap > 0f) ? 1f : (-1f));
			m_ikWeight += step;
			yield return null;
		}
		m_ikWeight = in_target;
		if (in_completionDelegate != null)
		{
			in_completionDelegate();
		}
		FadeCoroutine = null;
	}

	public void SetLookAtWeight(LookAtWeightSet in_weights)
	{
		// COUNT and any other value leave all weights unchanged.
		switch (in_weights)
		{
		case LookAtWeightSet.EYES_ONLY:
			m_bodyWeight = 0f;
			m_headWeight = 0f;
			m_eyesWeight = 1f;
			m_totalWeight = 1f;
			m_clampWeight = 1f;
			break;
		case LookAtWeightSet.HEAD_AND_EYES:
			m_bodyWeight = 0f;
			m_headWeight = 0.5f;
			m_eyesWeight = 1f;
			m_totalWeight = 1f;
			m_clampWeight = 1f;
			break;
		case LookAtWeightSet.FULL_LOOK:
			m_bodyWeight = 0.3f;
			m_headWeight = 0.5f;
			m_eyesWeight = 1f;
			m_totalWeight = 1f;
			m_clampWeight = 1f;
			break;
		}
	}
}
