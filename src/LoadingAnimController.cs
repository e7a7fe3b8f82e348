/*
 * Grows, spins and shrinks a child named LoadingAnim using a small state machine. Activate scales
 * it from zero to a 1.5 overshoot, BOUNCE settles it to 1, and ANIMATING then spins it. Banish
 * shrinks it toward zero, bounces it to zero and hides it. m_onComplete holds what runs when
 * BOUNCE ends.
 */
using System;
using UnityEngine;

/***
 * Loading animation
 * 
 * It will increase in size when activated, then it will spin around while the
 * player waits for things to load. When banished, the loading gear shrinks
 * back down
 */
public class LoadingAnimController : MonoBehaviour
{
	private enum State
	{
		NONE,
		ACTIVE,
		ANIMATING,
		BOUNCE,
		BANISH
	}

	private const string k_loadingAnim = "LoadingAnim";
	/// <summary>
	/// Overshoot added when growing: 1 + 1 * 0.5 peaks at 1.5.
	/// </summary>
	private const float k_ease = 0.5f;
	/// <summary>
	/// Each scale phase lasts about 1/5 second, because m_lerpTime gains 5 * delta time per frame.
	/// </summary>
	private const float k_incrementSpeed = 5.0f;

	private Vector3 m_targetScale = Vector3.zero;
	private Vector3 m_startingScale = Vector3.zero;
	private GameObject m_loadingObject = null;
	/// <summary>
	/// Starts as a no-op so invoking it is harmless; ACTIVE and BANISH replace it before entering
	/// BOUNCE.
	/// </summary>
	private Action m_onComplete = () => { };
	private State m_currentState = State.NONE;
	private float m_lerpTime = 0f;

	private void Awake()
	{
		m_loadingObject = GameObjectUtils.FindChildByName(this.gameObject, k_loadingAnim).GetValue();
		m_loadingObject.SetActive(false);
	}

	public void Activate()
	{
		ChangeState(State.ACTIVE);
	}

	private void OnActivate()
	{
		m_lerpTime = 0.0f;
		m_startingScale = m_loadingObject.transform.localScale = Vector3.zero;
		m_targetScale = Vector3.one; // 1 time unity size
		m_targetScale += m_targetScale * k_ease; // that with a bounce on icons
		m_loadingObject.SetActive(true);
	}

	private void OnActivated()
	{
		m_startingScale = m_loadingObject.transform.localScale = Vector3.one;
		ChangeState(State.ANIMATING);
	}

	private void OnAnimate()
	{
		m_lerpTime = 0f;
	}

	/**
     * This is the state machine. On the update loop, all updates are done 
     * based off the current state of the activation
     */
	private void ChangeState(State in_state)
	{
		// Repeating the current state is ignored, so calling Activate while the gear is growing
		// does not restart it.
		if (in_state == m_currentState)
		{
			return;
		}
		m_currentState = in_state;
		switch (m_currentState)
		{
			case State.ACTIVE:
				OnActivate();
				break;
			case State.ANIMATING:
				OnAnimate();
				break;
			case State.BOUNCE:
				OnBounce();
				break;
			case State.BANISH:
				OnBanish();
				break;
		}
	}

	private void Update()
	{
		switch (m_currentState)
		{
			case State.ACTIVE:
				m_loadingObject.transform.localScale =
					Vector3.Lerp(m_startingScale, m_targetScale, m_lerpTime);
				m_lerpTime += k_incrementSpeed * Time.getDeltaTime(Time.Channel.APP);
				if (m_lerpTime >= 1.0f)
				{
					m_onComplete = OnActivated;
					m_targetScale = Vector3.one; // 1 time unity size
					ChangeState(State.BOUNCE);
				}
				break;
			case State.ANIMATING:
				// Turns 45 degrees per frame about the z axis; the turn is not scaled by delta
				// time.
				m_loadingObject.transform.Rotate(Vector3.forward, -45f);
				break;
			case State.BOUNCE:
				m_loadingObject.transform.localScale =
					Vector3.Lerp(m_startingScale, m_targetScale, m_lerpTime);
				m_lerpTime += k_incrementSpeed * Time.getDeltaTime(Time.Channel.APP);
				if (m_lerpTime >= 1.0f)
				{
					// NONE is set first because OnActivated switches to ANIMATING; the reverse
					// order would leave the gear stuck in NONE.
					ChangeState(State.NONE);
					m_onComplete();
				}
				break;
			case State.BANISH:
				m_loadingObject.transform.localScale =
					Vector3.Lerp(m_startingScale, m_targetScale, m_lerpTime);
				m_lerpTime += k_incrementSpeed * Time.getDeltaTime(Time.Channel.APP);
				if (m_lerpTime >= 1.0f)
				{
					m_onComplete = OnBanished;
					m_targetScale = Vector3.zero;
					ChangeState(State.BOUNCE);
				}
				break;
		}
	}

	private void OnBounce()
	{
		m_lerpTime = 0.0f;
		// Starts from the current scale, so the bounce has no jump.
		m_startingScale = m_loadingObject.transform.localScale;
	}

	public void Banish()
	{
		ChangeState(State.BANISH);
	}

	private void OnBanish()
	{
		// m_startingScale is kept, so after a finished activation the shrink starts from 1.
		m_targetScale = Vector3.zero;
		m_lerpTime = 0f;
	}

	private void OnBanished()
	{
		m_loadingObject.transform.localScale = Vector3.zero;
		m_loadingObject.SetActive(false);
	}

	public void Deactivate()
	{
		// Hides the object at once without changing m_currentState.
		m_loadingObject.SetActive(false);
	}
}
