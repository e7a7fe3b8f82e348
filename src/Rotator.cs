/*
 * Rotates a transform about an axis relative to its starting local rotation. It either adds speed
 * times delta time each update or tweens the angle with DOTween. It can swing between two limits,
 * reversing and optionally pausing at each end, and can pause for set times or at multiples of a
 * pause angle. The owner calls RotatorStart, then InitiateTweenBasedRotation, then RotatorUpdate
 * every frame, which applies the angle.
 */
using DG.Tweening;
using System;
using UnityEngine;

[System.Serializable]
public class Rotator
{
	/// <summary>
	/// The angle stays within plus or minus 720 degrees, for example 725 becomes 5. Because 720 is
	/// a multiple of 360, wrapping never changes the visible orientation.
	/// </summary>
	private const float k_rotationWrapValue = 720f;

	public float m_rotateSpeed = 30.0f;
	public Vector3 m_rotateAxis = Vector3.up;
	public Time.Channel m_timeChannel = Time.Channel.GAME;
	public RotationDirection m_rotationDirection = RotationDirection.LEFT;
	public bool m_swings = false;
	public int m_swingDegreesMin = -30;
	public int m_swingDegreesMax = 30;
	public bool m_pauses = false;
	public PauseType m_pauseBehaviour = PauseType.TIME_BASED;
	public PausedState m_pauseState = PausedState.UNPAUSED;
	public float m_movingTime = 0.0f;
	public float m_pauseAngle = 0.0f;
	public float m_pauseAngleOffset = 0.0f;
	public float m_pausedTime = 0.0f;
	public bool m_pausesOnChangeOfDirection = false;
	public bool m_ease = false;
	public Ease m_easeType = Ease.Linear;

	private float m_rotation = 0.0f;
	private Quaternion m_startRotationQuaternion;
	private float m_pauseTimer;
	private float m_modifiedRotarySpeed;
	private bool m_tweenBased;
	private Tweener m_tween;

	private Transform m_transform;

	public void RotatorStart(Transform in_transform)
	{
		m_transform = in_transform;
		m_startRotationQuaternion = m_transform.localRotation;
		ClampInitialSwingRotation();
		if(m_tween != null)
		{
			m_tween.Kill();
		}
		ClampInitialRotationSpeed();
		m_rotation = 0.0f;
		m_pauseTimer = 0.0f;
	}

	public void InitiateTweenBasedRotation()
	{
		m_tweenBased = ShouldBeTweenBased();
		StartRotationTween();
	}

	public void RotatorUpdate()
	{
		UpdatePausing();
		if ((!m_pausesOnChangeOfDirection && !m_pauses) || m_pauseState != PausedState.PAUSED)
		{
			UpdateRotation();
			UpdateDirection();
		}
	}

	private void ClampInitialSwingRotation()
	{
		if (m_swings)
		{
			m_rotation = Mathf.Clamp(m_rotation, m_swingDegreesMin, m_swingDegreesMax);
		}
	}

	private void ClampInitialRotationSpeed()
	{
		// For example, speed 30 with LEFT gives -30 degrees per second; from here on the sign
		// carries the direction.
		m_modifiedRotarySpeed = Mathf.Abs(m_rotateSpeed);
		if (m_rotationDirection == RotationDirection.LEFT)
		{
			m_modifiedRotarySpeed *= -1f;
		}
	}

	private void UpdatePausing()
	{
		if (m_pausesOnChangeOfDirection || m_pauses)
		{
			if (m_pauseState == PausedState.PAUSED)
			{
				// After a long enough pause the rotator resumes and, in tween mode, starts the
				// next tween, because a tween that completes with m_pauses set only marks the
				// state paused.
				if (m_pauseTimer >= m_pausedTime)
				{
					m_pauseTimer = 0f;
					m_pauseState = PausedState.UNPAUSED;
					if (m_tweenBased)
					{
						StartRotationTween();
					}
				}
				m_pauseTimer += Time.getDeltaTime(m_timeChannel);
			}
		}
		if (m_pauses && m_pauseState == PausedState.UNPAUSED && m_pauseBehaviour == PauseType.TIME_BASED)
		{
			// In time-based mode, the rotator moves for m_movingTime seconds and then pauses for
			// m_pausedTime seconds, using the same timer.
			if (m_pauseTimer >= m_movingTime)
			{
				m_pauseTimer = 0f;
				m_pauseState = PausedState.PAUSED;
			}
			m_pauseTimer += Time.getDeltaTime(m_timeChannel);
		}
	}

