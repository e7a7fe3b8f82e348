/*
 * Holds the room index that RoomBehaviour components beneath it copy on Start.
 */
using UnityEngine;

public class RoomContainer : MonoBehaviour
{
	public int m_index;
}
