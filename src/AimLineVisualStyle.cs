/*
 * Holds the speed, size, shrink and spacing settings for aim line pips.
 */
using UnityEngine;

public class AimLineVisualStyle : MonoBehaviour
{
	[Tooltip( "speed in world units per second for pips" )]
	public float m_pipSpeed = 1f;

	[Tooltip( "radius for pips when displayed normally" )]
	public float m_pipRadius = 0.75f;
	
	[Tooltip( "space in world units between the tangents of pips" )]
	public float m_pipSpacing = 0.25f; // tangents
	
	[Tooltip( "distance in world units over which pips should shrink to diminish radius" )]
	public float m_pipDiminishDistance = 2f;
	
	[Tooltip( "final radius for pips before disappearing" )]
	public float m_pipDiminishRadius = 0.25f; // end radius

	public void MatchSpacing( AimLineVisualStyle in_style )
	{
		// Keeps the pip centre-to-centre distance equal to the other style's: spacing 0.25 and
		// radius 0.75 there, with radius 0.5 here, gives 0.75.
		m_pipSpacing = in_style.m_pipSpacing + ( in_style.m_pipRadius * 2 ) - ( m_pipRadius * 2 );
	}
}
