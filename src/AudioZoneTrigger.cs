/*
 * Marks an object as a music zone, naming the track to play on entry.
 */
using UnityEngine;

public class AudioZoneTrigger : MonoBehaviour
{
	public string m_musicTrackName;
}
