/*
 * Finds the HeightMap component under the room segment after this room, finding it on the first
 * request and caching it afterwards.
 */
using UnityEngine;

public class HeightMapSystem : RoomSystem {

	public bool						m_debugRender;
	
	private HeightMap				m_heightMap;
	
	void GetHeightMapFromNumberedSegment( int in_number )
	{
		Maybe<Transform> segment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetNumberedSegment( in_number );
		
		if( segment.HasValue() ) {
			m_heightMap = segment.GetValue().FindChild("HeightMap").GetComponent<HeightMap>();
		}
		else {
			LogUtils.WarningLog( "Couldn't find requested segment in room streaming system " + in_number );
		}
	}
	
	public HeightMap GetHeightMap()
	{
		// create if necessary
		if( m_heightMap == null ) {
			// Uses the segment numbered RoomIndex + 1. If no such segment exists, the field stays
			// null and the lookup is retried on the next call.
			GetHeightMapFromNumberedSegment( RoomIndex + 1  );
		}

		return m_heightMap;
	}
}
