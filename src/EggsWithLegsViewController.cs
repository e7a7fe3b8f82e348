/*
 * Drives the look of an egg-shaped walker from its health: it shows one of three child models per
 * health level and plays idle, walk, hit and flee through Animator triggers. OnRoomAwake finds the
 * models and components, shows the model for maximum health, and subscribes to
 * HealthStorage.OnHealthChanged; OnObjectDestroy unsubscribes. Each health change can spawn dust
 * from a room pool, then swaps the model, plays the hit animation and sets the InEgg flag. The
 * Show overrides map walker animation requests onto the same triggers, while the turning overrides
 * and SetIsFleer do nothing.
 */
using UnityEngine;

public class EggsWithLegsViewController : BaseWalkerViewController
{
	public enum EggAnimationStates
	{
		IDLE,
		HIT,
		WALK,
		FLEE
	}

	public enum EggType
	{
		STATIC,
		PATROLLING,
		ROAMING,
		FLEER
	}

	/// <summary>
	/// Health at or above this keeps the InEgg animator flag on; below it the flag is cleared.
	/// </summary>
	private const int k_maxHealthForInEgg = 3;

	private const string k_eggState1Name = "EggsWithLeg_state01";
	private const string k_eggState2Name = "EggsWithLeg_state02";
	private const string k_eggState3Name = "EggsWithLeg_state03";

	private const string k_animationIdle = "ToIdle";
	private const string k_animationWalk = "ToWalk";
	private const string k_animationHit = "ToHit";
	private const string k_animationFlee = "ToFlee";

	private const string k_animationInEgg = "InEgg";

	private const string k_dustParticlesPoolName = "DustParticlePool";

	public EggType m_eggType;

	private GameObject m_eggState1;
	private GameObject m_eggState2;
	private GameObject m_eggState3;

	private Animator m_animator;
	private HealthStorage m_healthStorage;

	protected sealed override void OnRoomAwake()
	{
		// GetValue is called straight away, so each of the three named children is expected under
		// this object.
		m_eggState1 = GameObjectUtils.FindChildByName( this.gameObject, k_eggState1Name ).GetValue();
		m_eggState2 = GameObjectUtils.FindChildByName( this.gameObject, k_eggState2Name ).GetValue();
		m_eggState3 = GameObjectUtils.FindChildByName( this.gameObject, k_eggState3Name ).GetValue();

		m_healthStorage = gameObject.GetComponentInChildren<HealthStorage>();
		m_animator = gameObject.GetComponentInChildren< Animator >();

		// Starts from maximum health, not current health; OnHealthChanged later shows the current
		// value.
		SetEggState( m_healthStorage.GetCurrentMaxHealth() );

		m_healthStorage.OnHealthChanged += OnHealthChanged;
	}

	private void SetEggState( int in_health )
	{
		m_eggState1.SetActive( false );
		m_eggState2.SetActive( false );
		m_eggState3.SetActive( false );

		// Health 0 shows no model, 1 shows state03, 2 shows state02, and any other value,
		// including 3 or more, shows state01.
		switch ( in_health )
		{
			case 0:
				break;
			case 1:
				m_eggState3.SetActive( true );
				break;
			case 2:
				m_eggState2.SetActive( true );
				break;
			default:
				m_eggState1.SetActive( true );
				break;
		}
	}

	public void OnHealthChanged( float in_healthPercentage )
	{
		// Spawn dust particle pooling effect
		if ( in_healthPercentage < 100.0f )
		{
			// Dust only spawns for a percentage below 100, so a change that leaves health full
			// spawns none.
			Maybe< RoomPoolsManager > poolsManager = SceneSingleton< RoomSystemManager >.GetInstance().GetOccupyingRoomSystem< RoomPoolsManager >( this.gameObject );

			PoolsManagerPool pool = poolsManager.GetValue().TryGetPool( k_dustParticlesPoolName ).GetValue();

			if ( pool != null )
			{
				pool.GetPooledObject( pool.name, transform.position, Vector3.zero, Vector3.one * 2.0f );
			}
		}

		SetEggState( m_healthStorage.GetHealth() );

		SetAnimationState( EggAnimationStates.HIT );

		// For example, a drop from 3 to 2 health shows state02 and turns InEgg off, while a change
		// that leaves 3 keeps it on.
		SetIsInEggAnimations( m_healthStorage.GetHealth() >= k_maxHealthForInEgg );
	}

	public void SetAnimationState( EggAnimationStates in_animationState )
	{
		if ( m_animator == null )
		{
			return;
		}

		switch ( in_animationState )
		{
			case EggAnimationStates.IDLE:
				m_animator.SetTrigger( k_animationIdle );
				break;
			case EggAnimationStates.WALK:
				m_animator.SetTrigger( k_animationWalk );
				break;
			case EggAnimationStates.HIT:
				m_animator.SetTrigger( k_animationHit );
				break;
			case EggAnimationStates.FLEE:
				m_animator.SetTrigger( k_animationFlee );
				break;
		}
	}

	public void SetIsInEggAnimations( bool in_eggAnimationEnabled )
    {
		m_animator.SetBool( k_animationInEgg, in_eggAnimationEnabled );
	}

	protected sealed override void OnObjectDestroy()
    {
		if ( m_healthStorage != null )
		{
			m_healthStorage.OnHealthChanged -= OnHealthChanged;
		}
    }

    public override void SetIsFleer( bool in_isFleer )
    {
    }

	public override void ShowWalkingAnimation()
	{
		SetAnimationState( EggAnimationStates.WALK );
	}

	public override void ShowIdlingAnimation()
	{
		SetAnimationState( EggAnimationStates.IDLE );
	}

	public override void ShowHitAnimation()
	{
		SetAnimationState( EggAnimationStates.HIT );
	}

	public override void ShowTurningLeftAnimation()
	{
	}

	public override void ShowTurningRightAnimation()
	{
	}

	public override void ShowAboutTurnAnimation()
	{
	}

	public override void ShowFleeingAnimation()
	{
		SetAnimationState( EggAnimationStates.FLEE );
	}
}
