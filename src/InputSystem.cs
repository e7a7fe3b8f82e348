using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the first touch and the back button once a frame and hands them to the subscribers,
/// ordered by their InputSubscribers.Desc. Disabling the component stops all input.
/// </summary>
public class InputSystem : SceneSingleton<InputSystem>
{
	public delegate void PointerDelegate(Vector2 in_position);

	private class PointerSubscriber
	{
		public InputSubscribers.Desc m_desc;
		public PointerDelegate m_onDown;
		public PointerDelegate m_onDrag;
		public PointerDelegate m_onUp;
	}

	/// <summary>
	/// Back button subscribers; only the one with the highest priority is called.
	/// </summary>
	public class KeyboardInput
	{
		private Dictionary<InputSubscribers.Desc, System.Action> m_subscribers = new Dictionary<InputSubscribers.Desc, System.Action>();

		public void Subscribe(InputSubscribers.Desc in_desc, System.Action in_onBackButton)
		{
			m_subscribers[in_desc] = in_onBackButton;
		}

		public void Unsubscribe(InputSubscribers.Desc in_desc)
		{
			m_subscribers.Remove(in_desc);
		}

		public void OnBackButton()
		{
			InputSubscribers.Desc top = null;
			foreach (InputSubscribers.Desc desc in m_subscribers.Keys)
			{
				if (top == null || desc.Priority > top.Priority)
				{
					top = desc;
				}
			}
			if (top != null && m_subscribers[top] != null)
			{
				m_subscribers[top]();
			}
		}
	}

	private List<PointerSubscriber> m_pointerSubscribers = new List<PointerSubscriber>();
	private KeyboardInput m_keyboardInput = new KeyboardInput();

	public KeyboardInput KeyboardInputController { get { return m_keyboardInput; } }

	/// <summary>
	/// Subscribing again under the same Desc replaces its delegates; any of them may be null.
	/// </summary>
	public void Subscribe(InputSubscribers.Desc in_desc, PointerDelegate in_onDown, PointerDelegate in_onDrag = null, PointerDelegate in_onUp = null)
	{
		Unsubscribe(in_desc);
		PointerSubscriber subscriber = new PointerSubscriber();
		subscriber.m_desc = in_desc;
		subscriber.m_onDown = in_onDown;
		subscriber.m_onDrag = in_onDrag;
		subscriber.m_onUp = in_onUp;
		m_pointerSubscribers.Add(subscriber);
		// OrderByDescending is stable, so equal priorities keep their subscription order.
		m_pointerSubscribers = m_pointerSubscribers.OrderByDescending(in_subscriber => in_subscriber.m_desc.Priority).ToList();
	}

	public void Unsubscribe(InputSubscribers.Desc in_desc)
	{
		m_pointerSubscribers.RemoveAll(in_subscriber => in_subscriber.m_desc == in_desc);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			m_keyboardInput.OnBackButton();
		}

		if (Input.touchCount == 0)
		{
			return;
		}
		Touch touch = Input.GetTouch(0);
		switch (touch.phase)
		{
			case TouchPhase.Began:
				Dispatch(touch.position, in_subscriber => in_subscriber.m_onDown);
				break;
			case TouchPhase.Moved:
				Dispatch(touch.position, in_subscriber => in_subscriber.m_onDrag);
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				Dispatch(touch.position, in_subscriber => in_subscriber.m_onUp);
				break;
		}
	}

	private void Dispatch(Vector2 in_position, System.Func<PointerSubscriber, PointerDelegate> in_pick)
	{
		// A copy, since a callback may subscribe or unsubscribe.
		foreach (PointerSubscriber subscriber in new List<PointerSubscriber>(m_pointerSubscribers))
		{
			PointerDelegate callback = in_pick(subscriber);
			if (callback != null)
			{
				callback(in_position);
			}
			if (subscriber.m_desc.BlocksLower)
			{
				break;
			}
		}
	}
}
