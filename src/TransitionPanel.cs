/*
 * Drives UI panels between shown and hidden through pluggable transition components.
 * TransitionPanel lists which action kinds play on showing and which on hiding. In Awake it binds
 * one component per kind, reusing a matching one on the object or adding a new one. Update then
 * advances a timer and feeds each action a normalised time until the duration passes, at which
 * point the action snaps to its final on or off pose.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// OnOn sets the fully shown pose and OnOff the fully hidden one. The Transition methods take
/// elapsed over duration, and that value can exceed 1 on the last frame.
/// </summary>
public abstract class BaseTransitionAction : MonoBehaviour {

	/// <summary>
	/// Lets TransitionPanel choose, among several components of one kind, the one meant for showing
	/// or for hiding.
	/// </summary>
	public TransitionType m_transitionType;

	public enum TransitionType {
		IN,
		OUT
	}

	public abstract void OnOn();

	public abstract void OnOff();
	
	public abstract void TransitionOut(float in_normalisedTime);

	public abstract void TransitionIn(float in_normalisedTime);
}

/// <summary>
/// Needs a CanvasGroup on the same object, since Awake fetches it without checking.
/// </summary>
public class FadeTransitionAction : BaseTransitionAction {

	CanvasGroup m_canvasGroup;

	void Awake() {
		m_canvasGroup = GetComponent<CanvasGroup>();
	}

	public override void OnOn() {
		m_canvasGroup.alpha = 1.0f;
	}

	public override void OnOff() {
		m_canvasGroup.alpha = 0.0f;
	}

	public override void TransitionOut(float in_normalisedTime) {
		m_canvasGroup.alpha = 1.0f - in_normalisedTime;
	}

	public override void TransitionIn(float in_normalisedTime) {
		m_canvasGroup.alpha = in_normalisedTime;
	}
}

public class ScaleTransitionAction : BaseTransitionAction {
	public enum EaseType {
		LINEAR
	}

	[Tooltip("The Ease type.")]
	public EaseType m_ease;

	[Tooltip("The Minimum Scale value")]
	public Vector3 m_minimumScale = Vector3.one * 0.4f;

	/// <summary>
	/// Fixed at unit scale, so the shown pose is always scale one.
	/// </summary>
	Vector3 m_maximumScale = Vector3.one;

	public override void OnOn() {
		transform.localScale = m_maximumScale;
	}

	public override void OnOff() {
		transform.localScale = m_minimumScale;
	}

	/// <summary>
	/// Only LINEAR is handled. Any other ease value leaves the scale unchanged.
	/// </summary>
	public override void TransitionOut(float in_normalisedTime) {
		switch(m_ease) {
		case EaseType.LINEAR:
			transform.localScale = EasingUtils.Lerp(m_maximumScale, m_minimumScale, in_normalisedTime);
			break;
		}
	}

	public override void TransitionIn(float in_normalisedTime) {
		switch(m_ease) {
		case EaseType.LINEAR:
			transform.localScale = EasingUtils.Lerp(m_minimumScale, m_maximumScale, in_normalisedTime);
			break;
		}
	}
}

public class SlideTransitionAction : BaseTransitionAction {
	public enum EaseType {
		LINEAR
	}

	[Tooltip("The Ease type.")]
	public EaseType m_ease;

	/// <summary>
	/// Positions are anchoredPosition values, relative to the anchors.
	/// </summary>
	RectTransform m_rectTransform;

	[Tooltip("The Target Position")]
	public Vector2 m_target = Vector2.zero;

	[Tooltip("The Start Position")]
	public Vector2 m_startPosition = Vector2.zero;

	void Awake() {
		m_rectTransform = GetComponent<RectTransform>();
	}

	public override void OnOn() {
		m_rectTransform.anchoredPosition = m_target;
	}

	public override void OnOff() {
		m_rectTransform.anchoredPosition = m_startPosition;
	}

	/// <summary>
	/// Out lerps from target back to start, the reverse of in.
	/// </summary>
	public override void TransitionOut(float in_normalisedTime) {
		switch(m_ease) {
		case EaseType.LINEAR:
			m_rectTransform.anchoredPosition = EasingUtils.Lerp(m_target, m_startPosition, in_normalisedTime);
			break;
		}
	}

	public override void TransitionIn(float in_normalisedTime) {
		switch(m_ease) {
		case EaseType.LINEAR:
			m_rectTransform.anchoredPosition = EasingUtils.Lerp(m_startPosition, m_target, in_normalisedTime);
			break;
		}
	}
}

public class TransitionPanel : MonoBehaviour {

	/// <summary>
	/// All the state of the transition
	/// </summary>
	public enum States {
		NONE, 
		TRANSITION_IN,	
		ON,
		TRANSITION_OUT,				
		OFF
	}

	/// <summary>
	/// The order must match k_types and k_getComponentMethods, because (int)type indexes both
	/// arrays.
	/// </summary>
	public enum ACTION_TYPES {
		FADE,
		SCALE,
		SLIDE
	}
	
	[Tooltip("Duration of transition")]
	public float m_duration				= 0.5f;					

	[Tooltip("Types of transition IN")]
	public ACTION_TYPES[] m_transitionInTypes;

	[Tooltip("Types of transition OUT")]
	public ACTION_TYPES[] m_transitionOutTypes;
	
	/// <summary>
	/// Seconds spent in the current transition.
	/// </summary>
	float m_timer;
	/// <summary>
	/// Starts as NONE, so the first ChangeState(OFF) in Start passes the same-state guard.
	/// </summary>
	States m_state;
	
	private System.Type[] k_types = new System.Type[] {
		typeof(FadeTransitionAction),
		typeof(ScaleTransitionAction),
		typeof(SlideTransitionAction)
	};

	private System.Func<GameObject, BaseTransitionAction[]>[] k_getComponentMethods = new System.Func<GameObject, BaseTransitionAction[]>[] {
		(thisGameObject) => thisGameObject.GetComponents<FadeTransitionAction>(),
		(thisGameObject) => thisGameObject.GetComponents<ScaleTransitionAction>(),
		(thisGameObject) => thisGameObject.GetComponents<SlideTransitionAction>()
	};


	/// <summary>
	/// Holds one action per kind, shared by showing and hiding. If a kind is in both lists, the
	/// component bound for IN also serves OUT, because StoreActions skips kinds it already holds.
	/// </summary>
	Dictionary<ACTION_TYPES, BaseTransitionAction> m_actions = new Dictionary<ACTION_TYPES, BaseTransitionAction>();

	public delegate void Hidden();
	/// <summary>
	/// Starts with an empty delegate, so OnHidden() can be raised without a null check.
	/// </summary>
	public event Hidden OnHidden = delegate {};

	void Awake() {
		StoreActions();
	}

	void StoreActions() {
		// For each kind, it binds the first existing component whose m_transitionType matches.
		// Failing that, it adds a new component of that kind.
		foreach(var type in m_transitionInTypes) {
			if(m_actions.ContainsKey(type)) {
				continue;
			}

			BaseTransitionAction[] transitionActions = k_getComponentMethods[(int)type].Invoke(gameObject);

			if(transitionActions == null || transitionActions.Length == 0) {
				AddNewAction(type, BaseTransitionAction.TransitionType.IN);
			} else {
				bool found = false;
				foreach(var transitionAction in transitionActions) {
					if(transitionAction.m_transitionType == BaseTransitionAction.TransitionType.IN) {
						m_actions.Add(type, transitionAction);
						found = true;
						break;
					}
				}

				if(found == false) {
					AddNewAction(type, BaseTransitionAction.TransitionType.IN);
				}
			}
		}

		foreach(var type in m_transitionOutTypes) {
			if(m_actions.ContainsKey(type)) {
				continue;
			}

			BaseTransitionAction[] transitionActions = k_getComponentMethods[(int)type].Invoke(gameObject);

			if(transitionActions == null || transitionActions.Length == 0) {
				AddNewAction(type, BaseTransitionAction.TransitionType.OUT);
			} else {
				bool found = false;
				foreach(var transitionAction in transitionActions) {
					if(transitionAction.m_transitionType == BaseTransitionAction.TransitionType.OUT) {
						m_actions.Add(type, transitionAction);
						found = true;
						break;
					}
				}

				if(found == false) {
					AddNewAction(type, BaseTransitionAction.TransitionType.OUT);
				}
			}
		}
	}

	// Use this for initialization
	void Start() {
		// Snaps the out-actions to their hidden poses and raises OnHidden once at startup.
		ChangeState(States.OFF);
	}

	void AddNewAction(ACTION_TYPES in_actionType, BaseTransitionAction.TransitionType in_transitionType) {
		if(m_actions.ContainsKey(in_actionType))
			return;

		// k_types maps the enum index to the component type to add.
		BaseTransitionAction action = gameObject.AddComponent(k_types[(int)in_actionType]) as BaseTransitionAction;
		action.m_transitionType = in_transitionType;
		m_actions.Add(in_actionType, action);
	}

	/// <summary>
	/// Perform actions based on the changing of the state
	/// </summary>
	/// <param name="in_state">the state we are transitioning into</param>
	void ChangeState(States in_state) {
		// Stop if we are trying to change in the same state
		if(m_state == in_state) {
			// Re-entering the current state does nothing, so repeated calls neither restart timers
			// nor re-raise OnHidden.
			return;
		}

		m_state = in_state;

		switch(m_state) {
			case States.TRANSITION_IN :
				OnStartTransitionIn();
				break;

			case States.TRANSITION_OUT :
				// Hiding only resets the timer. The out-actions start from whatever pose they
				// hold.
				m_timer = 0.0f;
				break;

			case States.ON :
				OnOn();
				break;

			case States.OFF :
				OnOff();
				break;
		}
	
	}

	void OnStartTransitionIn() {
		m_timer	= 0.0f;	

		// Resets the in-actions to hidden and the out-actions to shown, so an interrupted hide
		// restarts the show from a known pose.
		int total = m_transitionInTypes.Length;
		for(int i = 0; i < total; ++i) {
			m_actions[m_transitionInTypes[i]].OnOff();
		}

		total = m_transitionOutTypes.Length;
		for(var i = 0; i < total; ++i) {
			m_actions[m_transitionOutTypes[i]].OnOn();
		}
	}

	void OnOn() {
		int total = m_transitionInTypes.Length;
		for(int i = 0; i < total; ++i) {
			m_actions[m_transitionInTypes[i]].OnOn();
		}
	}

	void OnOff() {
		// Listeners are notified before the hidden poses are applied.
		OnHidden();

		int total = m_transitionOutTypes.Length;
		for(int i = 0; i < total; ++i) {
			m_actions[m_transitionOutTypes[i]].OnOff();
		}
	}

	/// <summary>
	/// Move onto the transition in state
	/// </summary>
	public void Show() {
		// Only a fully shown panel is skipped. Calling Show during a hide restarts the show from
		// time zero.
		if(m_state == States.ON) {
			return;
		}

		ChangeState(States.TRANSITION_IN);
	}

	/// <summary>
	/// Move onto the transition out state
	/// </summary>
	public void Hide() {
		if(m_state == States.OFF) {
			return;
		}

		ChangeState(States.TRANSITION_OUT);
	}

	void Update() {
		
		switch(m_state) {
		
			// The state check runs before the increment. With duration 0.5 and frames of 0.2, the
			// timer reads 0.2, 0.4 and then 0.6, and the action receives 0.4, 0.8 and 1.2. On the
			// next frame the state becomes ON, OnOn runs, and this frame still calls TransitionIn
			// with a value of 1.6.
			case States.TRANSITION_IN :
				// Move onto the "on stage" after the transition completes
				if(m_timer >= m_duration)
					ChangeState(States.ON);

				m_timer += Time.getDeltaTime(Time.Channel.APP);
				float in_normalisedTime = m_timer / m_duration;

				int totalInTransitionTypes = m_transitionInTypes.Length;
				for(var i = 0; i < totalInTransitionTypes; ++i) {
					m_actions[m_transitionInTypes[i]].TransitionIn(in_normalisedTime);	
				}

				break;

			case States.TRANSITION_OUT :
				// Move onto the "off stage" after transition completes
				if(m_timer >= m_duration)
					ChangeState(States.OFF);

				m_timer += Time.getDeltaTime(Time.Channel.APP);
				float out_normalisedTime = m_timer / m_duration;

				int totalOutTransitionTypes = m_transitionOutTypes.Length;
				for(var i = 0; i < totalOutTransitionTypes; ++i) {
					m_actions[m_transitionOutTypes[i]].TransitionOut(out_normalisedTime);	
				}

				break;

			case States.ON :
				// Do nothing
				break;
				
			case States.OFF :
				// Do nothing
				break;
		}
	}

	public States GetCurrentState() {
		return m_state;
	}
}
