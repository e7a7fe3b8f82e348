using System;
using UnityEngine;

/// <summary>
/// A Vector3 as three plain floats, so BinaryFormatter can write it; SerializationUtils casts to
/// and from Vector3.
/// </summary>
[Serializable]
public struct SerialVec3
{
	public float x;
	public float y;
	public float z;

	public SerialVec3(float in_x, float in_y, float in_z)
	{
		x = in_x;
		y = in_y;
		z = in_z;
	}

	public static implicit operator SerialVec3(Vector3 in_vector)
	{
		return new SerialVec3(in_vector.x, in_vector.y, in_vector.z);
	}

	public static implicit operator Vector3(SerialVec3 in_vector)
	{
		return new Vector3(in_vector.x, in_vector.y, in_vector.z);
	}
}
