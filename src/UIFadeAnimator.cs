/*
 * Pulses an Image's alpha on a cosine loop between m_minFade and m_maxFade, keeping the colour's
 * RGB from Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIFadeAnimator : MonoBehaviour {
	[Tooltip("Time for a full in-out-reset cycle (seconds)")]
	public float m_cycleTime = 1.0f;

	[Tooltip("Maximum value to fade to")]
	public float m_maxFade = 1.0f;

	[Tooltip("Minimum value to fade to")]
	public float m_minFade = 0.0f;

	[Tooltip("Start the fade-cycle at this point in time in animation (seconds)")]
	public float m_initialTimeOffset = 0.0f;
	
	[Tooltip("The time channel to use for updates")]
	public Time.Channel m_timeChannel;

	float m_currentTime;
	Image m_image;
	Color m_colour;

	void Awake() {
		m_currentTime = m_initialTimeOffset;
		m_image = GetComponent<Image>();
		m_colour = m_image.color;
	}
	
	void Update() {
		// The modulo wraps the time into one cycle.
		m_currentTime = (m_currentTime + Time.getDeltaTime(m_timeChannel)) % m_cycleTime;
		
		float cycleProgress = m_currentTime / m_cycleTime;

		// Maps cycle progress to 1 at the start, 0 at the midpoint and back to 1. With a 1s cycle,
		// 0.25s gives 0.5 and so an alpha midway between min and max.
		float multiplicativeFade = Mathf.Cos(cycleProgress * Mathf.PI * 2.0f) * 0.5f + 0.5f;
		
		m_colour.a = Mathf.Lerp(m_minFade, m_maxFade, multiplicativeFade);
		m_image.color = m_colour;
	}
}
