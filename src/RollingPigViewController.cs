/*
 * Plays pig animations on a child Animator. A collision from the brace-for-impact mask, whether
 * physical or from an aim line traveller, plays Impact when the TransformingRollable is a bouncer
 * and Kicked otherwise. Callers can play HoleIdle directly.
 */
using UnityEngine;

[RequireComponent(typeof(TransformingRollable))]
public class RollingPigViewController : RoomBehaviour, IAimLineTravellerCollision
{
	private const string k_kickedAnimStateName = "Kicked";

	private const string k_impactAnimStateName = "Impact";

	private const string k_inHoleIdleAnimStateChange = "HoleIdle";

	private Animator m_animator;

	private TransformingRollable m_transformer;

	protected sealed override void OnRoomAwake()
	{
		this.m_animator = base.GetComponentInChildren<Animator>();
		this.m_transformer = base.GetComponent<TransformingRollable>();
	}

	public void PlayKickedAnim()
	{
		// Animator.Play switches to the named state immediately instead of blending.
		this.m_animator.Play("Kicked");
	}

	public void PlayImpactAnim()
	{
		this.m_animator.Play("Impact");
	}

	public void PlayInHoleAnim()
	{
		this.m_animator.Play("HoleIdle");
	}

	public void PlayCollisionAnim()
	{
		if (this.m_transformer.IsBouncer())
		{
			this.PlayImpactAnim();
		}
		else
		{
			this.PlayKickedAnim();
		}
	}

	private void OnCollisionEnter(Collision in_collision)
	{
		// Physical collisions count only in the active room, while the aim line path below has no
		// such check.
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(this.RoomIndex))
		{
			return;
		}
		if (LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_braceForImpactMask))
		{
			this.PlayCollisionAnim();
		}
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		if (LayerUtils.IsLayerInMask(in_traveller.gameObject.layer, LayerMaskConstants.k_braceForImpactMask))
		{
			this.PlayCollisionAnim();
		}
	}
}
