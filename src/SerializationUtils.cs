/*
 * Writes Vector3 and Bounds values to a file stream through a BinaryFormatter as SerialVec3, and
 * reads them back in the same order. Each read swaps in a binder that rejects unexpected types,
 * then restores the caller's binder. Arrays carry no length, so the reader must pass the same
 * count the writer used.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public static class SerializationUtils
{
	private static readonly SerialVec3Binder s_serialVec3Binder = new SerialVec3Binder();

	//VECTOR3s
	public static void SerializeVector3( ref Vector3 in_vector, ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		in_bf.Serialize( in_fs, ( SerialVec3 )in_vector );
	}

	public static Vector3 DeserializeVector3( ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		SerializationBinder previousBinder = in_bf.Binder;
		in_bf.Binder = s_serialVec3Binder;
		SerialVec3 serialVector;
		try
		{
			serialVector = ( SerialVec3 )in_bf.Deserialize( in_fs );
		}
		finally
		{
			// This runs in finally, so the caller's formatter gets its own binder back even if
			// reading throws.
			in_bf.Binder = previousBinder;
		}
		return ( Vector3 )serialVector;
	}

	public static void SerializeVector3Array( ref Vector3[] in_array, int in_count, ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		// in_count must not exceed the array length.
		for( int i = 0; i < in_count; i++ )
		{
			SerializeVector3( ref ( in_array[ i ] ), ref in_bf, ref in_fs );
		}
	}

	public static Vector3[] DeserializeVector3Array( int in_count, ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		Vector3[] vectorArray = new Vector3[ in_count ];

		for( int i = 0; i < in_count; i++ )
		{
			vectorArray[ i ] = DeserializeVector3( ref in_bf, ref in_fs );
		}

		return vectorArray;

	}
	//BOUNDS

	public static void SerializeBounds( ref Bounds in_bounds, ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		Vector3 center = new Vector3( in_bounds.center.x, in_bounds.center.y, in_bounds.center.z );
		Vector3 size = new Vector3( in_bounds.size.x, in_bounds.size.y, in_bounds.size.z );

		SerializeVector3( ref center, ref in_bf, ref in_fs );
		SerializeVector3( ref size, ref in_bf, ref in_fs );
	}

	public static Bounds DeserializeBounds( ref BinaryFormatter in_bf, ref FileStream in_fs )
	{
		// Arguments are evaluated left to right, so the first read is the center and the second
		// the size, which matches the order SerializeBounds writes.
		Bounds outBounds = new Bounds( DeserializeVector3( ref in_bf, ref in_fs ), DeserializeVector3( ref in_bf, ref in_fs ) );

		return outBounds;
	}

	// Only lets the stored vector type and core library types be created while reading.
	private sealed class SerialVec3Binder : SerializationBinder
	{
		public override Type BindToType( string in_assemblyName, string in_typeName )
		{
			if ( in_typeName == typeof( SerialVec3 ).FullName
			  || ( in_assemblyName != null && in_assemblyName.StartsWith( "mscorlib" ) ) )
			{
				// Returning null lets the formatter resolve the type itself; this path is open
				// only to SerialVec3 and to assemblies whose names start with mscorlib.
				return null;
			}
			throw new SerializationException( "Unexpected type in vector data: " + in_typeName );
		}
	}

}
