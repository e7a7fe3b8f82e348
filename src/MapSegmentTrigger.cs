/*
 * Tags map regions with a music track and a lighting theme. A detector is moved each frame to
 * where the main camera's view ray reaches a fixed height, so entering a region's trigger switches
 * music and lighting with a one-second fade.
 */
using UnityEngine;
using static ThemeTypes;

public class MapSegmentTrigger : MonoBehaviour
{
	public string m_musicTrackName;
	public Theme m_mapSegmentTheme;
}

public class MapSegmentTriggerDetector : MonoBehaviour
{
	private const float k_fadeLightingDuration = 1f;
	public float k_DetectorYPos = 8.5f;
	private Quaternion m_cameraRotation;
	private Vector3 m_cameraPosition;
	private Transform m_cameraTransform;

	void Start()
	{
		m_cameraTransform = Camera.main.transform;
	}

	void Update()
	{
		// Only recomputed when the camera rotation or position changes.
		if(m_cameraRotation != m_cameraTransform.rotation || m_cameraPosition != m_cameraTransform.position)
		{
			Vector3 forward = m_cameraTransform.forward;
			float remainingYOffset = k_DetectorYPos - m_cameraTransform.position.y;
			// Distance along the view ray to the detector height. For example, camera y 20,
			// detector y 8.5 and forward.y -0.5 give -11.5 / -0.5 = 23 units.
			float distanceToY = remainingYOffset / forward.y;
			Vector3 offset = forward * distanceToY;
			Vector3 newPosition = m_cameraTransform.position + offset;

			transform.position = newPosition;
			// Cached after moving so later frames skip the work until the camera moves again.
			m_cameraRotation = m_cameraTransform.rotation;
			m_cameraPosition = m_cameraTransform.position;
		}
	}

	void OnTriggerEnter(Collider in_collider)
	{
		MapSegmentTrigger mapSegmentTrigger = in_collider.gameObject.GetComponent<MapSegmentTrigger>();
		if(mapSegmentTrigger != null)
		{
			AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(mapSegmentTrigger.m_musicTrackName, k_fadeLightingDuration, -0.1f);
			SceneSingleton<LightingController>.GetInstance().SetLightingProfile(mapSegmentTrigger.m_mapSegmentTheme, k_fadeLightingDuration);
		}
	}
}
