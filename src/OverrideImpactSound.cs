/*
 * A component that holds only an audio ID string, with no behaviour.
 */
using UnityEngine;

public class OverrideImpactSound : MonoBehaviour 
{
	[Tooltip("Audio ID of sound to be made on collision")]
	public string m_impactSound;
}
