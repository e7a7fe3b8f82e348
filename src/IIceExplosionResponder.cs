/*
 * Single hook for an ice explosion that reports its outcome as a bool.
 */
using UnityEngine;

public interface IIceExplosionResponder
{
	bool OnIceExplosionResponse();		
}
