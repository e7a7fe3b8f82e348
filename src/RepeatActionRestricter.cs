using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blocks the same action for an object for a few frames after it was recorded, so that an object
/// handed over from aim-line travel to physics is not handled twice.
/// </summary>
public class RepeatActionRestricter
{
	/// <summary>
	/// Last frame, per object, on which the action stays blocked.
	/// </summary>
	private Dictionary<GameObject, int> m_blockedUntilFrame = new Dictionary<GameObject, int>();

	public void RecordAction(GameObject in_object, int in_frames)
	{
		m_blockedUntilFrame[in_object] = Time.frameCount + in_frames;
	}

	/// <summary>
	/// True when the action may go ahead for in_object.
	/// </summary>
	public bool CheckAction(GameObject in_object)
	{
		int blockedUntil;
		if (!m_blockedUntilFrame.TryGetValue(in_object, out blockedUntil))
		{
			return true;
		}
		if (Time.frameCount > blockedUntil)
		{
			m_blockedUntilFrame.Remove(in_object);
			return true;
		}
		return false;
	}
}