	private void UpdateRotation()
	{
		if (!m_tweenBased)
		{
			m_rotation += m_modifiedRotarySpeed * Time.getDeltaTime(m_timeChannel);
			m_rotation = m_rotation % k_rotationWrapValue;
		}
		m_transform.localRotation = m_startRotationQuaternion * Quaternion.AngleAxis(m_rotation, m_rotateAxis);
	}

	private void StartRotationTween()
	{
		if (!m_tweenBased)
		{
			return;
		}
		UpdateDirection();
		m_rotation = m_rotation % k_rotationWrapValue;
		// When swinging with no pause angle, the target is the limit in the current direction.
		// Otherwise it is the next multiple of m_pauseAngle in that direction plus the offset. For
		// example, a pause angle of 90 at 100 degrees gives 180 moving positively and 0 moving
		// negatively.
		float targetRotation = (m_swings && m_pauseAngle == 0f) ? (m_modifiedRotarySpeed < 0 ? m_swingDegreesMin : m_swingDegreesMax) : m_pauseAngle * (Mathf.Floor(m_rotation / m_pauseAngle) + (m_modifiedRotarySpeed < 0 ? -1 : 1)) + m_pauseAngleOffset;
		if (m_swings)
		{
			targetRotation = Mathf.Clamp(targetRotation, m_swingDegreesMin, m_swingDegreesMax);
		}
		float rotationDelta = m_rotation - targetRotation;
		// A step longer than one pause angle is cut to its excess. For example, at 100 with offset
		// 30 the target 210 gives a delta of -110, trimmed to -20, so the tween goes to 120.
		if (Mathf.Abs(rotationDelta) > m_pauseAngle)
		{
			float excess = Mathf.Abs(rotationDelta) - m_pauseAngle;
			rotationDelta = (rotationDelta < 0f) ? (excess * -1f) : excess;
			targetRotation = m_rotation - rotationDelta;
		}
		float duration = Mathf.Abs(rotationDelta) / m_rotateSpeed;
		if (m_tween != null)
		{
			m_tween.Kill();
		}
		// The tween runs as an independent update, unaffected by Unity's time scale, unlike the
		// per-frame mode, which reads m_timeChannel. On completion it either marks the rotator
		// paused for UpdatePausing to resume, or starts the next tween at once.
		m_tween = DOTween.To(() => m_rotation, delegate (float rot)
		{
			m_rotation = rot;
		}, targetRotation, duration).SetUpdate(UpdateType.Normal, true).OnComplete(delegate
		{
			if(m_pauses)
			{
				m_pauseState = PausedState.PAUSED;
			}
			else
			{
				StartRotationTween();
			}
		});
		if (m_ease)
		{
			m_tween.SetEase(m_easeType);
			return;
		}
		m_tween.SetEase(Ease.Linear);
	}	

	private void UpdateDirection()
	{
		if (m_swings)
		{
			if (m_rotationDirection == RotationDirection.LEFT)
			{
				if (m_rotation <= (float)m_swingDegreesMin)
				{
					m_rotationDirection = RotationDirection.RIGHT;
					m_modifiedRotarySpeed *= -1f;
					if (m_pausesOnChangeOfDirection)
					{
						m_pauseState = PausedState.PAUSED;
					}
				}
			}
			else if ((m_rotationDirection == RotationDirection.RIGHT) && (m_rotation >= (float)m_swingDegreesMax))
			{
				m_rotationDirection = RotationDirection.LEFT;
				m_modifiedRotarySpeed *= -1f;
				if (m_pausesOnChangeOfDirection)
				{
					m_pauseState = PausedState.PAUSED;
				}
			}
		}
	}

	public bool ShouldBeTweenBased()
	{
		return (((m_pauses || m_swings) && (m_ease && m_easeType != Ease.Linear && m_easeType != Ease.Unset)) || (m_pauses && m_pauseBehaviour == PauseType.ANGLE_BASED));
	}

	public void SetRotationSpeed(float in_speed)
	{
		m_rotateSpeed = in_speed;
		// Keeps the current direction: at -30, setting 50 gives -50.
		m_modifiedRotarySpeed = Mathf.Abs(m_rotateSpeed) * Mathf.Sign(m_modifiedRotarySpeed);
	}

	public enum RotationDirection
	{
		LEFT,
		RIGHT
	}

	public enum PausedState
	{
		PAUSED,
		UNPAUSED
	}

	public enum PauseType
	{
		TIME_BASED,
		ANGLE_BASED
	}
}
