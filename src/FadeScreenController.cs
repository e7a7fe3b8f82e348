/*
 * Drives a full-screen colour overlay through a small state machine. It finds or adds the overlay
 * component on this object and keeps it disabled until a fade begins. StartFadeIn takes the
 * overlay from clear toward black and StartFadeOut from black toward clear. Update eases the
 * colour each frame until an alpha threshold is crossed, then the complete state applies the final
 * colour and drops back to NONE.
 */
using UnityEngine;

public class FadeScreenController : AppSingleton<FadeScreenController>
{
	private enum State : int
	{
		NONE = 0,
		FADE_IN,
		FADE_OUT,
		FADE_IN_COMPLETE,
		FADE_OUT_COMPLETE
	}
	
	private FadeScreenAction		m_fadeAction;
	private float					k_fadeSpeedIn = 5.0f;
	private float					k_fadeSpeedOut = 1.0f; // Black to clear
	private float					k_minAlpha = 0.05f;
	private float					k_maxAlpha = 0.9f;
	private State					m_currentState = State.NONE;
	
	public override void OnAwake()
	{
		InitialiseFadeGUIAction();
	}
	
	void Start()
	{
		// Fading class is disabled until 
		// fade in/out is called, then it's re-enabled.
		m_fadeAction.enabled = false;
	}
	
	private void InitialiseFadeGUIAction()
	{
		m_fadeAction = gameObject.GetComponent<FadeScreenAction>();
		if (m_fadeAction == null)
		{
			m_fadeAction = gameObject.AddComponent<FadeScreenAction>();
		}
		ChangeState(State.NONE);
	}
	
	public void StartFadeIn()
	{
		ChangeState(State.FADE_IN);
	}
	
	public void StartFadeOut()
	{
		ChangeState(State.FADE_OUT);
	}
	
	private void ChangeState(State in_newState)
	{
		// Repeating a request for the current state does nothing, so calling StartFadeIn mid-fade
		// does not restart it from clear.
		if (in_newState == m_currentState)
		{
			return;
		}
		
		m_currentState = in_newState;
		switch(m_currentState)
		{
		case State.FADE_IN:
			OnFadeIn();
			break;
		case State.FADE_OUT:
			OnFadeOut();
			break;
		case State.FADE_IN_COMPLETE:
			OnFadeInComplete();
			break;
		case State.FADE_OUT_COMPLETE:
			OnFadeOutComplete();
			break;
		case State.NONE:
			break;
		}
	}
	
	private void OnFadeInComplete()
	{
		// After darkening, the overlay stays enabled and black, so the screen remains covered
		// until a fade-out.
		m_fadeAction.SetColour(Color.black);
		ChangeState(State.NONE);
	}
	
	private void OnFadeOutComplete()
	{
		m_fadeAction.SetColour(Color.clear);
		m_fadeAction.enabled = false;
		ChangeState(State.NONE);
	}

	private void OnFadeIn()
	{
		m_fadeAction.enabled = true;
		m_fadeAction.SetColour(Color.clear);
	}
	
	private void OnFadeOut()
	{
		m_fadeAction.enabled = true;
		m_fadeAction.SetColour(Color.black);
	}
	
	private void FadeInUpdate()
	{
		// Lerp with t = speed x delta closes a fixed share of the remaining gap each frame; with
		// an APP-channel delta of 1/60 s, t is about 0.083, so alpha passes 0.9 after roughly 27
		// frames.
		m_fadeAction.SetColour(Color.Lerp(m_fadeAction.GetColour(), Color.black, k_fadeSpeedIn * Time.getDeltaTime(Time.Channel.APP)));
		if (m_fadeAction.GetColour().a >= k_maxAlpha)
		{
			ChangeState(State.FADE_IN_COMPLETE);
		}
	}
	
	private void FadeOutUpdate()
	{
		m_fadeAction.SetColour(Color.Lerp(m_fadeAction.GetColour(), Color.clear, k_fadeSpeedOut * Time.getDeltaTime(Time.Channel.APP)));
		if (m_fadeAction.GetColour().a <= k_minAlpha)
		{
			ChangeState(State.FADE_OUT_COMPLETE);
		}
	}
	
	void Update() 
	{
		switch(m_currentState)
		{
		case State.FADE_IN:
			FadeInUpdate();
			break;
		case State.FADE_OUT:
			FadeOutUpdate();
			break;
		}
	}
	
	public bool isFading()
	{
		return m_currentState == State.FADE_IN || m_currentState == State.FADE_OUT;
	}
	
	public override void OnRelease()
	{
		if (m_fadeAction != null)
		{
			Destroy(m_fadeAction);
		}
	}
}
