using UnityEngine;


public static class GeometryUtils {
	#region Polygons
	private static void CalculatePrismMeshData( float in_prismWidth, float in_prismLength, float in_prismHeight, out Vector3[] out_vertexes, out int[] out_triangles ) {
		int vertexCount = 6;
		int triangleCount = 8;

		out_vertexes = new Vector3[vertexCount];
		out_triangles = new int[ triangleCount * 3 ];

		float halfWidth = in_prismWidth * 0.5f;
		float halfLength = in_prismLength * 0.5f;
		float halfHeight = in_prismHeight * 0.5f;

		// Set up triangle.
		out_vertexes[ 0 ] = new Vector3( 0,				-halfHeight,	-halfLength );
		out_vertexes[ 1 ] = new Vector3( halfWidth,		-halfHeight,	halfLength );
		out_vertexes[ 2 ] = new Vector3( -halfWidth,	-halfHeight,	halfLength );

		// Set up top triangle.
		out_vertexes[ 3 ] = new Vector3( 0,				halfHeight,		-halfLength );
		out_vertexes[ 4 ] = new Vector3( halfWidth,		halfHeight,		halfLength );
		out_vertexes[ 5 ] = new Vector3( -halfWidth,	halfHeight,		halfLength );

		// Top
		out_triangles[ 0 ] = 0;
		out_triangles[ 1 ] = 1;
		out_triangles[ 2 ] = 2;

		// Left side.
		out_triangles[ 3 ] = 0;
		out_triangles[ 4 ] = 4;
		out_triangles[ 5 ] = 1;

		out_triangles[ 6 ] = 0;
		out_triangles[ 7 ] = 3;
		out_triangles[ 8 ] = 4;

		// Right side.
		out_triangles[ 9 ] = 2;
		out_triangles[ 10 ] = 3;
		out_triangles[ 11 ] = 0;

		out_triangles[ 12 ] = 2;
		out_triangles[ 13 ] = 5;
		out_triangles[ 14 ] = 3;

		// Back side.
		out_triangles[ 15 ] = 1;
		out_triangles[ 16 ] = 5;
		out_triangles[ 17 ] = 2;

		out_triangles[ 18 ] = 1;
		out_triangles[ 19 ] = 4;
		out_triangles[ 20 ] = 5;

		// Bottom
		out_triangles[ 21 ] = 3;
		out_triangles[ 22 ] = 5;
		out_triangles[ 23 ] = 4;
	}

	public static Mesh GenerateProceduralMesh( Vector3[] in_vertexes, int[] in_triangles, Vector3 in_pivot ) {
		Mesh mesh = new Mesh();
		mesh.Clear();

		Vector2[] uvArray = new Vector2[in_vertexes.Length];

		for ( int i =0; i < uvArray.Length; ++i ) {
			uvArray[ i ] = Vector2.zero;
		}

		for ( int i = 0; i < in_vertexes.Length; ++i ) {
			in_vertexes[ i ] += in_pivot;
		}

		mesh.vertices = in_vertexes;
		mesh.uv = uvArray;
		mesh.triangles = in_triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		#if UNITY_EDITOR
		if ( Application.isPlaying ) //calling this in the editor causes problems while in edit mode.
		#endif
		mesh.Optimize();

		return mesh;
	}
	#endregion Polygons

	#region 3D Objects
	public static Mesh GeneratePrismMesh( float in_prismWidth, float in_prismLength, float in_prismHeight, Vector3 in_pivot = default( Vector3 ) ) {
		Vector3[] vertexPositions;
		int[] triangleIndices;

		CalculatePrismMeshData( in_prismWidth, in_prismLength, in_prismHeight, out vertexPositions, out triangleIndices );
		return GenerateProceduralMesh( vertexPositions, triangleIndices, in_pivot );
	}
	#endregion 3D Objects
}
