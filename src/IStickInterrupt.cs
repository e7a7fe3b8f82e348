/*
 * Single callback for an interrupted stick, told whether the object had stuck.
 */
using UnityEngine;

public interface IStickInterrupt
{
	void OnStuckInterruption( bool in_hasStuck );
}
