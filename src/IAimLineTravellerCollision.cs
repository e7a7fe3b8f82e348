using UnityEngine;

/// <summary>
/// Callback invoked when an AimLineTraveller collides, given the traveller and a
/// SimpleCollisionData.
/// </summary>
public interface IAimLineTravellerCollision
{
	void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data);
}
