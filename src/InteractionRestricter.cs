using System;
using UnityEngine;

/// <summary>
/// Shared asset that names the tags an object reacts to; objects with any other tag are ignored.
/// </summary>
public class InteractionRestricter : ScriptableObject
{
	[Tooltip("Tags of the objects that interact")]
	public string[] m_interactingTags = new string[0];

	public bool ShouldInteract(string in_tag)
	{
		return Array.IndexOf(m_interactingTags, in_tag) >= 0;
	}
}
