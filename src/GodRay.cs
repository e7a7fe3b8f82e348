/*
 * Animates two ray images found under the children Clockwise and AntiClockwise: each frame they
 * spin in opposite directions and their shared scale moves back and forth between m_minScale and
 * m_maxScale. Awake finds both images, sets them to the minimum scale and hides any ray whose
 * enabled flag is false; the set-up flag then lets SetColor and SetActive act on them.
 */
using UnityEngine;
using UnityEngine.UI;

public class GodRay : MonoBehaviour
{
	public const string k_prefabPath = "PowerUps/GodRay";
	private const string k_clockwiseChild = "Clockwise";
	private const string k_antiClockwiseChild = "AntiClockwise";

	#region Attributes
	[Tooltip("Clockwise ray is rendered and animating")]
	public bool m_clockwiseImageEnabled = true;
	[Tooltip("Anticlockwise ray is rendered and animating")]
	public bool m_anticlockwiseImageEnabled = true;

	[Tooltip("Degrees per seconds at which the beams rotate")]
	[Range(0.0f, 360.0f)]
	[Header("--")]
	public float m_rotationSpeed = 10.0f;

	[Range(0.0f, 10.0f)]
	[Tooltip("The smallest Scale value the beam will reach")]
	public float m_minScale = 1.0f;
	[Range(0.0f, 10.0f)]
	[Tooltip("The largest Scale value the beam will reach")]
	public float m_maxScale = 1.0f;

	[Tooltip("The speed at which the beams pulse")]
	[Range(0.0f, 100.0f)]
	public float m_pulseRate = 0.0f;

	[Tooltip("Sets handling for updates and pausing")]
	public Time.Channel m_timeChannel = Time.Channel.GAME;
	#endregion

	private Image m_clockwiseImage;
	private Image m_antiClockwiseImage;
	/// <summary>
	/// Reused each frame; only z is set, so the rays turn in the image plane.
	/// </summary>
	private Vector3 rotation = Vector3.zero;
	private float m_scaleDir = 1.0f;

	private bool m_initialised;

	//Setup
	void Awake()
	{
		m_clockwiseImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_clockwiseChild).GetValue();
		m_antiClockwiseImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_antiClockwiseChild).GetValue();
		//Start at min scale
		m_clockwiseImage.transform.localScale = Vector3.one * m_minScale;
		m_antiClockwiseImage.transform.localScale = Vector3.one * m_minScale;
		m_initialised = true;

		if (!m_clockwiseImageEnabled)
			m_clockwiseImage.gameObject.SetActive(false);

		if (!m_anticlockwiseImageEnabled)
			m_antiClockwiseImage.gameObject.SetActive(false);
	}

	//Rotate and Pulse
	void Update()
	{
		//Rotate at speed
		rotation.z = m_rotationSpeed * Time.getDeltaTime(m_timeChannel);
		m_clockwiseImage.transform.Rotate(rotation);
		m_antiClockwiseImage.transform.Rotate(rotation * -1);

		//Turn around at the ends
		if (m_clockwiseImage.transform.localScale.x> m_maxScale)
		{
			// Only the clockwise scale is tested, and both rays are clamped and reversed together,
			// so they stay the same size; the test runs before this frame's step, so a frame can
			// end one step past a limit.
			m_clockwiseImage.transform.localScale = Vector3.one * m_maxScale;
			m_antiClockwiseImage.transform.localScale = Vector3.one * m_maxScale;
			m_scaleDir = -1.0f;
		}
		else if (m_clockwiseImage.transform.localScale.x < m_minScale)
		{
			m_clockwiseImage.transform.localScale = Vector3.one * m_minScale;
			m_antiClockwiseImage.transform.localScale = Vector3.one * m_minScale;
			m_scaleDir = 1.0f;
		}

		//Pulse
		m_clockwiseImage.transform.localScale += Vector3.one * m_scaleDir * (m_pulseRate * Time.getDeltaTime(m_timeChannel));
		m_antiClockwiseImage.transform.localScale += Vector3.one * m_scaleDir * (m_pulseRate * Time.getDeltaTime(m_timeChannel));
	}

	//Set the rays to a color
	public void SetColor(Color in_color)
	{
		if (!m_initialised)
			return;

		m_clockwiseImage.color = in_color;
		m_antiClockwiseImage.color = in_color;
	}

	public void SetActive(bool in_active)
	{
		if (!m_initialised)
			return;

		// Both rays switch together, so this can show a ray that Awake hid through its enabled
		// flag.
		m_clockwiseImage.gameObject.SetActive(in_active);
		m_antiClockwiseImage.gameObject.SetActive(in_active);
	}
}
