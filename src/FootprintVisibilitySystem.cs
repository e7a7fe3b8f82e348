using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the footprints of the objectives in play. The one nearest the bird in play (or the first
/// registered, without one) is shown as the priority; the others are shown faded.
/// </summary>
public class FootprintVisibilitySystem : SceneSingleton<FootprintVisibilitySystem>
{
	private static readonly Color k_colourPriority = new Color32(255, 255, 255, 255);
	private static readonly Color k_colourSecondary = new Color32(255, 255, 255, 96);

	private List<CollisionFootprint> m_footprints = new List<CollisionFootprint>();

	public void RegisterCollisionFootprint(CollisionFootprint in_footprint)
	{
		if (in_footprint != null && !m_footprints.Contains(in_footprint))
		{
			m_footprints.Add(in_footprint);
		}
	}

	public void DeregisterCollisionFootprint(CollisionFootprint in_footprint)
	{
		m_footprints.Remove(in_footprint);
	}

	public void InitialiseFootprintPriorities()
	{
		m_footprints.RemoveAll(in_footprint => in_footprint == null);
		if (m_footprints.Count == 0)
		{
			return;
		}

		LauncherSystem launcher = SceneSingleton<LauncherSystem>.GetInstance();
		Maybe<GameObject> bird = launcher != null ? launcher.GetCurrentLaunchable() : Maybe<GameObject>.None();
		if (bird.HasValue())
		{
			Vector3 origin = bird.GetValue().transform.position;
			m_footprints.Sort((a, b) => (a.transform.position - origin).sqrMagnitude.CompareTo((b.transform.position - origin).sqrMagnitude));
		}

		for (int i = 0; i < m_footprints.Count; i++)
		{
			m_footprints[i].SetColour(i == 0 ? k_colourPriority : k_colourSecondary);
		}
	}

	public void ShowObjectiveIndicators(bool in_show)
	{
		for (int i = 0; i < m_footprints.Count; i++)
		{
			if (m_footprints[i] != null)
			{
				m_footprints[i].SetVisible(in_show);
			}
		}
	}
}
