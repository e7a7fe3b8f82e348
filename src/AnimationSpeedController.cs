using UnityEngine;

/// <summary>
/// Sets the speed of the Animator on its object: a base speed, optionally scaled by the game's
/// time scale so that slow motion slows the animation too.
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimationSpeedController : MonoBehaviour
{
	private Animator m_animator;
	private float m_baseSpeed = 1f;
	private bool m_timeScaleAffectsAnimation = false;

	void Awake()
	{
		m_animator = GetComponent<Animator>();
	}

	public float GetBaseSpeed()
	{
		return m_baseSpeed;
	}

	public void SetBaseSpeedAndUpdateAnimationSpeed(float in_baseSpeed)
	{
		m_baseSpeed = in_baseSpeed;
		UpdateAnimationSpeed();
	}

	public void SetTimeScaleAffectsAnimation(bool in_affects)
	{
		m_timeScaleAffectsAnimation = in_affects;
		UpdateAnimationSpeed();
	}

	/// <summary>
	/// The time scale can change every frame, so the speed follows it.
	/// </summary>
	void Update()
	{
		if (m_timeScaleAffectsAnimation)
		{
			UpdateAnimationSpeed();
		}
	}

	private void UpdateAnimationSpeed()
	{
		if (m_animator == null)
		{
			m_animator = GetComponent<Animator>();
		}
		float timeScale = 1f;
		if (m_timeScaleAffectsAnimation && SceneSingleton<TimeScaleSystem>.GetInstance() != null)
		{
			timeScale = SceneSingleton<TimeScaleSystem>.GetInstance().GetActiveScale(Time.Channel.GAME);
		}
		m_animator.speed = m_baseSpeed * timeScale;
	}
}
