/*
 * Holds an inspector-set key that objective notifiers report as this object's name, falling back
 * to the GameObject name when it is empty.
 */
using UnityEngine;

public class ObjectDisplayName : MonoBehaviour
{
	[Tooltip("The Display Name and key for this object")]
	public string m_displayNameKey = string.Empty;

	public string DisplayNameKey 
	{ 
		get { return m_displayNameKey; } 
	}
}
