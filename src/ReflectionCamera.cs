using UnityEngine;

/// <summary>
/// Camera that follows the main camera mirrored in a water plane and renders into the water's
/// reflection texture. Water creates it and asks it to go with RequestDestroy.
/// </summary>
public class ReflectionCamera : MonoBehaviour
{
	private Camera m_camera;
	private Vector3 m_planePosition;
	private Vector3 m_planeNormal = Vector3.up;

	public void Init(RenderTexture in_targetTexture, Vector3 in_planePosition, Vector3 in_planeNormal)
	{
		m_planePosition = in_planePosition;
		m_planeNormal = in_planeNormal.normalized;

		m_camera = GetComponent<Camera>();
		if (m_camera == null)
		{
			m_camera = gameObject.AddComponent<Camera>();
		}
		if (Camera.main != null)
		{
			m_camera.CopyFrom(Camera.main);
		}
		m_camera.targetTexture = in_targetTexture;
		m_camera.enabled = true;
	}

	/// <summary>
	/// Mirrors the main camera's position and view direction in the plane each frame.
	/// </summary>
	void LateUpdate()
	{
		Camera mainCamera = Camera.main;
		if (m_camera == null || mainCamera == null)
		{
			return;
		}

		Transform source = mainCamera.transform;
		float height = Vector3.Dot(source.position - m_planePosition, m_planeNormal);
		transform.position = source.position - 2f * height * m_planeNormal;

		Vector3 forward = Vector3.Reflect(source.forward, m_planeNormal);
		Vector3 up = Vector3.Reflect(source.up, m_planeNormal);
		transform.rotation = Quaternion.LookRotation(forward, up);
		m_camera.fieldOfView = mainCamera.fieldOfView;
	}

	public void RequestDestroy()
	{
		m_camera = null;
		Destroy(gameObject);
	}
}
