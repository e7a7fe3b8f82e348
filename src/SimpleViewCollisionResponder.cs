using UnityEngine;

/// <summary>
/// Both the physics exit and the traveller callback lead to the same single Play call.
/// m_viewController is set in Start, so neither can work before Start has run.
/// </summary>
[RequireComponent(typeof(SimpleViewController))]
public class SimpleViewCollisionResponder : MonoBehaviour, IAimLineTravellerCollision {
	
	private SimpleViewController m_viewController;
	
	private void Start()
	{
		m_viewController = GetComponent<SimpleViewController>();
	}
	
	private void OnCollisionExit( Collision in_collision )
	{
		if (AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller(
				in_collision, false))
		{
			// Handle the collision exit only when the IAimLineTravellerCollision interface is not responding to it
			return;
		}
		PlayReactionAnimation();
	}
	
	public void OnAimLineTravellerCollision( AimLineTraveller in_traveller, SimpleCollisionData in_data )
	{
		// Responds to the collision exit event from the IAimLineTravellerCollision interface when the aimline traveller has a terminal collision response
		PlayReactionAnimation();
	}
	
	private void PlayReactionAnimation()
	{
		m_viewController.Play();
	}
}
