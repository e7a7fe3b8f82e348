/*
 * Transition hooks: on and off switches, plus in and out steps driven by normalised time.
 */
using UnityEngine;

public interface ITransitionAction
{
	void OnOn();
	void OnOff();

	void TransitionOut( float in_normalisedTime );
	void TransitionIn( float in_normalisedTime );
}
