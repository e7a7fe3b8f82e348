using UnityEngine;

/// <summary>
/// Sweeps a gleam across a UI element again and again while playing: the gleam child crosses the
/// element's width, then waits before the next pass. Plays by itself while enabled until stopped;
/// m_paused holds it where it is.
/// </summary>
public class GleamAnimator : MonoBehaviour
{
	private const string k_gleamChildName = "Gleam";

	[Tooltip("The gleam that sweeps across; a child named Gleam when left empty")]
	public RectTransform m_gleamTransform;
	[Tooltip("Seconds for one pass across the element")]
	public float m_sweepDuration = 0.5f;
	[Tooltip("Seconds between passes")]
	public float m_interval = 1.5f;
	[Tooltip("Holds the gleam where it is")]
	public bool m_paused = false;

	private bool m_playing = true;
	private float m_time = 0f;
	/// <summary>
	/// Seconds left to play; negative plays until stopped.
	/// </summary>
	private float m_timeLeft = -1f;

	void Awake()
	{
		if (m_gleamTransform == null)
		{
			Transform child = transform.Find(k_gleamChildName);
			m_gleamTransform = child != null ? child as RectTransform : null;
		}
	}

	public void Play()
	{
		PlayWithDuration(-1f);
	}

	/// <summary>
	/// Plays for in_duration seconds, then stops.
	/// </summary>
	public void PlayWithDuration(float in_duration)
	{
		m_playing = true;
		m_time = 0f;
		m_timeLeft = in_duration;
		SetGleamVisible(true);
	}

	public void Stop()
	{
		m_playing = false;
		SetGleamVisible(false);
	}

	void OnDisable()
	{
		SetGleamVisible(false);
	}

	void Update()
	{
		if (!m_playing || m_paused || m_gleamTransform == null)
		{
			return;
		}

		float deltaTime = Time.getDeltaTime(Time.Channel.APP);
		if (m_timeLeft >= 0f)
		{
			m_timeLeft -= deltaTime;
			if (m_timeLeft <= 0f)
			{
				Stop();
				return;
			}
		}

		m_time = (m_time + deltaTime) % (m_sweepDuration + m_interval);
		bool sweeping = m_time < m_sweepDuration;
		SetGleamVisible(sweeping);
		if (sweeping)
		{
			RectTransform rectTransform = transform as RectTransform;
			float width = rectTransform != null ? rectTransform.rect.width : 0f;
			float x = Mathf.Lerp(-width, width, m_time / m_sweepDuration);
			m_gleamTransform.anchoredPosition = new Vector2(x, m_gleamTransform.anchoredPosition.y);
		}
	}

	private void SetGleamVisible(bool in_visible)
	{
		if (m_gleamTransform != null && m_gleamTransform.gameObject.activeSelf != in_visible)
		{
			m_gleamTransform.gameObject.SetActive(in_visible);
		}
	}
}
