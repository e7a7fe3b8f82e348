/*
 * Plays a bird-hit or impact sound when the ball collides while its room is active, and starts or
 * stops a roll sound when the rigidbody begins or stops moving.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BallSoundController : RoomBehaviour
{
	private Rigidbody m_rigidBody;

	/// <summary>
	/// Holds whether the body was moving on the previous room update, so the roll sound starts and
	/// stops only on those transitions and not every frame.
	/// </summary>
	private bool m_moving;

	protected sealed override void OnRoomStart()
	{
		this.m_rigidBody = base.GetComponent<Rigidbody>();
	}

	private void OnCollisionEnter(Collision in_collision)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(this.RoomIndex))
		{
			return;
		}
		if (in_collision.gameObject.CompareTag("Bird"))
		{
			AppSingleton<AudioSystem>.GetInstance().Play("TrickShotCollision", 0f, 0);
		}
		else if (!LayerUtils.IsLayerInMask(in_collision.gameObject.layer, base.gameObject.layer))
		{
			AppSingleton<AudioSystem>.GetInstance().Play("FootballImpact", 0f, 0);
		}
	}

	protected sealed override void OnRoomUpdate()
	{
		if (this.m_rigidBody.velocity.sqrMagnitude > 0f)
		{
			if (!this.m_moving)
			{
				AppSingleton<AudioSystem>.GetInstance().Play("FootballRoll", 0f, 0);
			}
			this.m_moving = true;
		}
		else
		{
			if (this.m_moving)
			{
				AppSingleton<AudioSystem>.GetInstance().Stop("FootballRoll", 0f, 0f);
			}
			this.m_moving = false;
		}
	}
}
