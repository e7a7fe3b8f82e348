/*
 * Animates a Projector decal along a timeline that StartScalingAnimation sets up. It waits an
 * initial delay, grows the projector's orthographic size from a start scale to an end scale, holds
 * it, then fades the "_Opacity" of a per-instance material down to zero. OnRoomUpdate adds delta
 * time from the chosen channel on each room update. Once elapsed time passes the end of the fade,
 * it releases or destroys the parent object and disables itself. StartScalingAnimation must run
 * first, because it caches the projector and enables the component.
 */
using UnityEngine;

[RequireComponent(typeof(Projector))]
public class ProjectorAnimator : RoomBehaviour
{
	[Tooltip("Type of time we use for updating (default unscaled)")]
	public Time.Channel m_timeChannel = Time.Channel.GAME_UNSCALED;

	Projector m_decalProjector;

	float m_animationProgress;

	float m_startScale;
	float m_endScale;
	float m_appearTime;
	float m_idleTime;
	float m_startDisappearTime;
	float m_endDisappearTime;

	public void StartScalingAnimation(float in_startScale, float in_endScale,
		float in_appearDuration, float in_initialDelay, float in_idleDuration, float in_disappearDuration)
	{
		if (m_decalProjector == null)
		{
			m_decalProjector = GetComponent<Projector>();
		}
		enabled = true;

		m_decalProjector.orthographicSize = in_startScale;
		m_startScale = in_startScale;
		m_endScale = in_endScale;
		// The marks are absolute times from the call, each built on the last. For example, delay
		// 0.5, appear 1, idle 2 and disappear 0.5 give 0.5, 1.5, 3.5 and 4.0.
		m_appearTime = in_initialDelay;
		m_idleTime = m_appearTime + in_appearDuration;
		m_startDisappearTime = m_idleTime + in_idleDuration;
		m_endDisappearTime = m_startDisappearTime + in_disappearDuration;

		m_animationProgress = 0.0f;

		// Unique material as each projector needs to animate independently
		m_decalProjector.material = Instantiate(m_decalProjector.material);
		m_decalProjector.material.SetFloat("_Opacity", 1.0f);

		transform.Rotate(Vector3.up, Random.Range(0,360.0f), Space.World);
	}

	protected sealed override void OnRoomUpdate()
	{
		// The end check runs before delta time is added, so the frame that reaches opacity zero is
		// still shown. The release happens on the next update, and it acts on the parent object,
		// not this one.
		if (m_animationProgress > m_endDisappearTime)
		{
			GameObjectUtils.ReleasePooledObjectOrDestory(transform.parent.gameObject);
			enabled = false;
			return;
		}

		m_animationProgress += Time.getDeltaTime(m_timeChannel);

		if (m_animationProgress > m_startDisappearTime)
		{
			float disappearDuration     = m_endDisappearTime - m_startDisappearTime;
			// Min caps the fraction at 1 once progress overshoots, so opacity stops at zero. A
			// zero disappear duration gives an infinite quotient, which caps to 1 and hides the
			// decal at once.
			float disappearingTime      = Mathf.Min ((m_animationProgress - m_startDisappearTime) / disappearDuration, 1.0f);
			m_decalProjector.material.SetFloat("_Opacity", 1.0f - disappearingTime);
		}
		else if (m_animationProgress > m_idleTime)
		{
			m_decalProjector.orthographicSize = m_endScale;
			m_decalProjector.material.SetFloat("_Opacity", 1.0f);
		}
		else if (m_animationProgress > m_appearTime)
		{
			float idleDuration          = m_idleTime - m_appearTime;
			// Here idleDuration is really the appear span. For example, with marks 0.5 and 1.5,
			// progress 1.0 gives 0.5, which puts the size halfway between the start and end
			// scales.
			float appearingTime         = Mathf.Min ((m_animationProgress - m_appearTime) / idleDuration, 1.0f);
			m_decalProjector.orthographicSize = Mathf.Lerp(m_startScale, m_endScale, appearingTime);
		}
	}
}
