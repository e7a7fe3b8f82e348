/*
 * Forwards aim line traveller hits from layers in the brace-for-impact mask to the
 * RollingPigViewController on this object or a parent, which chooses the animation. Hits are
 * ignored when no such controller exists.
 */
using UnityEngine;

public class RollingPigAimLineTravellerCollision : RoomBehaviour, IAimLineTravellerCollision
{
	private RollingPigViewController m_rollingPigViewController;

	protected sealed override void OnRoomStart()
	{
		this.m_rollingPigViewController = base.GetComponentInParent<RollingPigViewController>();
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		if (LayerUtils.IsLayerInMask(in_traveller.gameObject.layer, LayerMaskConstants.k_braceForImpactMask) && this.m_rollingPigViewController != null)
		{
			this.m_rollingPigViewController.PlayCollisionAnim();
		}
	}
}
