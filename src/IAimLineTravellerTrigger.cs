using UnityEngine;

/// <summary>
/// Trigger callbacks for an AimLineTraveller. Enter, exit and time inside return bools, and a
/// separate void call handles a traveller still inside at the end.
/// </summary>
public interface IAimLineTravellerTrigger
{
	bool OnAimLineTravellerEnter(AimLineTraveller in_traveller, SimpleCollisionData in_data);
	bool OnAimLineTravellerExit(AimLineTraveller in_traveller, SimpleCollisionData in_data);
	bool OnAimLineTravellerTimeInside(AimLineTraveller in_traveller, float in_time);
	void OnAimLineTravellerInsideTriggerAtEnd(AimLineTraveller in_traveller);
}
