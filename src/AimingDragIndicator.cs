using UnityEngine;
using System.Collections.Generic;

// Simple Script for displaying when a user has a touch and where they are dragging
// Shoudl really only display the visuals, and not be responsibel for poooling
public class AimingDragIndicator : SceneSingleton<AimingDragIndicator>
{
	[Tooltip("Icon to be used to show where the user initially touched")]
	public GameObject m_tapStartIconPrefab;
	private GameObject m_tapStartIcon;

	[Tooltip("Dash icon used to show where the user has dragged")]
	public GameObject m_tapDashPrefab;

	private const float k_dashDistance = 0.5f;
	private const float k_initalDashOffset = 0.5f;

	private const float k_heightOffset	= 0.1f;
	private const float k_dashScale		= 0.5f;
	
	private const string k_aimingIndicatorDashesPoolName = "AimingDragIndicatorDashesPool";
	private PoolsManagerPool m_aimingIndicatorDashesPool;

	// Return values for the taps we are asking go from the pool
	private List< PooledGameObject >	m_tapDashes = new List< PooledGameObject >();

	void Start()
	{
		// Instantiated once and reused; shown and hidden rather than recreated per drag.
		m_tapStartIcon = Instantiate(m_tapStartIconPrefab, Vector3.zero, Quaternion.identity);
		m_tapStartIcon.transform.Translate(0,k_heightOffset,0);
		m_tapStartIcon.SetActive( false);

		CacheRefs();
	}

	private void CacheRefs()
	{
		var levelManager = SceneSingleton<LevelPoolsManager>.GetInstance();

		var result = levelManager.TryGetPool( k_aimingIndicatorDashesPoolName );
		// GetValue is called without a HasValue check, so the named pool is expected to exist when
		// Start runs.
		m_aimingIndicatorDashesPool = result.GetValue();
	}

	//Called when dragging has started.
	public void OnAimingStarted(Vector3 in_touchWorldPos)
	{
		m_tapStartIcon.SetActive(true);
		m_tapStartIcon.transform.position = in_touchWorldPos;
		m_tapStartIcon.transform.Translate(0,k_heightOffset,0);
	}

	public void ResetFirstTouch(Vector3 in_touchWorldPos)
	{
		m_tapStartIcon.transform.position = in_touchWorldPos;
		m_tapStartIcon.transform.Translate(0,k_heightOffset,0);
	}

	/// <summary>
	/// Rebuilds every dash each call: all are returned to the pool, then one is requested per
	/// k_dashDistance step from the start icon.
	/// </summary>
	public void OnAimingUpdated(Vector3 in_touchWorldPos)
	{
		// 1. Return ALL dashes we are using

		for( int i = 0; i < m_tapDashes.Count; i++)
		{
			m_tapDashes[ i ].ReturnToPool();
		}

		m_tapDashes.Clear();

		// 2. Determine distance to travel and corresponding number of dashes necessary
		var distance = Vector3.Distance( m_tapStartIcon.transform.position, in_touchWorldPos );
		if( distance > k_dashDistance)
		{
			var travelDirection = ( in_touchWorldPos - m_tapStartIcon.transform.position).normalized;

			// 3. Ask for all new dashes hat we need
			float distanceCheck = k_dashDistance;
			// Dashes are placed from one step out to just past the touch; a 1.2 drag places them
			// at 1.0 and 1.5.
			while( distanceCheck < distance )
			{
				float l = ( ( travelDirection * k_dashDistance).magnitude ); // Local preview for what full_size should be
				distanceCheck += l; 
				
				// We must specify the startPos and scale
				Maybe< PooledGameObject > result = m_aimingIndicatorDashesPool.GetPooledObject( "Dash", m_tapStartIcon.transform.position + (distanceCheck * travelDirection) , Vector3.zero, k_dashScale * Vector3.one );
				
				if( result.HasValue() )
				{
					var dash = result.GetValue() as PooledGameObject;
					dash.transform.forward = travelDirection;
					// Translate is in local space, so after turning forward this lifts along the
					// dash's own up axis.
					dash.transform.Translate( 0, k_heightOffset, 0);
					m_tapDashes.Add( dash );
				}
			}//while
		}
	}

	public void OnAimingFinished()
	{
		m_tapStartIcon.SetActive(false);

		// Also releases dashes so they go back to the pool when aiming ends.
		for( int i = 0; i < m_tapDashes.Count; i++)
		{
			m_tapDashes[ i ].ReturnToPool();
		}

		m_tapDashes.Clear();

		return;
	}	
}
