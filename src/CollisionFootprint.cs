using UnityEngine;

/// <summary>
/// Ground marker under an objective object, built from the footprint container prefab; the
/// FootprintVisibilitySystem shows, hides and colours it.
/// </summary>
public class CollisionFootprint : MonoBehaviour
{
	private const string k_footprintContainerPrefab = "CollisionFootprints/CollisionFootprintContainer";

	private GameObject m_container;
	private Renderer m_renderer;

	void Awake()
	{
		GameObject containerResource = Resources.Load<GameObject>(k_footprintContainerPrefab);
		if (containerResource == null)
		{
			return;
		}

		m_container = Instantiate(containerResource);
		m_container.transform.SetParent(transform);
		m_container.transform.localPosition = Vector3.zero;
		m_container.transform.localRotation = Quaternion.identity;
		m_container.transform.localScale = Vector3.one;
		m_renderer = m_container.GetComponentInChildren<Renderer>();
	}

	public void SetVisible(bool in_visible)
	{
		if (m_container != null)
		{
			m_container.SetActive(in_visible);
		}
	}

	public void SetColour(Color in_colour)
	{
		if (m_renderer != null)
		{
			m_renderer.material.color = in_colour;
		}
	}
}
