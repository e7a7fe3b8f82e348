/*
 * Moves a pooled projectile in a straight line at the velocity given by Init, counts its lifetime
 * down on the game clock, and sends it back to the pool when the lifetime runs out or it hits
 * something. On a physics trigger or an aim-line traveller collision it passes its StatusEffects
 * to the target's BulletReaction, then kills itself and plays the impact sound. During aim-line
 * prediction it applies the same impact velocity and slowdown to the predicted step.
 */
using UnityEngine;

public class BulletController : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
	const float k_maxBulletLifeTime = 10;

	/// <summary>
	/// Describes what a hit does: an impact velocity added to the target, a slowdown percentage,
	/// and a duration for which the slowdown keeps being reapplied. A slowdown of 25 scales
	/// velocity by 0.75. LifeTime is writable because BulletReaction counts it down on this same
	/// instance.
	/// </summary>
	public class StatusEffects
	{
		private float m_slowdown;
		private float m_lifetime;
		private Vector3 m_impactVelocity;

		public StatusEffects(Vector3 in_impactVel, float in_slowdown, float in_lifetime = 0)
		{
			m_impactVelocity = in_impactVel;
			m_slowdown = in_slowdown;
			m_lifetime = in_lifetime;
		}

		public float Slowdown
		{
			get
			{
				return m_slowdown;
			}
		}

		public Vector3 ImpactVelocity
		{
			get
			{
				return m_impactVelocity;
			}
		}

		public float LifeTime
		{
			get
			{
				return m_lifetime;
			}

			set
			{
				m_lifetime = value;
			}
		}
	};

	private float m_bulletLifeTime;
	private Vector3 m_bulletVelocity = Vector3.zero;
	private GameObject m_parentGO;
	private MeshFilter m_meshFilter;
	private StatusEffects m_statusEffect;
	/// <summary>
	/// Whichever of OnRoomStart and Init runs first fetches the MeshFilter, and this flag stops a
	/// second lookup.
	/// </summary>
	private bool m_initialised;

	// Init
	protected sealed override void OnRoomStart()
	{
		if(!m_initialised)
		{
			GrabReferences();
		}

		m_bulletLifeTime = k_maxBulletLifeTime;
	}

	private void GrabReferences()
	{
		m_meshFilter = GetComponentInChildren<MeshFilter>();
		m_initialised = true;
	}

	/// <summary>
	/// The shooter calls this each time it takes a bullet from the pool. It resets the lifetime to
	/// the maximum, so a reused bullet gets the full 10 seconds. A null mesh keeps the mesh the
	/// bullet already has.
	/// </summary>
	public void Init(GameObject in_parent, Vector3 in_velocity, Mesh in_mesh, StatusEffects in_statusEffect)
	{
		m_parentGO = in_parent;
		m_bulletVelocity = in_velocity;
		m_statusEffect = in_statusEffect;

		if(!m_initialised)
		{
			GrabReferences();
		}

		if(in_mesh != null)
		{
			m_meshFilter.mesh = in_mesh;
		}

		m_bulletLifeTime = k_maxBulletLifeTime;
	}
	
	private StatusEffects GetStatusEffects()
	{
		return m_statusEffect;
	}
	
	protected sealed override void OnRoomUpdate() 
	{
		// Integrate our velocity by applying translation to our position
		transform.position += m_bulletVelocity * Time.getDeltaTime(Time.Channel.GAME);
		
		// Monitor the lifetime counter for this bullet
		if(m_bulletLifeTime > 0.0f)
		{
			// Kill sets the lifetime to -1, so the guard above stops any further countdown once
			// the bullet has been released.
			m_bulletLifeTime -= Time.getDeltaTime(Time.Channel.GAME);
			if(m_bulletLifeTime < 0.0f)
			{
				Kill();
			}
		}
	}

	/// <summary>
	/// Returns true if the status effect was successfully applied
	/// </summary>
	private bool TryInjectStatusEffect(GameObject in_objectToNotify)
	{
		BulletReaction reaction = in_objectToNotify.GetComponent<BulletReaction>();
		if(reaction != null)
		{
			// The object might take a moment or two to react - provide the effect to heed (timed or otherwise)
			reaction.Notify(GetStatusEffects());
			return true;
		}
		return false;
	}

	private void OnTriggerEnter(Collider in_collider)
	{
		// A bullet in any room other than the active one ignores trigger contacts.
		if(!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
		{
			return;
		}

		// Don't collide with our parent
		if(m_parentGO != null && in_collider.gameObject == m_parentGO)
		{
			return;
		}

		// Ignore platforms or anything set to be trigger volumes
		if(in_collider.isTrigger
		   || LayerUtils.IsLayerInMask(in_collider.gameObject.layer, LayerUtils.LayersListToMask(new []{LayerConstant.WORLD_COLLISION_ONLY})))
		{
			return;
		}

		// The bullet is destroyed below whether or not the target has a BulletReaction.
		TryInjectStatusEffect(in_collider.gameObject);

		// Deal with our destruction
		Kill();
		AppSingleton<AudioSystem>.GetInstance().Play("ShooterProjectileImpact");
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		TryInjectStatusEffect(in_traveller.gameObject);
		// Deal with our destruction
		Kill();
		AppSingleton<AudioSystem>.GetInstance().Play("ShooterProjectileImpact");
	}

	public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		bool contributedChange = false;

		if(m_statusEffect.ImpactVelocity.sqrMagnitude > 0)
		{
			// The impact is added before the slowdown, so the slowdown also scales the impact
			// part. With step velocity (2,0,0), impact (4,0,0) and slowdown 25, the new step
			// velocity is (4.5,0,0).
			Vector3 newVel = out_new.m_velocity + m_statusEffect.ImpactVelocity;
			out_new.m_velocity = newVel;
			contributedChange = true;
		}

		// Also apply a slowdown
		if(m_statusEffect.Slowdown > 0)
		{
			out_new.m_velocity = out_new.m_velocity * (1.0f - (m_statusEffect.Slowdown / 100.0f));
			contributedChange = true;
		}

		// True tells the aim-line generator that this bullet changed the step.
		return contributedChange;
	}

	public bool CollisionShouldCreateAimLineInteractionHistory()
	{
		return true;
	}

	private void Kill()
	{
		// A negative lifetime turns off the countdown in OnRoomUpdate, so the countdown cannot
		// trigger a second Kill.
		m_bulletLifeTime = -1.0f;
		GameObjectUtils.ReleasePooledObjectOrDestory(gameObject);
	}
}
