/*
 * Keeps this object at the point where the main camera's forward ray meets the horizontal plane at
 * height k_DetectorYPos. It only moves again when the camera moves or turns. When this object's
 * trigger enters a collider that carries an AudioZoneTrigger, that zone's music track is played.
 */
using UnityEngine;

public class AudioZoneTriggerDetector : MonoBehaviour 
{
  public float k_DetectorYPos = 8.5f;

  private Quaternion m_cameraRotation;
  private Vector3 m_cameraPosition;
  private Transform m_cameraTransform;
  	
  void Start () 
  {
    m_cameraTransform = Camera.main.transform;
	}
	
	void Update() 
  {	

		// Only recomputes when rotation or position changed.
		if(m_cameraRotation != m_cameraTransform.rotation || m_cameraPosition != m_cameraTransform.position)
    {
      Vector3 cameraForward = m_cameraTransform.forward;      
      // Scale the forward vector until its vertical part covers the height gap. For example, a
      // camera at y 10 looking down with forward.y -0.5 gives startDist -1.5 and scaler 3, so the
      // point lands at y 8.5.
      float startDist       = k_DetectorYPos - m_cameraTransform.position.y;
      float scaler          = startDist / cameraForward.y;
      Vector3 newPointPos   = cameraForward * scaler;

      Vector3 cameraProj = m_cameraTransform.position + newPointPos;

      transform.position = cameraProj;

      m_cameraRotation = m_cameraTransform.rotation;
      m_cameraPosition = m_cameraTransform.position;
    }
	}

  
  void OnTriggerEnter(Collider in_collider)
  {    
    AudioZoneTrigger zoneTrigger = in_collider.gameObject.GetComponent<AudioZoneTrigger>();

    if(zoneTrigger != null)
    {          
      AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(zoneTrigger.m_musicTrackName, 1.0f, -0.1f);
    }
  }
}
