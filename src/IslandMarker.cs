/*
 * Holds an island key string that stays empty until it is set.
 */
using UnityEngine;

public class IslandMarker : MonoBehaviour
{
	string m_islandKey = string.Empty;

	public string IslandKey
	{
		get { return m_islandKey;}
		set { m_islandKey = value; }
	}
}
