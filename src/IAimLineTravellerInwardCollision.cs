using UnityEngine;

/// <summary>
/// Inward collision callback that gets the GameObject and a SimpleCollisionData, with no traveller
/// argument.
/// </summary>
public interface IAimLineTravellerInwardCollision
{
	void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data );
}
