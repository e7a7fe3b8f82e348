/*
 * Manages a fixed set of pre-placed chunk objects. At room start they are hidden, their rotation
 * and scale are reset and their local transforms are snapshotted. When Spawn gets zero health it
 * hands them out with a launcher attached. ResetMultiShotChunks restores each chunk from its
 * snapshot, so OnRoomStart must run first. The container transform is static, so the first spawner
 * to start creates it and every later spawner shares it.
 */
using UnityEngine;


//-------------------------------------------------------------------------
[RequireComponent( typeof( SpawnerHealthResponder ) )]
public class FruitChunkSpawner : RoomBehaviour, IDebrisSpawner
{


	[Tooltip( "The chunk objects" )]
	public GameObject[ ]	m_chunkArray;
	[Tooltip( "The Audio ID of the sound to be played on spawn" )]
	public string			m_spawnSound = string.Empty;

	private const string k_chunkParentName = "ChunkContainer";

	private static Transform s_chunkParentTransform = null;
	private IntermediaryTransform[] m_initialChunkTransforms;

	//-------------------------------------------------------------------------
	protected sealed override void OnRoomStart() {
		for ( int i = 0; i < m_chunkArray.Length; ++i ) {
			m_chunkArray[ i ].SetActive( false );
			m_chunkArray[ i ].transform.localRotation = Quaternion.identity;
			m_chunkArray[ i ].transform.localScale = Vector3.one;
		}

		m_initialChunkTransforms = new IntermediaryTransform[ m_chunkArray.Length ];

		for ( int i = 0; i < m_chunkArray.Length; ++i ) {
			// The snapshot is taken after the loop above, so each stored rotation is identity and
			// each scale is one; only the local position keeps its authored value.
			m_initialChunkTransforms[ i ] = new IntermediaryTransform( m_chunkArray[ i ].transform );
		}

		if ( s_chunkParentTransform == null )
		{
			s_chunkParentTransform = new GameObject() { name = k_chunkParentName }.transform;
			s_chunkParentTransform.SetParent( null );
			s_chunkParentTransform.localPosition = Vector3.zero;
			s_chunkParentTransform.localRotation = Quaternion.identity;
			s_chunkParentTransform.localScale = Vector3.one;
		}
	}
	
	public void ResetMultiShotChunks()
	{
		for ( int i = 0; i < m_chunkArray.Length; ++i )
		{
			Rigidbody rb = m_chunkArray[ i ].GetComponent<Rigidbody>();
			m_chunkArray[ i ].SetActive( false );
			// Clearing both velocities makes a reused chunk start at rest instead of keeping its
			// last motion.
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			m_chunkArray[ i ].transform.localPosition = m_initialChunkTransforms[ i ].m_localPosition;
			m_chunkArray[ i ].transform.localScale = m_initialChunkTransforms[ i ].m_localScale;
			m_chunkArray[ i ].transform.localRotation = m_initialChunkTransforms[ i ].m_localRotation;
		}
	}

#region IDebrisSpawner
	public GameObject[] Spawn( float in_health ) {
		// This is an exact comparison: only a health of exactly 0 yields chunks, and any other
		// value, negatives included, returns an empty array.
		if ( in_health == 0 ) {
			for ( int i = 0; i < m_chunkArray.Length; ++i ) {
				GameObject chunk = m_chunkArray[ i ];
				if( chunk.GetComponent<IDebrisLauncher>() == null ) {
					chunk.AddComponent<CollisionBasedLauncher>();
				}
			}

			if ( string.IsNullOrEmpty( m_spawnSound ) == false ) {
				AppSingleton<AudioSystem>.GetInstance().Play( m_spawnSound );
			}

			// The component's own array is returned, not copies, so callers act on these chunk
			// objects directly.
			return m_chunkArray;
		}
		return new GameObject[0];
	}
#endregion //IDebrisSpawner

	private class IntermediaryTransform
	{

		public IntermediaryTransform( Transform in_transform )
		{
			m_localPosition = in_transform.localPosition;
			m_localRotation = in_transform.localRotation;
			m_localScale = in_transform.localScale;
		}

		public Vector3 m_localPosition;
		public Quaternion m_localRotation;
		public Vector3 m_localScale;
	}

}
