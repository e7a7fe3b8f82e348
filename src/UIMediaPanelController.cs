/*
 * A panel that slides horizontally through five display states. ChangeState ignores a repeat of
 * the current state, stores the new state, then calls its hook. Show enters ACTIVATE and tweens to
 * x = 0, then enters ON. Dismiss enters DISMISS and tweens off to the left, then enters OFF, which
 * snaps the panel off to the right so that the next Show slides in from the right. Subclasses
 * extend the OnAwake, OnStart, OnRelease and per-state hooks.
 */
using UnityEngine;
using DG.Tweening;

public class UIMediaPanelController : MonoBehaviour {
	
	public enum DisplayState {
		NONE,

		ACTIVATE,
		ON,

		DISMISS,
		OFF,
	}

	protected const float k_tweenTime = 0.3f;

	protected RectTransform m_rectTransform;

	protected float m_panelOnX;
	protected float m_panelOffRightX;
	protected float m_panelOffLeftX;

	private DisplayState m_currState = DisplayState.NONE;
	public DisplayState CurrentDisplayState {
		get { return m_currState; }
	}

	private void Awake() {
		m_rectTransform = transform as RectTransform;
		OnAwake();
	}

	private void Start() {
		m_panelOnX = 0f;
		// The off-screen positions are two panel widths from the centre. For example, a width of
		// 400 gives -800 on the left and 800 on the right.
		m_panelOffLeftX = m_rectTransform.rect.width * -2f;
		m_panelOffRightX = m_rectTransform.rect.width * 2f;

		OnStart();
	}

	protected virtual void OnAwake() {}
	protected virtual void OnStart() {}

	protected void ChangeState(DisplayState in_state) {
		if(in_state == m_currState) { return; }
		// The state is stored before the hook runs, so the hooks and CurrentDisplayState already
		// see the new state.
		m_currState = in_state;

		switch(m_currState) {
			case DisplayState.ACTIVATE:	{
				OnActivate();
			} break;

			case DisplayState.DISMISS:	{
				OnDismiss();
			} break;

			case DisplayState.ON:	{
				OnOn();
			} break;

			case DisplayState.OFF:	{
				OnOff();
			} break;

			case DisplayState.NONE:	{
				OnNone();
			} break;
		}
	}

	protected virtual void OnOn() { 
	}

	protected virtual void OnOff() { 
		// Killing the running tween stops a pending OnComplete from firing, so an interrupted
		// slide never reaches ON or OFF.
		m_rectTransform.DOKill();
		// A zero duration jumps to the right side, ready for the next slide-in.
		m_rectTransform.DOAnchorPosX(m_panelOffRightX, 0f);
	}

	protected virtual void OnNone() { 
	}

	protected virtual void OnActivate() { 
		m_rectTransform.DOKill();
		m_rectTransform.DOAnchorPosX(m_panelOnX, k_tweenTime).SetEase(Ease.OutCubic)
		.OnComplete(() => {
			// Show during ON goes back to ACTIVATE, tweens to the same x, then returns to ON.
			ChangeState(DisplayState.ON);
		});
	}

	protected virtual void OnDismiss() { 
		m_rectTransform.DOKill();
		m_rectTransform.DOAnchorPosX(m_panelOffLeftX, k_tweenTime).SetEase(Ease.OutCubic)
		.OnComplete(() => {
			ChangeState(DisplayState.OFF);
		});
	}

	protected void OnDestroy() { 
		OnRelease();
	}

	protected virtual void OnRelease() { }

	public void Dismiss() {
		ChangeState(DisplayState.DISMISS);
	}

	public void Show() {
		ChangeState(DisplayState.ACTIVATE);
	}
}
