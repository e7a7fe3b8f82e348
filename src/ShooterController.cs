/*
 * Fires bullets from each child barrel named BulletPoint in a timed cycle. The cycle is a start
 * delay, then each barrel in the order FindChildrenByName returns them with the barrel interval
 * between shots, then a cooldown of m_rateOfFire seconds before the next volley. Each shot takes a
 * bullet from the room's bullet pool, places it at the barrel, and hands BulletController its
 * velocity, its mesh and a new StatusEffects built from the impact force, slowdown percentage and
 * effect lifetime. An ice explosion stops the cycle.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class ShooterController : RoomBehaviour, IIceExplosionResponder
{
	private const string k_bulletPoint = "BulletPoint";
	private const string k_bulletPool = "BulletPool";
	private const string k_bullet = "Bullet";

	public enum ShooterState
	{
		NONE,
		WARMUP,
		COOLDOWN,
		FIRING
	};

	[Tooltip("Time delay for first activation")]
	public float m_startDelayTime = 0;
	[Tooltip("Speed at which the bullet travels")]
	[Header("Bullet Config - ")]
	[Range(1.0f, 10.0f)]
	public float m_bulletSpeed = 2;
	[Tooltip("Impact force of the bullets")]
	[Range(0.0f, 10.0f)]
	public float m_impactForce = 4;
	[Tooltip("The cooldown between each shot")]
	[Range(0.5f, 10.0f)]
	public float m_rateOfFire = 1.0f;
	[Tooltip("The cooldown between each barrel firing")]
	[Range(0.0f, 10.0f)]
	public float m_barrelInterval = 0;
	/// <summary>
	/// Passed to each bullet as its slowdown: 25 means hit objects keep 75% of their speed.
	/// </summary>
	[Range(0.0f, 100.0f)]
	[Tooltip("The percentage of speed lost by a collision with this bullet instance")]
	public float m_percentageSpeedLost = 0;
	[Tooltip("The amount of time the effect is applied for")]
	public float m_effectLifetime = 0;
	[Tooltip("The mesh to be applied to a bullet when shot")]
	public Mesh m_ammoMesh;

	private float m_timeUntilNextShot;
	private float m_currBarrelInterval;
	private int m_barrelIndex;
	/// <summary>
	/// Filled once in OnRoomAwake, and the firing cycle steps through it with m_barrelIndex.
	/// </summary>
	private Transform[] m_barrels;
	private ShooterState m_state;
	private bool m_isFrozen;

	// Init
	protected sealed override void OnRoomAwake()
	{
		FindBarrels();
		ChangeState(ShooterState.WARMUP);
	}

	private void FindBarrels()
	{
		Maybe<GameObject[]> children = GameObjectUtils.FindChildrenByName(this.gameObject, k_bulletPoint);
		m_barrels = new Transform[children.GetValue().Length];
		for(int i = 0; i < children.GetValue().Length; ++i)
		{
			m_barrels[i] = children.GetValue()[i].transform;
		}
	}
	
	protected sealed override void OnRoomUpdate()
	{
		if(m_isFrozen)
		{
			return;
		}
		switch(m_state)
		{
			case ShooterState.WARMUP:
			{
				m_timeUntilNextShot -= Time.getDeltaTime(Time.Channel.GAME);
				// The strict '<' means a zero delay still waits for one update in which game time
				// advances.
				if(m_timeUntilNextShot < 0)
				{
					ChangeState(ShooterState.FIRING);
				}
				break;
			}

			case ShooterState.COOLDOWN:
			{
				m_timeUntilNextShot -= Time.getDeltaTime(Time.Channel.GAME);
				if(m_timeUntilNextShot < 0)
				{
					ChangeState(ShooterState.FIRING);
				}
				break;
			}
			
			case ShooterState.FIRING:
			{
				// The -1 set by ChangeState makes the first barrel fire on the first FIRING
				// update.
				m_currBarrelInterval -= Time.getDeltaTime(Time.Channel.GAME);
				if(m_currBarrelInterval < 0)
				{
					Fire();
					// Worked cycle with three barrels, an interval of 0.2 and a rate of 1: the
					// barrels fire at about t, t+0.2 and t+0.4, followed by 1 second of cooldown.
					// An interval of 0 fires one barrel per update.
					m_currBarrelInterval = m_barrelInterval;
					m_barrelIndex++;
					if(m_barrelIndex >= m_barrels.Length)
					{
						ChangeState(ShooterState.COOLDOWN);
					}
				}
				break;
			}
		}
	}

	private void ChangeState(ShooterState in_state)
	{
		switch(in_state)
		{
			case ShooterState.WARMUP:
			m_timeUntilNextShot = m_startDelayTime;
			break;

			case ShooterState.COOLDOWN:
			m_timeUntilNextShot = m_rateOfFire;
			break;

			case ShooterState.FIRING:
			m_currBarrelInterval = -1.0f;
			m_barrelIndex = 0;
			break;
		}

		m_state = in_state;
	}

	private void Fire()
	{
		// Pool lookups go through the room that currently holds this shooter.
		Maybe<RoomPoolsManager> spawnManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);
		
		Maybe<PoolsManagerPool> pool = spawnManager.GetValue().TryGetPool(k_bulletPool);
		
		PoolsManagerPool managerPool = pool.GetValue();

		Transform barrel = m_barrels[m_barrelIndex];
		Maybe<PooledGameObject> pooledObj = managerPool.GetPooledObject(k_bullet, barrel.position, barrel.rotation.eulerAngles, Vector3.one);
		
		if (pooledObj.HasValue())
		{
			// Assign our direction
			BulletController controller = pooledObj.GetValue().GetComponent<BulletController>();
			if(controller != null)
			{
				Vector3 velocity = barrel.forward * m_bulletSpeed;
				Vector3 impactForce = barrel.forward * m_impactForce;
				// A new StatusEffects for each shot keeps each bullet's LifeTime separate, since
				// BulletReaction counts that instance down. Passing this GameObject as the parent
				// makes the bullet ignore hits on the shooter.
				controller.Init(this.gameObject, velocity, m_ammoMesh, new BulletController.StatusEffects(impactForce, m_percentageSpeedLost, m_effectLifetime));
				// The fire sound plays only when a bullet was actually set up.
				AppSingleton<AudioSystem>.GetInstance().Play("ShooterFire");
			}
		}
	}

	public bool OnIceExplosionResponse()
	{
		// Nothing here clears the flag, so the shooter stays stopped.
		m_isFrozen = true;
		return true;
	}
}
