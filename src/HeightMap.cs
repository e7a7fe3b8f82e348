/*
 * Samples the ground under a box into a grid of heights and normals on the xz plane by casting
 * rays straight down against the ground layer, then can save that grid to a binary file and load
 * it back. AllocateMap must run before BuildMap, because CalculateMapDimensions sets the sample
 * count and spacing that BuildMap and the accessors rely on. Both arrays are row-major, indexed z
 * * m_dataSizeX + x. Samples outside the grid, and rays that hit nothing, read as a height of -5
 * with an up normal. The debug methods print, pave or draw the grid from the same accessors.
 */
using System;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class HeightMap : MonoBehaviour {

	public enum LoadState {
		NO_MAP = 0,
		GENERATED,
		PERSISTENT,
		CONSTANT,
	}

	public 	bool			m_tryLoadMap 	= true;
	public 	bool			m_saveMap 		= true;
	
	public 	string			m_fileName;
	
	/// <summary>
	/// Stays NO_MAP until BuildMap sets GENERATED, or TryLoadFromFile sets CONSTANT or PERSISTENT.
	/// </summary>
	private	HeightMap.LoadState		m_loadState;
	
	public	static	Vector3 	k_normalValueForNoRaycastHit = Vector3.up;
	public 	const 	float 		k_heightValueForNoRaycastHit = -5.0f;
	
	public	Bounds			m_mapBounds;
	
	public	int 			m_dataSizeX 	= 128;
	public	int 			m_dataSizeZ 	= 128;
	
	private	int				m_dataSize;
	private	Vector3			m_interSampleDistance;
	
	private	float[]			m_heightMap; 	// A regular grid on the xz plane, with a target height value per sample at above/below
	private	Vector3[]		m_normalMap;	// A regular grid on the xz plane, with a target normal per sample above/below
	
	private const string k_constantDataDirectory 	= ""; // to get a 'constant' address for loading from sheet files, 'Application.dataPath' is nice, but read only
	private	const string k_persistentDataDirectory 	= ""; // for loading WRITABLE files, 'Application.persistentDataPath' is nice
	private	const float k_defaultHeight = 0.0f;
	
	private bool GetBoundsFromScene()
	{
		// Looks for a child named "HeightMapBounds" under this object's parent and uses its
		// collider's world-space box.
		GameObject heightmapBoundsObject = GameObjectUtils.FindChildByName( gameObject.transform.parent.gameObject, "HeightMapBounds" ).GetValueOrDefault( null );
		if( heightmapBoundsObject != null ) {
			BoxCollider boxCollider = heightmapBoundsObject.GetComponent<BoxCollider>();
			m_mapBounds = boxCollider.bounds;
			return true;
		}
		LogUtils.WarningLog("Couldn't find height map bounds for setting heightmap size");
		return false;
	}
	
	private void CalculateMapDimensions()
	{
		m_dataSize = m_dataSizeX * m_dataSizeZ;
		// Dividing by count - 1 puts the first and last samples exactly on the min and max edges;
		// for example, 128 samples across 254 units gives a spacing of 2. Max(…,1) keeps an axis
		// with a single sample from dividing by zero.
		m_interSampleDistance = new Vector3(m_mapBounds.size.x / Mathf.Max(m_dataSizeX - 1, 1),
											1,
											m_mapBounds.size.z / Mathf.Max(m_dataSizeZ - 1, 1) );
	}
	
	private void AllocateMap()
	{
		CalculateMapDimensions();
		
		m_heightMap = new float[m_dataSize];
		m_normalMap = new Vector3[m_dataSize];
	}

	// fill the heightmap from the environment with downward raycasts
	private void BuildMap()
	{
		RaycastHit raycastHit;
		
		float mapHeight = m_mapBounds.size.y;
		int raycastMask = LayerMaskConstants.k_groundLayerMask;
		
		// coords of heightmap pts loop
		for( int z = 0; z < m_dataSizeZ; z++ ) {
			for( int x = 0; x < m_dataSizeX; x++ ) {
				
				// create ray from top and point directly down
				Ray downRay = new Ray( m_mapBounds.min + new Vector3( m_interSampleDistance.x * x, mapHeight, m_interSampleDistance.z * z), Vector3.down);
				
				// if something found
				if(Physics.Raycast(downRay, out raycastHit, mapHeight, raycastMask)) {
					// save height
					SetHeightAtDataPoint(raycastHit.point.y, x, z);
					// save normal
					SetNormalAtDataPoint(raycastHit.normal, x, z);
				}
				// if nothing found
				else {		
					// A miss stores the sentinel values, which are the same ones the getters
					// return out of range.
					SetHeightAtDataPoint( HeightMap.k_heightValueForNoRaycastHit, x, z );
					SetNormalAtDataPoint( HeightMap.k_normalValueForNoRaycastHit, x, z );
				}
			}
		}
		
		m_loadState = LoadState.GENERATED;
	}
	
	private Vector3 GetWorldPositionForDataPoint( int in_x, int in_z )
	{
		return new Vector3(m_mapBounds.min.x + m_interSampleDistance.x * in_x, GetHeightAtDataPoint(in_x, in_z), m_mapBounds.min.z + m_interSampleDistance.z * in_z);
	}

	private bool SetHeightAtDataPoint( float in_value, int in_x, int in_z )
	{
		// process as in_x/in_y indices
		if( in_x >= 0 && in_x < m_dataSizeX && in_z >= 0 && in_z < m_dataSizeZ) {
			m_heightMap[in_z * m_dataSizeX + in_x] = in_value;
			return true;
		}
		
		return false;
	}
	
	private bool SetNormalAtDataPoint( Vector3 in_normal, int in_x, int in_z )
	{
		// process as in_x/in_y indices
		if( in_x >= 0 && in_x < m_dataSizeX && in_z >= 0 && in_z < m_dataSizeZ) {
			m_normalMap[in_z * m_dataSizeX + in_x] = in_normal;
			return true;
		}
		
		return false;
	}
	
	private float GetHeightAtDataPoint( int in_x, int in_z )
	{
		// process as in_x/in_y indices
		if( in_x >= 0 && in_x < m_dataSizeX && in_z >= 0 && in_z < m_dataSizeZ) {
			return m_heightMap[in_z * m_dataSizeX + in_x];
		}
		
		// Out-of-range reads return the no-hit sentinel instead of throwing.
		return HeightMap.k_heightValueForNoRaycastHit;
	}
	
	private Vector3 GetNormalAtDataPoint( int in_x, int in_z )
	{
		// process as in_x/in_y indices
		if( in_x >= 0 && in_x < m_dataSizeX && in_z >= 0 && in_z < m_dataSizeZ) {
			return m_normalMap[in_z * m_dataSizeX + in_x];
		}
		
		return HeightMap.k_normalValueForNoRaycastHit;
	}
	
	public float GetInterpolatedHeightAtPosition( Vector3 in_pos )
	{
		return k_defaultHeight;
	}
	
	public Vector3 GetInterpolatedNormalAtPosition( Vector3 in_pos )
	{
		return Vector3.up;
	}
	
	private void SaveToFile()
	{
		BinaryFormatter formatter = new BinaryFormatter();
		// Writes in this order: sizeX, sizeZ, bounds, heights, normals. LoadFromFile reads back in
		// the same order, so the two methods must change together.
		FileStream 		file = File.Create(Application.persistentDataPath + "/" + GetFilename() );
		
		formatter.Serialize(file, m_dataSizeX);	
		formatter.Serialize(file, m_dataSizeZ);	
		SerializationUtils.SerializeBounds( ref m_mapBounds, ref formatter, ref file );
		
		formatter.Serialize( file, m_heightMap );
		SerializationUtils.SerializeVector3Array( ref m_normalMap, m_dataSize, ref formatter, ref file );
		
		file.Close();
	}
	
	// Load a height map from a file
	private bool LoadFromFile( string in_fn )
	{
		BinaryFormatter formatter = new BinaryFormatter();
		FileStream 		file = File.OpenRead(in_fn);

		m_dataSizeX = (int)formatter.Deserialize(file);
		m_dataSizeZ = (int)formatter.Deserialize(file);
		m_mapBounds = SerializationUtils.DeserializeBounds( ref formatter, ref file );
		
		// This must run before the normals are read, since the normal array reader takes the count
		// from m_dataSize.
		CalculateMapDimensions();
		
		m_heightMap = (float[])formatter.Deserialize(file);
		m_normalMap = SerializationUtils.DeserializeVector3Array( m_dataSize, ref formatter, ref file );
		
		file.Close();
		
		return true;
	}
	
	private bool TryLoadFromFile()
	{
		// try load from the CONSTANT data folder
		string filename = Application.dataPath + "/" + GetFilename();
		// The constant data folder takes priority. If a file exists there but loading fails, the
		// persistent folder is not tried.
		if( File.Exists(filename) ) {
			if ( LoadFromFile( filename ) ) {
				m_loadState = HeightMap.LoadState.CONSTANT;
				return true;
			}
			return false;
		} 
		
		// try load PERSISTENT data folder
		filename = Application.persistentDataPath + "/" + GetFilename();
		if( File.Exists(filename) ) {
			if ( LoadFromFile( filename ) ) {
				m_loadState = HeightMap.LoadState.PERSISTENT;
				return true;
			}
			return false;
		} 
		
		// else couldnt find either
		return false;
	}
	
	private string GetFilename()
	{
		// A null or empty name falls back to the GameObject's name and is stored in the field for
		// later calls.
		if( m_fileName == null || m_fileName.Length == 0 ) {
			m_fileName = gameObject.name;
		}
	
		return m_fileName;
	}
	
	public HeightMap.LoadState GetLoadState()
	{
		return m_loadState;
	}
	
	private void DebugPrint()
	{
		// print out heightmap to check it's working
		for( int z = 0; z < m_dataSizeZ; z++ ) {
			string row = string.Empty;
			for( int x = 0; x < m_dataSizeX; x++ ) {
			
				float height = GetHeightAtDataPoint( x, z );
			
				// convert from height to num 0 to 9
				int val = (int)(((height + m_mapBounds.extents.y) / (m_mapBounds.extents.y * 2)) * 10);
				
				row += System.Math.Max(System.Math.Min(val, 9),0); // clip to 0 - 9
			}
			print( row );
		}
	}
	
	private void DebugPave()
	{
		// instantiate for each quad
		GameObject parent = new GameObject();

		for( int z = 0; z < m_dataSizeZ; z++ ) {
			for( int x = 0; x < m_dataSizeX; x++ ) {
		
				GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
				
				// Pos = height sample
				plane.transform.position = GetWorldPositionForDataPoint(x, z) + Vector3.up * 0.01f;
				
				// Rot = normal sample
				plane.transform.localScale = new Vector3( m_interSampleDistance.x, m_interSampleDistance.z, 0 );
				
				// A Unity quad is seen from the side opposite its forward axis, so the negated
				// normal makes its visible face point along the sampled normal.
				plane.transform.forward = -GetNormalAtDataPoint(x, z);
				plane.transform.SetParent( parent.transform );
			}
		}
	}
	
	public void DebugVisualise()
	{
		// The loops stop one short of each size so that x + 1 and z + 1 stay inside the grid. Each
		// cell draws two edges and both diagonals.
		for( int z = 0; z < (m_dataSizeZ - 1) ; z++ ) {
			for( int x = 0; x < (m_dataSizeX - 1); x++ ) {
				Debug.DrawLine(GetWorldPositionForDataPoint(x, z),
								GetWorldPositionForDataPoint(x + 1, z),
								Color.red );
				
				Debug.DrawLine(GetWorldPositionForDataPoint(x, z),
								GetWorldPositionForDataPoint(x, z + 1),
								Color.red );
				
				Debug.DrawLine(GetWorldPositionForDataPoint(x, z),
								GetWorldPositionForDataPoint(x + 1, z + 1),
								Color.red );
				
				Debug.DrawLine(GetWorldPositionForDataPoint(x + 1, z),
								GetWorldPositionForDataPoint(x, z + 1),
								Color.red );
				}
		}
	}
}
