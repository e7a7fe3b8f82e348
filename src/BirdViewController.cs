/*
 * Drives the bird's look and sound: animator triggers, animation speed, footsteps and result
 * sounds, face-layer blending, powerup materials and overlays, and timed turns. Callers ask for
 * animations through the public Show methods. Most of these enqueue a closure, and OnRoomUpdate
 * runs one queued closure per update, then sets animation speed from the bird's velocity while a
 * locomotion animation is active and plays footsteps at a matching rate. Aiming updates turn
 * frame-to-frame yaw changes into left, right or idle shuffle triggers. OnRoomAwake caches sibling
 * components and OnRoomStart loads resources and picks the theme's footstep sound; the update and
 * Show paths use both.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

/// <summary>
/// The required Animator, Rigidbody, AimLineTraveller and AnimationSpeedController are added with
/// the component, so OnRoomAwake's GetComponent calls find them. BirdController is not required:
/// when it is absent, UpdateAimingStates returns before doing anything.
/// </summary>
[RequireComponent( typeof( Animator ) )]
[RequireComponent( typeof( Rigidbody ) )]
[RequireComponent( typeof( AimLineTraveller ) )]
[RequireComponent( typeof( AnimationSpeedController ) )]
public class BirdViewController : RoomBehaviour
{
    /// <summary>
    /// Seconds a default TurnToFaceVector turn lasts. UpdateAimingStates also compares the aiming
    /// system's aim length against it: an aim length of 1 or more moves BEGIN_AIMING to
    /// AIMING_IDLE, and a length below 1 moves AIMING_IDLE back to BEGIN_AIMING.
    /// </summary>
    private const float k_turningTime = 1f;
    
    /// <summary>
    /// Current aiming phase. It starts as NOT_AIMING and changes only inside UpdateAimingStates.
    /// </summary>
    private AimingState m_aimingState = AimingState.NOT_AIMING;
    /// <summary>
    /// Speed in metres per second that maps to animation speed 1 in OnRoomUpdate. For example, a
    /// velocity of 11.25 gives 11.25 / 5.625 = 2, so the animation plays twice as fast.
    /// </summary>
    private const float k_defaultSpeed = 5.625f;
    /// <summary>
    /// IsSprintVelocity reports true above this speed, compared against m_velocity in metres per
    /// second.
    /// </summary>
    private const float k_jogSpeedThreshold = 2f;
    /// <summary>
    /// Degrees per second per unit of squared speed used to spin the bouncy overlay in
    /// OnRoomUpdate.
    /// </summary>
    private const float k_bouncyRotationSpeed = 1f;
    /// <summary>
    /// Seconds of unscaled time that must build up in m_keepShufflingTime before a switch from left
    /// to right or to aiming idle is queued. This keeps small wobbles from flipping the shuffle
    /// animation every frame.
    /// </summary>
    private const float k_keepShufflingTime = 0.1f;
    private const float k_negligibleAngle = 1f;
    /// <summary>
    /// Base crossfade length for running-synced animations, multiplied by the current base
    /// animation speed in CrossFadeOrTriggerAnimation.
    /// </summary>
    private const float k_runningStateCrossfadeTime = 0.1f;
    /// <summary>
    /// Distance at or beyond which SetFaceLayerBlendByDistance gives the face layer a weight of 0.
    /// </summary>
    private const float k_faceHappyDistanceMax = 10f;
    /// <summary>
    /// Animator layer index of the face layer. A weight of 0 hides its effect and 1 applies it
    /// fully.
    /// </summary>
    private const int k_faceLayerIndex = 1;

    /// <summary>
    /// Name of the child object searched in OnRoomStart for the bird's mesh Renderer.
    /// </summary>
    private const string k_meshName = "Bird_mesh";

    /// <summary>
    /// Resource paths loaded once in OnRoomStart. The loaded prefabs are instantiated each time the
    /// matching powerup is shown.
    /// </summary>
    private const string k_iceBlastOverlayPrefabPath = "PowerUps/BirdOverlays/IceBlastOverlay";
    private const string k_bouncyOverlayPrefabPath = "PowerUps/BirdOverlays/BouncyOverlay";
    
    /// <summary>
    /// Local pose that UpdateActivePowerupOverlayForSwingpole gives the overlay while on a swing
    /// pole. ResetActivePowerupOverlayTransform brings position and scale back to zero and one, but
    /// leaves rotation as the swing pole set it.
    /// </summary>
    private static readonly Vector3 k_powerupOverlaySwingpoleOffset = new Vector3( -0.82f, -0.66f, 0f );
    private const float k_powerupOverlaySwingpoleScalar = 1.2f;

    /// <summary>
    /// Materials put on the mesh renderer's sharedMaterial while warp or sticky is shown.
    /// TryRemovePowerupEffect puts m_defaultMaterial back.
    /// </summary>
    [Header( "Powerups" )]
    [Tooltip( "The material to use for the warp powerup" )]
    public Material m_warpMaterial;
    [Tooltip( "The material to use for the sticky powerup" )]
    public Material m_stickyMaterial;

    /// <summary>
    /// Mesh renderer found under k_meshName. OnRoomStart, the material swaps and the effect
    /// removals all use it.
    /// </summary>
    private Renderer m_birdRenderer;
    private GameObject m_iceBlastOverlayPrefab;
    private GameObject m_bouncyOverlayPrefab;

    /// <summary>
    /// The single overlay instance parented to the bird, or null when none is shown. ShowPowerup
    /// removes all effects before showing a new one, so a bouncy or ice blast overlay replaces any
    /// earlier one.
    /// </summary>
    private GameObject m_activePowerupOverlay;
    /// <summary>
    /// First Renderer inside the bouncy overlay. It is non-null only while bouncy is shown, and
    /// OnRoomUpdate then spins the overlay around this renderer's bounds centre.
    /// </summary>
    private Renderer m_bouncyRenderer;

    /// <summary>
    /// Copy of the mesh material taken in OnRoomStart. Removing sticky or warp assigns it back so
    /// the original look returns.
    /// </summary>
    private Material m_defaultMaterial;

    /// <summary>
    /// Animator state and trigger names. The Trigger constants go to SetTrigger, and the Name
    /// constants are CrossFade targets. Each must match a parameter or state in the bird's animator
    /// controller, or the request has no visible effect.
    /// </summary>
    private const string k_runningStateName = "Running";
    private const string k_joggingStateName = "Jogging";
    private const string k_runningStateTrigger = "ToRunning";
    private const string k_joggingStateTrigger = "ToJogging";
    private const string k_runStopStateTrigger = "ToRunStop";
    private const string k_flyingStateTrigger = "ToFlying";
    private const string k_idlingStateTrigger = "ToIdling";
    private const string k_CannonInsideStateTrigger = "ToCannonInside";
    private const string k_swingPoleStateTrigger = "ToSwingPole";
    private const string k_exhaustedStateTrigger = "ToExhausted";
    private const string k_happyStateTrigger = "ToHappy";
    private const string k_sadStateTrigger = "ToSad";
    private const string k_reviveStateTrigger = "ToRevive";
    private const string k_standUpStateTrigger = "ToStandUp";
    private const string k_rageIdleStateTrigger = "ToRageIdle";
    private const string k_ragingStateName = "Raging";
    private const string k_ragingStateTrigger = "ToRaging";
    private const string k_rageStartStateTrigger = "ToRageStart";
    private const string k_shuffleLeftStateTrigger = "ToShuffleLeft";
    private const string k_shuffleRightStateTrigger = "ToShuffleRight";
    private const string k_aimingIdleStateTrigger = "ToAimingIdle";
    private const string k_happySlowMoTrigger = "ToSlowMoHappy";
    private const string k_sadSlowMoTrigger = "ToSlowMoSad";
    private const string k_destructableFailureStateTrigger = "ToDestructableFailure";
    private const string k_destructableFailureStateName = "SlowMoDestructableFailure";
    private const string k_destructableSuccessStateTrigger = "ToDestructableSuccess";
    private const string k_destructableSuccessStateName = "SlowMoDestructableSuccess";
    private const string k_collectableFailureStateTrigger = "ToCollectableFailure";
    private const string k_collectableFailureStateName = "SlowMoCollectableFailure";
    private const string k_collectableSuccessStateTrigger = "ToCollectableSuccess";
    private const string k_collectableSuccessStateName = "SlowMoCollectableSuccess";
    private const string k_braceRightStateTrigger = "ToBargeRight";
    private const string k_braceForwardStateTrigger = "ToBargeForward";
    private const string k_braceLeftStateTrigger = "ToBargeLeft";
    private const string k_superBounceStateTrigger = "ToSuperBounce";
    private const string k_superBounceStateName = "SuperBounce";
    private const string k_stickyStateTrigger = "ToSticky";
    /// <summary>
    /// Theme of the current level, defaulting to BEACH when the lookup gives no value. It selects
    /// the footstep sound in OnRoomStart.
    /// </summary>
    private ThemeTypes.Theme m_theme;
    private const string k_giftingDisplayIdleStateTrigger = "ToGiftingDisplayIdle";
    private const string k_giftingDisplayStateTrigger = "ToGiftingDisplay";
    private const string k_giftingSentStateTrigger = "ToGiftingSent";
    private const string k_giftingSentIdleStateTrigger = "ToGiftingSentIdle";

    private const string k_birdEnteringStateTrigger = "ToEntering";

    /// <summary>
    /// Aimline particle instance created in OnRoomStart without a parent. It stays inactive until
    /// the aimline powerup is shown.
    /// </summary>
    private GameObject m_aimlineParticles;
    private const string k_aimlineParticlesName = "ParticleEffects/AimlinePowerup/CFXM3_MagicAura_C";

    /// <summary>
    /// Footstep sound picked from the theme in OnRoomStart. While this is null or empty,
    /// OnRoomUpdate plays no footsteps.
    /// </summary>
    private string m_currentThemeFootstepSfxId = null;
    
    /// <summary>
    /// Ids passed to AudioSystem.Play. The run finish sound is played by ShowRunStop, the won sound
    /// by ShowHappy, the fail sound by ShowSad and ShowRevive, and the impact sound by
    /// ShowColliding.
    /// </summary>
    [Header( "Audio" )]
    [Tooltip( "Id of 'RunFinish' sound effect in audio bank" )]
    public string m_runFinishSfxId = string.Empty;
    [Tooltip( "Id of 'LevelWon' sound effect in audio bank" )]
    public string m_levelWonSfxId = string.Empty;
    [Tooltip( "Id of 'LevelFail' sound effect in audio bank" )]
    public string m_levelFailSfxId = string.Empty;
    [Tooltip( "Id of 'Impact' sound effect in audio bank" )]
    public string m_impactSfxId = string.Empty;
    [Tooltip( "Id of 'BounceOffGround' sound effect in audio bank" )]
    public string m_bounceOffGroundSfxId = string.Empty;
    /// <summary>
    /// Per-theme footstep ids. SOCIAL and any unlisted theme fall back to the beach id.
    /// </summary>
    [Header( "Footsteps" )]
    [Tooltip( "Id of beach FOOTSTEP sound effect in audio bank" )]
    public string m_beachFootstepSfxId = string.Empty;
    [Tooltip( "Id of mountain FOOTSTEP sound effect in audio bank" )]
    public string m_mountainFootstepSfxId = string.Empty;
    [Tooltip( "Id of jungle FOOTSTEP sound effect in audio bank" )]
    public string m_jungleFootstepSfxId = string.Empty;
    [Tooltip( "Id of town FOOTSTEP sound effect in audio bank" )]
    public string m_townFootstepSfxId = string.Empty;
    [Tooltip("Id of town FOOTSTEP sound effect in audio bank")]
    public string m_courtyardFootstepSfxId = string.Empty;
    [Tooltip("Id of town FOOTSTEP sound effect in audio bank")]
    public string m_castleFootstepSfxId = string.Empty;

    /// <summary>
    /// Seconds between footsteps at a speed ratio of 1. OnRoomUpdate divides this by the current
    /// speed ratio, so faster movement gives shorter gaps.
    /// </summary>
    [Tooltip( "Time between footsteps in seconds" )]
    [Range( 0.1f, 10f )]
    public float m_footstepPeriod;

    /// <summary>
    /// Names resolved through AnimationDurationUtils.GetDurationByName. The gifting display and
    /// gifting sent durations are added together to time ShowSendingGift's callback.
    /// </summary>
    [Header( "Animations" )]
    [Tooltip( "The name of the const in AnimationDuration.cs that holds the duration of the run stop anim" )]
    public string m_runStopAnimDurationName;
    [Tooltip( "The name of the const in AnimationDuration.cs that holds the duration of the exhausted anim" )]
    public string m_exhaustedAnimDurationName;
    [Tooltip( "The name of the const in AnimationDuration.cs that holds the duration of the gifting display anim" )]
    public string m_giftingDisplayAnimDurationName;
    [Tooltip( "The name of the const in AnimationDuration.cs that holds the duration of the gifting sent anim" )]
    public string m_giftingSentAnimDurationName;
    /// <summary>
    /// Triggers set on the first Animator found under the gift object by the gifting Show methods.
    /// </summary>
    [Tooltip( "The name of the trigger in the Gift's Mecanim Controller that transitions it to 'GiftingDisplay'" )]
    public string m_giftDisplayTrigger;
    [Tooltip( "The name of the trigger in the Gift's Mecanim Controller that transitions it to 'GiftSent'" )]
    public string m_giftSentTrigger;
    /// <summary>
    /// Slow-motion progress last acted on. ShowFinalObjectiveNearAnimation reacts only when the
    /// progress differs from this value. EndFinalObjectiveNearAnimation resets it to INACTIVE so
    /// the next progress report is acted on again.
    /// </summary>
    FinalObjectiveCeremonyController.Progress m_objectiveProgress = FinalObjectiveCeremonyController.Progress.INACTIVE;

    private AimLineTraveller m_aimlineTraveller;
    private AnimationSpeedController m_animationSpeedController;
    private Animator m_animator;
    private Rigidbody m_rigidBody;
    /// <summary>
    /// True while a locomotion or brace animation is active. OnRoomUpdate then sets animation speed
    /// from velocity and plays footsteps. Every queued Show closure that changes animation speed
    /// sets this flag again, so the most recent one decides.
    /// </summary>
    private bool m_areAnimationAndMovementSpeedProportional = false;
    /// <summary>
    /// Game-channel seconds gathered since the last footstep. It is reset to 0 when a brace starts
    /// or an animation is triggered rather than crossfaded, so no step plays straight away.
    /// </summary>
    private float m_footstepTimer = 0f;
    private BirdController m_birdController;

    // Tracks queued up Actions that trigger bird animations from BirdController and others.
    // This allows the BirdViewController to update animations between triggering.
    private Queue<System.Action> m_triggerQueue = new Queue<System.Action>();

    /// <summary>
    /// Shuffle direction last queued by UpdateAimingAnimationBlend, or NONE after aiming idle or
    /// rage start.
    /// </summary>
    private AimingMovementDirection m_aimingDeltaDirection;
    /// <summary>
    /// Unscaled seconds gathered while a pending change of direction or stillness persists. It is
    /// reset to 0 whenever a direction is confirmed.
    /// </summary>
    private float m_keepShufflingTime;
    private bool m_isAnimatingAim = false;
    /// <summary>
    /// Set once the post-launch turn to Vector3.back completes, so the NOT_AIMING branch stops
    /// starting that turn. It is cleared whenever aiming ends.
    /// </summary>
    private bool m_isFacingCamera = false;
    /// <summary>
    /// Last measured speed in metres per second. It is refreshed only while
    /// m_areAnimationAndMovementSpeedProportional is true.
    /// </summary>
    private float m_velocity = 0.0f;
    /// <summary>
    /// Interpolation factor that the turn tween moves from 0 to 1. Its OnUpdate uses it to slerp
    /// between the start and end rotations.
    /// </summary>
    private float m_turnSpeed = 0.0f;
    /// <summary>
    /// Yaw in degrees at the previous UpdateAimingAnimationBlend call, used to measure rotation
    /// between calls.
    /// </summary>
    private float m_cacheAngle = 0f;

    /// <summary>
    /// The turn tween in progress. While it is non-null, TurnToFaceVector ignores new requests. The
    /// tween's completion clears it, and ShowSad, ShowRageIdle and the aiming-state changes drop
    /// the reference so a new turn can start.
    /// </summary>
    private DG.Tweening.Tweener m_idleFacingTween = null;

    /// <summary>
    /// Pool that ShowFeatherEffect draws feather effects from, fetched by m_feathersPoolName in
    /// OnRoomStart.
    /// </summary>
    private PoolsManagerPool m_featherPool;

    [Header( "Exhausted Feathers" )]
    [Tooltip( "Pool name for Feathers" )]
    public string m_feathersPoolName = string.Empty;
    [Tooltip( "Should the bird brace for impact when playing the rage animation" )]
    public bool m_shouldBraceWhenRaging = true;

    /// <summary>
    /// Triggers whose animations share the running cycle. While the bird is RUNNING, switching
    /// between two of them crossfades at the same cycle phase instead of restarting the clip.
    /// </summary>
    private readonly string[] m_runningSyncedAnimationTriggers = new string[] { k_collectableSuccessStateTrigger, k_collectableFailureStateTrigger, k_destructableSuccessStateTrigger, k_destructableFailureStateTrigger, k_ragingStateTrigger, k_runningStateTrigger, k_joggingStateTrigger, k_superBounceStateTrigger };
    /// <summary>
    /// Last trigger sent or crossfaded to. CrossFadeOrTriggerAnimation checks it to decide whether
    /// the outgoing animation is running-synced. The empty start value is never in the synced list.
    /// </summary>
    private string m_lastTrigger = string.Empty;

    /// <summary>
    /// Caches sibling components. m_birdController may stay null because BirdController is not a
    /// required component.
    /// </summary>
    protected sealed override void OnRoomAwake()
    {
        m_aimlineTraveller = GetComponent<AimLineTraveller>();
        m_animationSpeedController = GetComponent<AnimationSpeedController>();
        m_animator = GetComponent<Animator>();
        m_rigidBody = GetComponent<Rigidbody>();
        m_birdController = GetComponent<BirdController>();
    }

    /// <summary>
    /// Finds the mesh renderer, stores its default material, loads the overlay prefabs, fetches the
    /// feather pool, picks the theme's footstep sound and creates the hidden aimline particles.
    /// </summary>
    protected sealed override void OnRoomStart()
    {
        Maybe<Renderer> maybeRenderer = GameObjectUtils.FindComponentFromChildObject<Renderer>( gameObject, k_meshName );
        m_birdRenderer = maybeRenderer.GetValue();
        
        // A separate Material copy, so later swaps of sharedMaterial can restore the starting
        // look.
        m_defaultMaterial = new Material( m_birdRenderer.material );

        m_iceBlastOverlayPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>( k_iceBlastOverlayPrefabPath );
        m_bouncyOverlayPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>( k_bouncyOverlayPrefabPath );

        // The feather pool comes from the current room's pools manager, looked up by the
        // inspector-set pool name.
        Maybe<RoomPoolsManager> maybeRoomPoolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
        RoomPoolsManager roomPoolsManager = maybeRoomPoolsManager.GetValue();

        Maybe<PoolsManagerPool> maybeFeatherPool =  roomPoolsManager.TryGetPool( m_feathersPoolName );
        m_featherPool = maybeFeatherPool.GetValue();

        // The theme is looked up by the current scene name, and BEACH is used when the lookup
        // gives no value.
        Maybe<ThemeTypes.Theme> themeResult = AppSingleton<LevelsListSystem>.GetInstance().GetThemeOfLevel( SceneLoadSystem.GetCurrentSceneName() );
        m_theme = themeResult.GetValueOrDefault( ThemeTypes.Theme.BEACH );

        switch ( m_theme )
        {
            case ThemeTypes.Theme.BEACH:
            case ThemeTypes.Theme.SOCIAL:
                m_currentThemeFootstepSfxId = m_beachFootstepSfxId;
                break;
            case ThemeTypes.Theme.MOUNTAIN:
                m_currentThemeFootstepSfxId = m_mountainFootstepSfxId;
                break;
            case ThemeTypes.Theme.JUNGLE:
                m_currentThemeFootstepSfxId = m_jungleFootstepSfxId;
                break;
            case ThemeTypes.Theme.TOWN:
                m_currentThemeFootstepSfxId = m_townFootstepSfxId;
                break;
            case ThemeTypes.Theme.COURTYARD:
                m_currentThemeFootstepSfxId = m_courtyardFootstepSfxId;
                break;
            case ThemeTypes.Theme.CASTLE:
                m_currentThemeFootstepSfxId = m_castleFootstepSfxId;
                break;
            default:
                m_currentThemeFootstepSfxId = m_beachFootstepSfxId;
                break;
        }

        // A single particle instance is created here and reused: ShowAimlinePowerup and
        // RemoveAllPowerupEffects only move and toggle it.
        var aimlineParticleResource = AssetBundleLoaderSystem.LoadResource<GameObject>( k_aimlineParticlesName );
        m_aimlineParticles = Instantiate( aimlineParticleResource );
        m_aimlineParticles.SetActive( false );
    }

    /// <summary>
    /// Because m_velocity updates only during locomotion, this reports the last locomotion speed
    /// when another animation is active.
    /// </summary>
    public bool IsSprintVelocity()
    {
        return m_velocity > k_jogSpeedThreshold;
    }

    /// <summary>
    /// Both public aiming entry points advance the aiming state machine and then the shuffle blend.
    /// Each call handles one step, so callers drive it repeatedly while aiming.
    /// </summary>
    public void UpdateLaunchAiming()
    {
        UpdateAimingStates();
    }

    public void UpdateRageAiming()
    {
        UpdateAimingStates( true );
    }

    /// <summary>
    /// Returns animation to speed 1 with time scale not applied, and stops velocity-driven speed.
    /// OnRoomUpdate then holds the base speed at 1.
    /// </summary>
    public void ResetAnimationSpeed()
    {
        if ( m_animationSpeedController != null )
        {
            m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
            m_animationSpeedController.SetTimeScaleAffectsAnimation( false );

            m_areAnimationAndMovementSpeedProportional = false;
        }
    }

    /// <summary>
    /// A small state machine that follows the aiming system, ending with a shuffle-blend update. It
    /// does nothing at all when the aiming system or BirdController is missing.
    /// </summary>
    private void UpdateAimingStates( bool is_rage = false )
    {
        if ( SceneSingleton<AimingSystem>.GetInstance() == null )
        {
            // Aiming system has been destroyed
            return;
        }

        // Without a BirdController the launch check below cannot run, so the whole update, shuffle
        // blend included, is skipped.
        if( m_birdController == null )
        {
            return;
        }

        // Transitions: NOT_AIMING goes to BEGIN_AIMING when aiming starts; BEGIN_AIMING goes to
        // AIMING_IDLE once the aim length reaches k_turningTime; AIMING_IDLE drops back when the
        // length falls below it; and aiming stopping returns to NOT_AIMING. The transitions
        // between aiming states drop m_idleFacingTween so a fresh turn can be started.
        switch ( m_aimingState )
        {
            case AimingState.BEGIN_AIMING:              
                if ( !SceneSingleton<AimingSystem>.GetInstance().IsAiming() )
                {
                    m_aimingState = AimingState.NOT_AIMING;
                    m_isFacingCamera = false;
                    m_isAnimatingAim = false;
                }
                // For example, an aim length of 1.4 gives 1.4 / 1 = 1.4, which is at least 1, so
                // the state becomes AIMING_IDLE.
                float ratio = ( SceneSingleton<AimingSystem>.GetInstance().GetAimLength() / k_turningTime );                
                if ( ratio >= 1f )
                {
                    m_aimingState = AimingState.AIMING_IDLE;
                    m_idleFacingTween = null;
                    m_isAnimatingAim = false;
                }
                break;
            case AimingState.NOT_AIMING:
                if ( SceneSingleton<AimingSystem>.GetInstance().IsAiming() )
                {
                    m_aimingState = AimingState.BEGIN_AIMING;
                    m_idleFacingTween = null;
                    m_isAnimatingAim = false;
                }

                if ( m_isAnimatingAim == false )
                {
                    m_isAnimatingAim = true;
                }
                // After launch, when not aiming, the bird turns to face Vector3.back. This check
                // runs on every call, but TurnToFaceVector ignores calls while its tween exists.
                // On completion the pending triggers are cleared so stale shuffle triggers queued
                // during the turn don't play afterwards.
                if ( !m_isFacingCamera && m_birdController.HasBeenLaunched() )
                {
                    TurnToFaceVector( Vector3.back, () =>
                        {
                            m_isAnimatingAim = false;
                            m_isFacingCamera = true;
                            m_triggerQueue.Clear();
                        } );                    
                }
                break;
            case AimingState.AIMING_IDLE:
                if ( m_isAnimatingAim == false )
                {
                    m_isAnimatingAim = true;
                }
                if ( SceneSingleton<AimingSystem>.GetInstance().GetAimLength() < k_turningTime )
                {
                    m_aimingState = AimingState.BEGIN_AIMING;
                    m_idleFacingTween = null;
                    m_isAnimatingAim = false;
                }
                // This check comes after the aim-length check, so when aiming has stopped,
                // NOT_AIMING wins even if the length also fell below the threshold.
                if ( !SceneSingleton<AimingSystem>.GetInstance().IsAiming() )
                {
                    m_aimingState = AimingState.NOT_AIMING;
                    m_isFacingCamera = false;
                    m_isAnimatingAim = false;
                }
                break;
        }

        UpdateAimingAnimationBlend();
    }

    /// <summary>
    /// Measures yaw change since the last call and queues left, right or aiming-idle shuffle
    /// triggers. The turn tween's OnUpdate also calls it, so scripted turns shuffle too. It returns
    /// early with no powerup system or with sticky active.
    /// </summary>
    private void UpdateAimingAnimationBlend()
    {
        PowerUpSystem powerupSystem = SceneSingleton<PowerUpSystem>.GetInstance();
        if ( null == powerupSystem )
        {
            return;
        }

        // With no active powerup the type defaults to WARP, so only an active sticky powerup stops
        // shuffling.
        InventoryItemType type = powerupSystem.GetActivePowerUpType().GetValueOrDefault( InventoryItemType.POWERUP_WARP );

        if ( type == InventoryItemType.POWERUP_STICKY )
        {
            return;
        }

        var angleNow = transform.eulerAngles.y;
        var angleDelta = angleNow - m_cacheAngle;

        // Wraps the difference into -180..180. For example, a yaw going from 355 to 5 gives -350,
        // which becomes +10: a small turn to the right rather than a near full turn to the left.
        if ( Mathf.Abs( angleDelta ) > 180f )
        {
            if ( angleDelta > 0 )
                angleDelta -= 360f;
            else
                angleDelta += 360f;
        }

        m_cacheAngle = angleNow;

        // Only the sign of this value is used below. For example, a delta of +10 gives 10 / 5 = 2,
        // clamped to 1.5, so the branch taken is shuffle right.
        var clampedAngleSpeed = Mathf.Clamp( angleDelta / 5f, -1.5f, 1.5f );

        // A leftward delta switches to the left shuffle at once whenever the current direction is
        // not already LEFT, and resets the timer.
        if ( clampedAngleSpeed < 0f ) // Shuffle left
        {
            if ( m_aimingDeltaDirection != AimingMovementDirection.LEFT )
            {
                ShowShuffleLeft();
                m_aimingDeltaDirection = AimingMovementDirection.LEFT;
                m_keepShufflingTime = 0f;
            }

            switch ( m_aimingDeltaDirection )
            {
                case AimingMovementDirection.RIGHT:
                    if ( m_keepShufflingTime >= k_keepShufflingTime )
                    {
                        ShowShuffleLeft();
                        m_aimingDeltaDirection = AimingMovementDirection.LEFT;
                        m_keepShufflingTime = 0f;
                    }
                    m_keepShufflingTime += Time.getDeltaTime( Time.Channel.GAME_UNSCALED );
                    break;
                case AimingMovementDirection.LEFT:
                    m_keepShufflingTime = 0f;
                    break;
                case AimingMovementDirection.NONE:
                    ShowShuffleLeft();
                    m_aimingDeltaDirection = AimingMovementDirection.LEFT;
                    m_keepShufflingTime = 0f;
                    break;
            }
        }
        else if ( clampedAngleSpeed > 0f ) // Shuffle right
        {
            // A rightward delta switches at once from NONE. From LEFT it waits until 0.1 s of
            // unscaled time has built up in the timer while rightward deltas continue. An already
            // RIGHT direction only resets the timer.
            switch ( m_aimingDeltaDirection )
            {
                case AimingMovementDirection.LEFT:
                    if ( m_keepShufflingTime >= k_keepShufflingTime )
                    {
                        ShowShuffleRight();
                        m_aimingDeltaDirection = AimingMovementDirection.RIGHT;
                        m_keepShufflingTime = 0f;
                    }
                    m_keepShufflingTime += Time.getDeltaTime( Time.Channel.GAME_UNSCALED );
                    break;
                case AimingMovementDirection.RIGHT:
                    m_keepShufflingTime = 0f;
                    break;
                case AimingMovementDirection.NONE:
                    ShowShuffleRight();
                    m_aimingDeltaDirection = AimingMovementDirection.RIGHT;
                    m_keepShufflingTime = 0f;
                    break;
            }
        }
        else
        {
            // With no yaw change, aiming idle is queued once the timer reaches 0.1 s since it was
            // last reset, which is about six still updates at 60 fps. The timer keeps growing
            // until the next reset.
            if ( m_keepShufflingTime >= k_keepShufflingTime && m_aimingDeltaDirection != AimingMovementDirection.NONE )
            {
                ShowAimingIdle();
                m_aimingDeltaDirection = AimingMovementDirection.NONE;
            }

            m_keepShufflingTime += Time.getDeltaTime( Time.Channel.GAME_UNSCALED );
        }
    }

    /// <summary>
    /// True only when the trigger is in the running-synced list and BirdController reports RUNNING.
    /// Any other trigger, the empty start value included, gives false.
    /// </summary>
    private bool ShouldMaintainAnimationProgress( string in_trigger )
    {
        if( System.Array.Exists(m_runningSyncedAnimationTriggers, value => in_trigger == value ) )
        {
            return m_birdController.GetCurrentState() == BirdController.State.RUNNING;
        }

        return false;
    }

    /// <summary>
    /// The closure runs on a later OnRoomUpdate. Shuffles play at speed 1, unaffected by time scale
    /// and not tied to velocity.
    /// </summary>
    public void ShowShuffleLeft()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_shuffleLeftStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    public void ShowShuffleRight()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_shuffleRightStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Locomotion: the animation follows time scale, and OnRoomUpdate scales it with velocity
    /// because the proportional flag is set.
    /// </summary>
    public void ShowRunning()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_runningStateTrigger, k_runningStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    /// <summary>
    /// Flying follows time scale but keeps a fixed base speed of 1, as the proportional flag is
    /// cleared.
    /// </summary>
    public void ShowFlying()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_flyingStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    public void ShowInCannon()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_CannonInsideStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// No effect when no overlay is active. Otherwise it overrides rotation, position and scale
    /// with the swing-pole values.
    /// </summary>
    public void UpdateActivePowerupOverlayForSwingpole()
    {
        if( m_activePowerupOverlay != null )
        {
            m_activePowerupOverlay.transform.localRotation = Quaternion.identity;
            m_activePowerupOverlay.transform.localPosition = k_powerupOverlaySwingpoleOffset;
            m_activePowerupOverlay.transform.localScale = Vector3.one * k_powerupOverlaySwingpoleScalar;
        }
    }

    public void ResetActivePowerupOverlayTransform()
    {
        if( m_activePowerupOverlay != null )
        {
            m_activePowerupOverlay.transform.localPosition = Vector3.zero;
            m_activePowerupOverlay.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Clearing first drops any triggers still waiting, so the swing pole animation is the next one
    /// sent.
    /// </summary>
    public void ShowOnSwingPole()
    {
        m_triggerQueue.Clear();
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_swingPoleStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Also clears pending triggers so no earlier request plays after the exhausted animation.
    /// </summary>
    public void ShowExhausted()
    {
        m_triggerQueue.Clear();
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_exhaustedStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// in_gift is used inside the closure, so it must still exist when OnRoomUpdate runs it. A gift
    /// without a child Animator is tolerated.
    /// </summary>
    public void ShowGiftWaiting( GameObject in_gift )
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_giftingDisplayStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;

            Animator giftAnimator = in_gift.GetComponentInChildren<Animator>();
            if( giftAnimator != null )
            {
                giftAnimator.SetTrigger( m_giftDisplayTrigger );
            }
        } );
    }

    /// <summary>
    /// The completion callback is scheduled when the closure runs, not when this method is called.
    /// Its delay is the display duration plus the sent duration, so 1.5 and 2 seconds give a
    /// callback 3.5 seconds after the trigger.
    /// </summary>
    public void ShowSendingGift( GameObject in_gift, System.Action in_onComplete )
    {
        m_triggerQueue.Enqueue( () =>
            {               
                TriggerAnimation( k_giftingSentStateTrigger );

                if( m_animationSpeedController != null )
                {
                    m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                    m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
                }

                m_areAnimationAndMovementSpeedProportional = false;

                Animator giftAnimator = in_gift.GetComponentInChildren<Animator>();
                if( giftAnimator != null )
                {
                    giftAnimator.SetTrigger( m_giftSentTrigger );
                }

                // Both durations come from named constants set in the inspector, so both names
                // must be set for the delay to match the animations.
                float duration = AnimationDurationUtils.GetDurationByName(m_giftingDisplayAnimDurationName) + AnimationDurationUtils.GetDurationByName(m_giftingSentAnimDurationName);
                StartCoroutine(CoroutineUtils.Schedule(duration, in_onComplete));
            } );
    }

    /// <summary>
    /// The face layer is switched off at once, ahead of the queued trigger. The won sound plays
    /// when the closure runs.
    /// </summary>
    public void ShowHappy()
    {
        SetBlendingWeightForFaceLayer( 0f ); 

        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_happyStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;

            AppSingleton<AudioSystem>.GetInstance().Play( m_levelWonSfxId );
        } );
    }

    /// <summary>
    /// Clears pending triggers and kills every running DOTween tween, not only this bird's. That
    /// includes m_idleFacingTween, whose reference is also cleared here, so later TurnToFaceVector
    /// calls can start a new turn.
    /// </summary>
    public void ShowSad()
    {
        SetBlendingWeightForFaceLayer( 0f );

        m_triggerQueue.Clear();
        DG.Tweening.DOTween.KillAll();
        m_idleFacingTween = null;

        // Queued after the clear, so the sad trigger and fail sound are the only pending request.
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_sadStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;

            AppSingleton<AudioSystem>.GetInstance().Play( m_levelFailSfxId );
        } );
    }

    /// <summary>
    /// The fail sound plays when the closure runs. The revive trigger waits until the turn to
    /// Vector3.back finishes, or is sent at once when already facing that way. If a turn tween is
    /// still running when the closure runs, TurnToFaceVector ignores the request and the revive
    /// trigger is not sent.
    /// </summary>
    public void ShowRevive()
    {
        SetBlendingWeightForFaceLayer( 0f );

        m_triggerQueue.Enqueue( () =>
        {
            AppSingleton<AudioSystem>.GetInstance().Play( m_levelFailSfxId );

            TurnToFaceVector( Vector3.back, () =>
            {
                TriggerAnimation( k_reviveStateTrigger );

                if ( m_animationSpeedController != null )
                {
                    m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                    m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
                }

                m_areAnimationAndMovementSpeedProportional = false;
            } );
        } );
    }

    public void ShowStandUp()
    {
        SetBlendingWeightForFaceLayer( 0f );

        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_standUpStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Run stop follows time scale at speed 1 and ends velocity scaling. The run finish sound plays
    /// with the trigger.
    /// </summary>
    public void ShowRunStop()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_runStopStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = false;

            AppSingleton<AudioSystem>.GetInstance().Play( m_runFinishSfxId );
        } );
    }

    public void ShowAimingIdle()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_aimingIdleStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    public void ShowStuck()
    {
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_stickyStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Clears pending triggers so entering is the next animation sent.
    /// </summary>
    public void ShowEntering()
    {
        m_triggerQueue.Clear();
        m_triggerQueue.Enqueue( () =>
        {
            TriggerAnimation( k_birdEnteringStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Dropping m_idleFacingTween lets a later TurnToFaceVector start a new turn. The tween it
    /// referenced is not stopped here.
    /// </summary>
    public void ShowRageIdle()
    {       
        m_triggerQueue.Enqueue( () =>
        {
            m_idleFacingTween = null;
            
            TriggerAnimation( k_rageIdleStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Raging crossfades in phase when coming from another running-synced animation while running,
    /// and otherwise triggers. Its speed follows velocity.
    /// </summary>
    public void ShowRaging()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_ragingStateTrigger, k_ragingStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    public void ShowJogging()
    {       
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_joggingStateTrigger, k_joggingStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    /// <summary>
    /// Super bounce is in the running-synced list, so it can crossfade from running without
    /// resetting the cycle.
    /// </summary>
    public void ShowBouncyPowerupAnim()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_superBounceStateTrigger, k_superBounceStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    /// <summary>
    /// Resetting the direction to NONE makes the next yaw change after rage start queue a shuffle
    /// at once.
    /// </summary>
    public void ShowRageActivating()
    {
        m_triggerQueue.Enqueue( () =>
        {
            m_aimingDeltaDirection = AimingMovementDirection.NONE;

            TriggerAnimation( k_rageStartStateTrigger );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( false );
            }

            m_areAnimationAndMovementSpeedProportional = false;
        } );
    }

    /// <summary>
    /// Plays only the impact sound, straight away and not through the queue, so the current
    /// animation is untouched.
    /// </summary>
    public void ShowColliding()
    {
        AppSingleton<AudioSystem>.GetInstance().Play( m_impactSfxId );
    }

    /// <summary>
    /// Brace triggers are sent directly, never crossfaded. Any value other than LEFT or RIGHT
    /// braces forward. Speed keeps following velocity during the brace.
    /// </summary>
    public void ShowRunningBracing( BirdController.ImpactBraceType in_type )
    {
        m_triggerQueue.Enqueue( () =>
        {
            // Reset the footstep timer so that no footstep plays during the brace
            m_footstepTimer = 0f;

            switch ( in_type )
            {
                case BirdController.ImpactBraceType.LEFT:
                    TriggerAnimation( k_braceLeftStateTrigger );
                    break;
                case BirdController.ImpactBraceType.RIGHT:
                    TriggerAnimation( k_braceRightStateTrigger );
                    break;
                default:
                    TriggerAnimation( k_braceForwardStateTrigger );
                    break;
            }

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    /// <summary>
    /// The four slow-motion objective animations are running-synced, so they keep the running phase
    /// when reached from running.
    /// </summary>
    public void ShowCollectableSuccess()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_collectableSuccessStateTrigger, k_collectableSuccessStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    public void ShowCollectableFailure()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_collectableFailureStateTrigger, k_collectableFailureStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    public void ShowDestructableSuccess()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_destructableSuccessStateTrigger, k_destructableSuccessStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    public void ShowDestructableFailure()
    {
        m_triggerQueue.Enqueue( () =>
        {
            CrossFadeOrTriggerAnimation( k_destructableFailureStateTrigger, k_destructableFailureStateName );

            if ( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }

            m_areAnimationAndMovementSpeedProportional = true;
        } );
    }

    /// <summary>
    /// Crossfades when the last and the new trigger are both running-synced, the bird is RUNNING
    /// and layer 0 has a clip. The new state then starts at the same point in its cycle. Otherwise
    /// it falls back to SetTrigger and resets the footstep timer.
    /// </summary>
    public void CrossFadeOrTriggerAnimation( string in_trigger, string in_stateName )
    {
        if( ShouldMaintainAnimationProgress( m_lastTrigger ) && ShouldMaintainAnimationProgress( in_trigger ) && m_animator.GetCurrentAnimatorClipInfo( 0 ).Length > 0 )
        {
            // Cross-fade to the trigger animation, and maintain the progress of the animation frame
            m_lastTrigger = in_trigger;

            if( m_animator != null )
            {            
                // The offset is the fractional normalized time times the clip length. For example,
                // normalizedTime 2.3 on a 0.8 s clip gives 0.3 × 0.8 = 0.24 s. The fade lasts 0.1
                // s times the base speed, so 0.2 s at speed 2.
                m_animator.CrossFadeInFixedTime( in_stateName, k_runningStateCrossfadeTime * m_animationSpeedController.GetBaseSpeed(), 0, m_animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime % 1f * m_animator.GetCurrentAnimatorClipInfo( 0 )[0].clip.length  );            
            }
        }
        else
        {
            m_footstepTimer = 0f;
            TriggerAnimation( in_trigger );
        }
    }

    /// <summary>
    /// m_lastTrigger is recorded even when there is no animator, so the crossfade decision still
    /// follows the requested sequence.
    /// </summary>
    public void TriggerAnimation( string in_trigger )
    {
        m_lastTrigger = in_trigger;
        if ( m_animator != null )
        {
            m_animator.SetTrigger( in_trigger );
        }
    }

    public void EndFinalObjectiveNearAnimation()
    {
        m_objectiveProgress = FinalObjectiveCeremonyController.Progress.INACTIVE;
    }

    /// <summary>
    /// Chooses the slow-motion reaction from the room's objective type and the ceremony's progress.
    /// It does nothing when the progress has not changed since the last call, so it can be called
    /// every frame.
    /// </summary>
    public void ShowFinalObjectiveNearAnimation()
    {
        ObjectiveUtils.ObjectiveTypes objectiveType = AppSingleton<ObjectiveSystem>.GetInstance().GetCurrentRoomObjectiveType();
        
        FinalObjectiveCeremonyController.Progress progress = SceneSingleton<FinalObjectiveCeremonyController>.GetInstance().GetSlowMoProgress();

        
        if( progress == m_objectiveProgress ) 
        { 
            return; 
        }
        m_objectiveProgress = progress;

        switch ( objectiveType )
        {
            // Destroy and collect objectives map FAILED to the failure animation. Every other
            // progress, INACTIVE included, maps to success.
            case ObjectiveUtils.ObjectiveTypes.DESTROY:
                switch ( progress )
                {
                    case FinalObjectiveCeremonyController.Progress.FAILED:
                        ShowDestructableFailure();
                        break;
                    default:
                        ShowDestructableSuccess();
                        break;
                }
                break;
            case ObjectiveUtils.ObjectiveTypes.COLLECT:
                switch ( progress )
                {
                    case FinalObjectiveCeremonyController.Progress.FAILED:
                        ShowCollectableFailure();
                        break;
                    default:
                        ShowCollectableSuccess();
                        break;
                }                
                break;
            // Other objective types use only the face layer. INACTIVE and any unlisted progress
            // change nothing, though the progress is still recorded.
            default:
                switch( progress )
                {
                    case FinalObjectiveCeremonyController.Progress.FAILED:
                        ShowSadFace();
                        SetFaceLayerFullOn();
                        break;
                    case FinalObjectiveCeremonyController.Progress.IN_PROGRESS:
                        ShowHappyFace();
                        SetFaceLayerBlendByDistance();
                        break;
                    case FinalObjectiveCeremonyController.Progress.SUCCESSFUL:
                        ShowHappyFace();
                        SetFaceLayerFullOn();
                        break;
                }
                break;
        }               
    }

    /// <summary>
    /// Sends the slow-motion face trigger and makes the animation follow time scale. Base speed and
    /// the proportional flag are left as they were.
    /// </summary>
    public void ShowHappyFace()
    {
        m_triggerQueue.Enqueue( () =>
        {
            if( m_animator != null )
            {
                m_animator.SetTrigger( k_happySlowMoTrigger );
            }

            if( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }
        } );
    }

    public void ShowSadFace()
    {
        m_triggerQueue.Enqueue( () =>
        {
            if( m_animator != null )
            {
                m_animator.SetTrigger( k_sadSlowMoTrigger );
            }

            if( m_animationSpeedController != null )
            {
                m_animationSpeedController.SetTimeScaleAffectsAnimation( true );
            }
        } );
    }

    /// <summary>
    /// Does nothing without an animator. All face-layer helpers go through here.
    /// </summary>
    private void SetBlendingWeightForFaceLayer( float in_weight )
    {
        if( m_animator != null )
        {
            m_animator.SetLayerWeight( k_faceLayerIndex, in_weight );
        }
    }

    public void SetFaceLayerFullOn()
    {
        SetBlendingWeightForFaceLayer( 1f );
    }

    public void SetFaceLayerFullOff()
    {
        SetBlendingWeightForFaceLayer( 0f );
    }

    /// <summary>
    /// Spawns a feather effect at the bird's position with zero rotation and unit scale, using the
    /// pool's own name.
    /// </summary>
    public void ShowFeatherEffect()
    {
        m_featherPool.GetPooledObject( m_featherPool.name, gameObject.transform.position, Vector3.zero, Vector3.one );        
    }

    /// <summary>
    /// Weight rises as the objective pair's two objects close in: (10 − distance) × 0.1. A distance
    /// of 4 gives 0.6, 0 gives 1, and 10 or more gives 0. Nothing changes without an objective
    /// system or a pair.
    /// </summary>
    public void SetFaceLayerBlendByDistance()
    {
        if( AppSingleton<ObjectiveSystem>.GetInstance() == null )
        {
            return;
        }

        ObjectiveSystem.AttackerObjectivePair attackerObjective = AppSingleton<ObjectiveSystem>.GetInstance().GetAttackerObjectivePair();

        if( attackerObjective != null )
        {
            float distanceInMeters = Mathf.Min( ( attackerObjective.m_target.transform.position - attackerObjective.m_attacker.transform.position ).magnitude, k_faceHappyDistanceMax );
            float weight = ( k_faceHappyDistanceMax - distanceInMeters ) * 0.1f;

            SetBlendingWeightForFaceLayer( weight );
        }
    }

    /// <summary>
    /// Non-powerup types log an error and change nothing. All effects are removed first, so only
    /// one effect shows at a time. A type that passes the check but has no case below ends up with
    /// no effect.
    /// </summary>
    public void ShowPowerup( InventoryItemType in_powerupType )
    {
        if ( !InventoryItemTypeUtils.IsPowerUpType( in_powerupType ) )
        {
            LogUtils.ErrorLog( GetType() + "::ShowPowerup - Cannot show effect for non-powerup type " + in_powerupType.ToString() );
            return;
        }

        RemoveAllPowerupEffects();

        switch ( in_powerupType )
        {
            case InventoryItemType.POWERUP_AIMLINE:
                ShowAimlinePowerup();
                break;
            case InventoryItemType.POWERUP_BOUNCY:
                ShowBouncyPowerup();
                break;
            case InventoryItemType.POWERUP_ICEWAND:
                ShowIceBlastPowerup();
                break;
            case InventoryItemType.POWERUP_STICKY:
                ShowStickyPowerup();
                break;
            case InventoryItemType.POWERUP_WARP:
                ShowWarpPowerup();
                break;
        }
    }

    /// <summary>
    /// Calls the removal for each kind in turn and then hides the aimline particles. The overlay is
    /// destroyed at most once, since later calls find it null.
    /// </summary>
    public void RemoveAllPowerupEffects()
    {
        TryRemovePowerupEffect( InventoryItemType.POWERUP_STICKY );
        TryRemovePowerupEffect( InventoryItemType.POWERUP_WARP );
        TryRemovePowerupEffect( InventoryItemType.POWERUP_BOUNCY );
        TryRemovePowerupEffect( InventoryItemType.POWERUP_ICEWAND );

        m_aimlineParticles.SetActive( false );
    }

    /// <summary>
    /// Buff types share removal with their base powerups. Sticky and warp restore the default
    /// material, and every other type destroys the active overlay.
    /// </summary>
    public void TryRemovePowerupEffect( InventoryItemType in_powerupType )
    {
        switch ( in_powerupType )
        {
            case InventoryItemType.POWERUP_STICKY:
            case InventoryItemType.POWERUP_WARP:
            case InventoryItemType.POWERUPBUFF_STICKY:
            case InventoryItemType.POWERUPBUFF_WARP:
                
                // Remove material modifications
                m_birdRenderer.sharedMaterial = m_defaultMaterial;

                break;
            case InventoryItemType.POWERUP_BOUNCY:
            case InventoryItemType.POWERUPBUFF_BOUNCY:

                // Remove model overlay
                DestroyActivePowerupOverlay();

                // Clearing the renderer stops OnRoomUpdate spinning an overlay that no longer
                // exists.
                m_bouncyRenderer = null;
                break;
            default:
                // Remove active model overlay if present
                DestroyActivePowerupOverlay();
                break;
        }
    }

    /// <summary>
    /// Destroys the overlay and nulls the reference, so the null checks elsewhere see that no
    /// overlay is active.
    /// </summary>
    private void DestroyActivePowerupOverlay()
    {
        if ( m_activePowerupOverlay != null )
        {
            Destroy( m_activePowerupOverlay );
            m_activePowerupOverlay = null;
        }
    }

    /// <summary>
    /// The particles are moved to the bird once and are not parented, so they stay where they were
    /// placed.
    /// </summary>
    private void ShowAimlinePowerup()
    {
        m_aimlineParticles.transform.position = transform.position;
        m_aimlineParticles.SetActive( true );
    }

    /// <summary>
    /// sharedMaterial swaps the renderer's material reference; m_defaultMaterial is assigned back
    /// on removal.
    /// </summary>
    private void ShowStickyPowerup()
    {
        m_birdRenderer.sharedMaterial = m_stickyMaterial;
    }

    private void ShowWarpPowerup()
    {
        m_birdRenderer.sharedMaterial = m_warpMaterial;        
    }

    /// <summary>
    /// The spin in OnRoomUpdate turns around the bounds centre of the first Renderer found inside
    /// the new overlay.
    /// </summary>
    private void ShowBouncyPowerup()
    {       
        Instantiate3DOverlay( m_bouncyOverlayPrefab );

        m_bouncyRenderer = m_activePowerupOverlay.GetComponentInChildren<Renderer>();
    }

    private void ShowIceBlastPowerup()
    {
        Instantiate3DOverlay( m_iceBlastOverlayPrefab );
    }

    /// <summary>
    /// Instantiates the prefab, parents it to the bird keeping its world pose, then moves it onto
    /// the bird's position. It overwrites m_activePowerupOverlay without destroying the old one, so
    /// callers remove effects first.
    /// </summary>
    private GameObject Instantiate3DOverlay( GameObject in_prefab )
    {
        var instance = Instantiate( in_prefab );

        var cTransform = instance.transform;
        cTransform.SetParent( transform );

        // All powerup overlays are authored in the prefab at the bird's world space
        cTransform.position = transform.position;

        m_activePowerupOverlay = instance;

        return instance;
    }

    /// <summary>
    /// Turns to face in_facing over in_turnSpeed seconds. Calls made while a turn is running are
    /// ignored, callback included. When the bird already faces that way the callback runs at once.
    /// </summary>
    public void TurnToFaceVector( Vector3 in_facing, System.Action in_completionCallback = null, float in_turnSpeed = k_turningTime )
    {
        if( m_idleFacingTween == null )
        {
            Quaternion endRotation = Quaternion.LookRotation( in_facing );
            Quaternion originalRotation = transform.localRotation;

            if ( transform.localRotation != endRotation )
            {
                m_turnSpeed = 0f;
                // Tweens m_turnSpeed from 0 to 1 linearly. isIndependentUpdate makes DOTween
                // ignore Unity's time scale, so turns keep their length in slow motion.
                m_idleFacingTween = DG.Tweening.DOTween.To( () => m_turnSpeed, speed => m_turnSpeed = speed, 1f, in_turnSpeed ).SetUpdate( DG.Tweening.UpdateType.Normal, isIndependentUpdate: true ).SetEase( DG.Tweening.Ease.Linear ).OnComplete( () =>
                {
                    // On completion the rotation snaps to the exact target and the tween reference
                    // is cleared before the callback. A callback can therefore start another turn.
                    transform.localRotation = endRotation;
                    m_idleFacingTween = null;
                    if ( in_completionCallback != null )
                    {
                        in_completionCallback();
                    }
                } ).OnUpdate( () => 
                {
                    // Each tween step runs the shuffle blend before rotating, so the yaw change it
                    // measures is the previous step's.
                    UpdateAimingAnimationBlend();
                    transform.localRotation = Quaternion.Slerp( originalRotation, endRotation, m_turnSpeed );
                } );
            }
            else if ( in_completionCallback != null )
            {
                in_completionCallback();
            }
        }
    }

    /// <summary>
    /// Runs one queued animation request, then updates animation speed and footsteps, then spins
    /// the bouncy overlay.
    /// </summary>
    protected sealed override void OnRoomUpdate()
    {
        // Process any triggers we have waiting to be sent to the animator
        if( m_triggerQueue.Count > 0 )
        {
            // Only one request runs per update, so several Show calls in a frame reach the
            // animator on successive updates, each trigger a frame apart.
            var triggerAction = m_triggerQueue.Dequeue();
            triggerAction();
        }        

        if ( m_areAnimationAndMovementSpeedProportional )
        {
            if ( AimLineTraveller.IsGameObjectAimLineTravelling( gameObject ) )
            {
                // Speed comes from the aimline traveller while it moves the bird, and from the
                // rigidbody otherwise.
                m_velocity = m_aimlineTraveller.GetCurrentTravellingVelocity().magnitude;
            }
            else
            {
                m_velocity = m_rigidBody.velocity.magnitude;
            }

            // For example, 2.8125 m/s gives a ratio of 0.5, so the animation plays at half speed.
            float speedMetersPerSecondRatio = m_velocity / k_defaultSpeed;
            m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( speedMetersPerSecondRatio );

            // Time scale is applied after the animation speed is set, so it affects only the
            // footstep interval.
            speedMetersPerSecondRatio = speedMetersPerSecondRatio * SceneSingleton<TimeScaleSystem>.GetInstance().GetActiveScale( Time.Channel.GAME_NONDEFERRABLE );

            if ( AppSingleton<AudioSystem>.GetInstance() != null && !string.IsNullOrEmpty( m_currentThemeFootstepSfxId ) )
            {
                m_footstepTimer += Time.getDeltaTime( Time.Channel.GAME );

                // The interval is the period divided by the ratio. A 0.4 s period at ratio 2 gives
                // a step every 0.2 s. A ratio of 0 never steps.
                if ( speedMetersPerSecondRatio > 0f && m_footstepTimer >= ( m_footstepPeriod / speedMetersPerSecondRatio ) )
                {
                    if( !string.IsNullOrEmpty( m_currentThemeFootstepSfxId ) ) 
                    {
                        AppSingleton<AudioSystem>.GetInstance().Play( m_currentThemeFootstepSfxId );
                    }
                    // Subtracting rather than zeroing keeps the leftover time, so steps stay
                    // evenly spaced when a frame overshoots.
                    m_footstepTimer -= ( m_footstepPeriod / speedMetersPerSecondRatio );
                }
            }
        }
        else
        {
            // Outside locomotion the base speed is held at 1 on every update.
            m_animationSpeedController.SetBaseSpeedAndUpdateAnimationSpeed( 1f );
        }

        // The aimline traveller's velocity replaces the rigidbody's while it moves the bird, the
        // same as for animation speed.
        float velocitySqrMagnitude = m_rigidBody.velocity.sqrMagnitude;

        if ( AimLineTraveller.IsGameObjectAimLineTravelling( gameObject ) )
        {
            velocitySqrMagnitude = m_aimlineTraveller.GetCurrentTravellingVelocity().sqrMagnitude;
        }

        if ( velocitySqrMagnitude > 0f && m_bouncyRenderer != null )
        {
            // The angle grows with squared speed. At 3 m/s and a 0.016 s frame, 0.016 × 1 × 9 =
            // 0.144 degrees, about the bird's right axis.
            float angleDelta = Time.getDeltaTime( Time.Channel.GAME_UNSCALED ) * k_bouncyRotationSpeed * velocitySqrMagnitude;

            m_activePowerupOverlay.transform.RotateAround( m_bouncyRenderer.bounds.center, transform.right, angleDelta );
        }
    }

    /// <summary>
    /// Shuffle direction last queued by the aiming blend.
    /// </summary>
    public enum AimingMovementDirection
    {
        NONE = 0,
        LEFT = 1,
        RIGHT = 2,
        TOTAL = 3,
    }

    /// <summary>
    /// Aiming phases followed by UpdateAimingStates.
    /// </summary>
    private enum AimingState
    {
        BEGIN_AIMING = 0,
        NOT_AIMING = 1,
        AIMING_IDLE = 2,
    }
}
