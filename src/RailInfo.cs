using UnityEngine;

/// <summary>
/// One sample of a camera rail: how far along the rail it is (0 to 1) and where the camera stands
/// there.
/// </summary>
public struct RailInfo
{
	public float m_normalisedValue;
	public Vector3 m_position;
}
