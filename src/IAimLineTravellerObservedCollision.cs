using UnityEngine;

/// <summary>
/// Observed-collision callback for an AimLineTraveller, given the traveller and a
/// SimpleCollisionData.
/// </summary>
public interface IAimLineTravellerObservedCollision
{
	void OnAimLineTravellerObservedCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data);
}
