/*
 * Keeps its object pinned to a point on the parent spline, given as a TF value from 0 to 1, both
 * in the editor and in play. In play mode the spline is fetched once in Awake. In edit mode,
 * Update looks it up while none is cached. The position is set each frame only once the spline is
 * initialised.
 */
using Curvy;
using UnityEngine;

[ExecuteInEditMode]
public class FlyingObjectControlPoint : MonoBehaviour
{
	[Tooltip("The position of the control point on the spline")]
	[Range(0f, 1f)]
	public float m_DistanceFromSplineOrigin;

	[Tooltip("The list of commands for the flying object")]
	public FlyingObject.CommandData[] m_commands;

	private CurvySpline m_spline;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			m_spline = base.transform.parent.GetComponent<CurvySpline>();
		}
	}

	private void Update()
	{
		if (!Application.isPlaying && (base.transform.parent != null) && (m_spline == null))
		{
			m_spline = base.transform.parent.GetComponent<CurvySpline>();
		}
		if (m_spline != null && m_spline.IsInitialized)
		{
			base.transform.position = m_spline.Interpolate(m_DistanceFromSplineOrigin);
		}
	}
}
