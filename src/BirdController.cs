using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The launched bird's state machine. The bird moves along aim lines with its AimLineTraveller:
/// the player's aim line first, then lines generated from its velocity until it comes to rest.
/// Each launch spends a turn; at rest it is aimed again while turns are left and is exhausted
/// otherwise. Swingpoles and cannons take it over through its Swingball and Cannonball, a sticky
/// power-up through StartStuck, and a rage through its RageController.
/// </summary>
[RequireComponent(typeof(AimLineTraveller))]
[RequireComponent(typeof(SpeedData))]
[RequireComponent(typeof(TurnsController))]
[RequireComponent(typeof(BirdViewController))]
public class BirdController : RoomBehaviour, IAimLineTravellerInwardCollision
{
	public enum State
	{
		IDLE,
		AIMING,
		RUNNING,
		FLYING,
		SWINGPOLE,
		CANNON,
		EXHAUSTED
	}

	public enum GroundState
	{
		AIRBORNE,
		RUNNING
	}

	public enum ImpactBraceType
	{
		LEFT,
		RIGHT
	}

	/// <summary>
	/// Tutorial settings; static, so they apply to every bird until ResetCommands.
	/// </summary>
	public class Command
	{
		public bool IgnoreAimLineInvalidation;
	}

	/// <summary>
	/// Below this speed a bird with nothing left to travel counts as at rest.
	/// </summary>
	private const float k_restSpeed = 0.1f;
	/// <summary>
	/// A generated line shorter than this makes no progress, so the bird counts as at rest.
	/// </summary>
	private const float k_minTravelDistance = 0.01f;
	private const float k_standUpDelay = 2.0f;

	private static bool s_ignoreAimLineInvalidation = false;

	public event Action OnBounce = () => { };

	private State m_state = State.IDLE;
	private GroundState m_groundState = GroundState.RUNNING;

	private bool m_initialised = false;
	private bool m_hasBeenLaunched = false;
	private bool m_turnsDisplayInitialised = false;
	private bool m_isAimingSession = false;
	private bool m_isRageAiming = false;
	private bool m_isRaging = false;
	private bool m_rageAvailable = true;
	private bool m_rageLocked = false;
	private bool m_isStuck = false;
	private bool m_roomComplete = false;
	private bool m_continueTravel = false;

	private float m_maxLaunchAngle = 360f;
	private float m_distanceTravelled = 0f;
	private int m_numBounces = 0;
	private Vector3 m_lastPosition;

	private AimLineTraveller m_traveller;
	private AimLine m_travelAimLine;
	private BirdViewController m_view;
	private Rigidbody m_rigidBody;
	private SphereCollider m_sphereCollider;
	private SpeedData m_speedData;
	private TurnsController m_turnsController;
	private RageController m_rageController;
	private RageStorage m_rageStorage;
	private ExhaustedEvent m_exhaustedEvent;
	private VelocityChangedEvent m_velocityChangedEvent;
	private Launcherball m_launcherball;
	private Coroutine m_standUpCoroutine;

	public static void ExecuteCommand(Command in_command)
	{
		s_ignoreAimLineInvalidation = in_command.IgnoreAimLineInvalidation;
	}

	public static void ResetCommands()
	{
		s_ignoreAimLineInvalidation = false;
	}

	protected sealed override void OnRoomAwake()
	{
		Initialise();
	}

	/// <summary>
	/// Also run from the first public call, since the launcher can start aiming before the room
	/// has woken a new bird.
	/// </summary>
	private void Initialise()
	{
		if (m_initialised)
		{
			return;
		}
		m_initialised = true;

		m_traveller = GetComponent<AimLineTraveller>();
		m_view = GetComponent<BirdViewController>();
		m_rigidBody = GetComponent<Rigidbody>();
		m_sphereCollider = GetComponent<SphereCollider>();
		m_speedData = GetComponent<SpeedData>();
		m_turnsController = GetComponent<TurnsController>();
		m_rageController = GetComponent<RageController>();
		m_rageStorage = GetComponent<RageStorage>();
		m_exhaustedEvent = GetComponent<ExhaustedEvent>();
		m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
		m_launcherball = GetComponent<Launcherball>();

		GameObject travelAimLineObject = new GameObject("BirdTravelAimLine");
		travelAimLineObject.transform.SetParent(transform, false);
		m_travelAimLine = travelAimLineObject.AddComponent<AimLine>();

		m_traveller.TravelEndedEvent += OnTravelEnded;
		if (m_rageStorage != null)
		{
			m_rageStorage.OnRageAvailable += in_source => OfferRage();
		}

		Swingball swingball = GetComponent<Swingball>();
		if (swingball != null)
		{
			swingball.OnLoaded += OnSwingpoleLoaded;
			swingball.OnLaunched += OnSwingpoleLaunched;
		}
		Cannonball cannonball = GetComponent<Cannonball>();
		if (cannonball != null)
		{
			cannonball.OnLoaded += OnCannonLoaded;
			cannonball.OnLaunched += OnCannonLaunched;
		}
		ImpactEarlyWarning impactWarning = GetComponent<ImpactEarlyWarning>();
		if (impactWarning != null)
		{
			impactWarning.ImpactWarning += OnImpactWarning;
		}

		m_lastPosition = transform.position;
	}

	protected sealed override void OnObjectDestroy()
	{
		if (m_traveller != null)
		{
			m_traveller.TravelEndedEvent -= OnTravelEnded;
		}
		CancelAimingSession();
	}

	protected sealed override void OnRoomUpdate()
	{
		Initialise();

		if (m_state == State.AIMING && m_view != null)
		{
			if (m_isRageAiming)
			{
				m_view.UpdateRageAiming();
			}
			else
			{
				m_view.UpdateLaunchAiming();
			}
		}

		if (m_state == State.RUNNING || m_state == State.FLYING)
		{
			m_distanceTravelled += Vector3.Distance(transform.position, m_lastPosition);

			if (m_traveller.IsTravelling())
			{
				SetGroundState(m_traveller.IsAirborne() ? GroundState.AIRBORNE : GroundState.RUNNING);
			}
			else if (m_continueTravel)
			{
				ContinueTravel();
			}
		}
		m_lastPosition = transform.position;
	}

	// --- Aiming and launching ---

	/// <summary>
	/// Puts an unlaunched bird on the launcher and lets the player aim it.
	/// </summary>
	public void StartLaunchReadyToAim(float in_maxLaunchAngle)
	{
		Initialise();
		m_maxLaunchAngle = in_maxLaunchAngle;

		if (!m_hasBeenLaunched)
		{
			LauncherSystem launcher = SceneSingleton<LauncherSystem>.GetInstance();
			transform.position = launcher.GetLauncherPosition();
			transform.forward = launcher.GetLauncherDirection();
			m_lastPosition = transform.position;
			m_view.ShowEntering();
		}

		if (!m_turnsDisplayInitialised)
		{
			// InitTurnsDisplay resets the turns itself and must only run once per bird.
			m_turnsDisplayInitialised = true;
			TurnsIndicatorController turnsIndicator = SceneSingleton<TurnsIndicatorController>.GetInstance();
			if (turnsIndicator != null)
			{
				turnsIndicator.InitTurnsDisplay(m_turnsController, this);
			}
			else
			{
				m_turnsController.PerformReset();
			}
		}

		BeginTurnAiming();
	}

	private void BeginTurnAiming()
	{
		SetState(State.AIMING);
		m_view.ShowAimingIdle();
		StartLaunchAimingSession();
		OfferRage();
		SetAimReminderActive(true);
		if (m_launcherball != null)
		{
			m_launcherball.NotifyReadyToAim();
		}
	}

	private void StartLaunchAimingSession()
	{
		m_isAimingSession = true;
		m_isRageAiming = false;
		SceneSingleton<AimingSystem>.GetInstance().StartAiming(InputSubscribers.k_launchable, transform, null, null, OnLaunchAimReleased, m_speedData.GetLaunchSpeed(), GetColliderRadius(), AimingSystem.AimingType.FULL_POWER, m_maxLaunchAngle);
	}

	private void OnLaunchAimReleased(AimingSystem.AimingResult in_result, AimLine in_aimLine, float in_distance)
	{
		m_isAimingSession = false;
		if (m_state != State.AIMING)
		{
			return;
		}

		if (in_result == AimingSystem.AimingResult.CANCELLED)
		{
			// A tap (a release without a drag) while the rage is available activates it.
			if (InSceneState(SceneSingleton<RageAvailableState>.GetInstance()))
			{
				SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<RageActivatingState>.GetInstance());
				return;
			}
			// The aiming system ends its session on every release, so a new one is started.
			StartLaunchAimingSession();
			return;
		}

		Launch(in_aimLine);
	}

	private void Launch(AimLine in_aimLine)
	{
		SetAimReminderActive(false);
		m_hasBeenLaunched = true;
		m_turnsController.DecrementTurns();
		StartMoving(GroundState.RUNNING);

		StickyPowerUp sticky = GetStuckStickyPowerUp();
		if (sticky != null)
		{
			sticky.LaunchFromStuck(in_aimLine);
		}
		else
		{
			StartTravelling(in_aimLine);
			if (m_velocityChangedEvent != null)
			{
				m_velocityChangedEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
			}
		}

		if (m_launcherball != null)
		{
			m_launcherball.NotifyLaunched();
		}
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_FIRED, new string[] { name });
	}

	/// <summary>
	/// Undoes aiming when the bird is taken off the launcher; the bird waits to be aimed again.
	/// </summary>
	public void CancelAimingExternal()
	{
		if (m_state != State.AIMING)
		{
			return;
		}
		if (m_isRageAiming && m_rageController != null)
		{
			m_rageController.CancelRageAiming();
		}
		CancelAimingSession();
		SetAimReminderActive(false);
		SetState(State.IDLE);
	}

	private void CancelAimingSession()
	{
		if (m_isAimingSession && SceneSingleton<AimingSystem>.GetInstance() != null)
		{
			SceneSingleton<AimingSystem>.GetInstance().CancelAiming();
		}
		m_isAimingSession = false;
		m_isRageAiming = false;
	}

	// --- Travelling ---

	private void StartTravelling(AimLine in_aimLine)
	{
		m_continueTravel = false;
		m_traveller.SetAimLine(in_aimLine);
		m_traveller.SetIgnoreAimLineInvalidation(ShouldIgnoreAimLineInvalidation());
		m_traveller.StartTravelling();
	}

	/// <summary>
	/// Whatever ended the last line, a moving bird goes on along a line generated from its
	/// velocity; handled in the update, outside the traveller's own callbacks.
	/// </summary>
	private void OnTravelEnded(AimLine in_aimLine, AimLineTraveller.EndReason in_reason)
	{
		bool finished = in_reason == AimLineTraveller.EndReason.FINISHED && in_aimLine != null;
		if (m_isRaging)
		{
			// Chuck's rage goes on from a junction with a fresh aim.
			if (finished && in_aimLine.GetTerminusType() == AimLine.TerminusType.JUNCTION && m_rageController is ChuckRageController)
			{
				// Chuck restarts its own rage aiming there; only the player's input is needed.
				StartRageAimingSession(false);
				return;
			}
			StopRaging();
		}

		if (m_state != State.RUNNING && m_state != State.FLYING)
		{
			return;
		}

		if (finished && in_aimLine.GetTerminusType() == AimLine.TerminusType.REST)
		{
			OnCameToRest();
			return;
		}
		m_continueTravel = true;
	}

	private void ContinueTravel()
	{
		m_continueTravel = false;
		Vector3 velocity = m_rigidBody != null ? m_rigidBody.velocity : Vector3.zero;
		if (velocity.magnitude < k_restSpeed)
		{
			OnCameToRest();
			return;
		}

		AimLineGenerator.GenerateAimLineForObject(gameObject, velocity, m_groundState == GroundState.AIRBORNE, new AimLineGenerator.ExtentParameters(), m_travelAimLine);
		if (m_travelAimLine.GetTotalDistance() < k_minTravelDistance)
		{
			OnCameToRest();
			return;
		}
		StartTravelling(m_travelAimLine);
	}

	private void OnCameToRest()
	{
		m_continueTravel = false;
		if (m_rigidBody != null)
		{
			m_rigidBody.velocity = Vector3.zero;
		}
		if (!m_isStuck)
		{
			m_view.ShowRunStop();
		}

		if (m_roomComplete)
		{
			SetState(State.IDLE);
			m_view.ShowHappy();
		}
		else if (m_turnsController.GetTurnsLeft() > 0)
		{
			BeginTurnAiming();
		}
		else
		{
			Exhaust();
		}
	}

	public bool CheckHasStopped()
	{
		return m_state != State.RUNNING && m_state != State.FLYING && m_state != State.SWINGPOLE && m_state != State.CANNON;
	}

	public bool ShouldIgnoreAimLineInvalidation()
	{
		return s_ignoreAimLineInvalidation;
	}

	/// <summary>
	/// Sent by a ramp that throws the bird into the air.
	/// </summary>
	public void StartFlying()
	{
		SetGroundState(GroundState.AIRBORNE);
	}

	// --- Exhaustion and revival ---

	private void Exhaust()
	{
		SetState(State.EXHAUSTED);
		m_view.ShowExhausted();
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_EXHAUSTED, new string[] { name });
		m_standUpCoroutine = StartCoroutine(StandUpAfterDelay());
		if (m_exhaustedEvent != null)
		{
			m_exhaustedEvent.NotifyExhausted();
		}
	}

	private IEnumerator StandUpAfterDelay()
	{
		yield return new WaitForSeconds(k_standUpDelay);
		m_standUpCoroutine = null;
		m_view.ShowStandUp();
	}

	public void StopStandUpCoroutine()
	{
		if (m_standUpCoroutine != null)
		{
			StopCoroutine(m_standUpCoroutine);
			m_standUpCoroutine = null;
		}
	}

	/// <summary>
	/// Gives an exhausted bird its revive turns and lets the player aim it where it lies.
	/// </summary>
	public void Revive()
	{
		Initialise();
		StopStandUpCoroutine();
		m_turnsController.ReviveTurns();
		m_view.ShowRevive();
		if (m_exhaustedEvent != null)
		{
			m_exhaustedEvent.NotifyRevived();
		}
		BeginTurnAiming();
	}

	/// <summary>
	/// The room's objectives are done: aiming stops and the bird celebrates once it stands still.
	/// </summary>
	public void StartRoomComplete()
	{
		m_roomComplete = true;
		if (m_state == State.AIMING)
		{
			CancelAimingExternal();
			m_view.ShowHappy();
		}
	}

	// --- Swingpoles, cannons and sticky surfaces ---

	private void OnSwingpoleLoaded()
	{
		TakenOver(State.SWINGPOLE);
		m_view.ShowOnSwingPole();
	}

	private void OnCannonLoaded()
	{
		TakenOver(State.CANNON);
		m_view.ShowInCannon();
	}

	private void TakenOver(State in_state)
	{
		m_continueTravel = false;
		SetState(in_state);
		if (m_traveller.IsTravelling())
		{
			m_traveller.InterruptTravelling();
		}
	}

	/// <summary>
	/// The pole sets the release velocity after telling of the launch; the update picks it up.
	/// </summary>
	private void OnSwingpoleLaunched()
	{
		StartMoving(GroundState.RUNNING);
		m_continueTravel = true;
	}

	/// <summary>
	/// The cannon starts the bird on its own aim line.
	/// </summary>
	private void OnCannonLaunched()
	{
		StartMoving(GroundState.AIRBORNE);
	}

	public void StartStuck()
	{
		m_isStuck = true;
		m_continueTravel = false;
		if (m_traveller.IsTravelling())
		{
			m_traveller.InterruptTravelling();
		}
		m_view.ShowStuck();
		OnCameToRest();
	}

	public void StopStuck()
	{
		m_isStuck = false;
	}

	public bool IsInStuckState()
	{
		return m_isStuck;
	}

	public bool IsInSwingingState()
	{
		return m_state == State.SWINGPOLE;
	}

	private StickyPowerUp GetStuckStickyPowerUp()
	{
		PowerUpSystem powerUpSystem = SceneSingleton<PowerUpSystem>.GetInstance();
		if (!m_isStuck || powerUpSystem == null || !powerUpSystem.GetActivePowerUp().HasValue())
		{
			return null;
		}
		StickyPowerUp sticky = powerUpSystem.GetActivePowerUp().GetValue() as StickyPowerUp;
		return (sticky != null && sticky.IsStuck()) ? sticky : null;
	}

	// --- Rage ---

	public void SetRageAvailable(bool in_available)
	{
		m_rageAvailable = in_available;
	}

	/// <summary>
	/// While the launcher is aimed, a full rage that is neither locked nor spent becomes available to the player.
	/// </summary>
	private void OfferRage()
	{
		if (m_rageController != null && !m_rageLocked && m_rageAvailable && m_rageStorage.GetRageAsPercentage() >= 100f
			&& InSceneState(SceneSingleton<LauncherAimingState>.GetInstance()))
		{
			SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<RageAvailableState>.GetInstance());
		}
	}

	private static bool InSceneState(ISceneState in_state)
	{
		SceneStateSystem states = SceneSingleton<SceneStateSystem>.GetInstance();
		return in_state != null && states != null && states.GetCurrentActiveState() == in_state;
	}

	public void SetRageLocked(bool in_locked)
	{
		m_rageLocked = in_locked;
	}

	public bool IsRaging()
	{
		return m_isRaging;
	}

	/// <summary>
	/// Lets the player aim the rage, if the bird has one and it is neither locked nor spent.
	/// </summary>
	public void StartRage()
	{
		Initialise();
		if (m_rageController == null || m_rageLocked || !m_rageAvailable || m_isRaging || m_state == State.EXHAUSTED)
		{
			return;
		}
		m_rageController.OnRageActivating();
		m_view.ShowRageActivating();
		StartRageAimingSession(true);
	}

	private void StartRageAimingSession(bool in_startControllerAiming)
	{
		if (in_startControllerAiming)
		{
			m_rageController.StartRageAiming();
		}
		m_isAimingSession = true;
		m_isRageAiming = true;
		SceneSingleton<AimingSystem>.GetInstance().StartAiming(InputSubscribers.k_launchable, transform, null, OnRageAimUpdated, OnRageAimReleased, m_speedData.GetRageSpeed(), GetColliderRadius(), AimingSystem.AimingType.FULL_POWER);
	}

	private void OnRageAimUpdated(AimLine in_aimLine, float in_distance)
	{
		m_rageController.UpdateRageAiming(in_aimLine, in_distance);
	}

	private void OnRageAimReleased(AimingSystem.AimingResult in_result, AimLine in_aimLine, float in_distance)
	{
		m_isAimingSession = false;
		m_isRageAiming = false;

		if (in_result == AimingSystem.AimingResult.CANCELLED)
		{
			m_rageController.CancelRageAiming();
			if (m_isRaging)
			{
				StopRaging();
			}
			else if (m_state == State.AIMING)
			{
				StartLaunchAimingSession();
			}
			return;
		}

		SetAimReminderActive(false);
		if (!m_isRaging)
		{
			if (m_rageStorage != null)
			{
				m_rageStorage.ConsumeRage(m_rageStorage.m_intialRageTrigger, m_rageStorage.m_rageTriggerIncrease);
			}
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.RAGE_FIRED, new string[] { name });
		}
		m_isRaging = true;
		m_hasBeenLaunched = true;
		m_continueTravel = false;
		if (m_state != State.RUNNING && m_state != State.FLYING)
		{
			StartMoving(GroundState.RUNNING);
			if (m_launcherball != null)
			{
				m_launcherball.NotifyLaunched();
			}
		}
		m_view.ShowRaging();
		m_rageController.StartRage(in_aimLine);
	}

	public void StopRaging()
	{
		if (!m_isRaging)
		{
			return;
		}
		m_isRaging = false;
		m_rageController.OnRageEnded();
		// The rage spent, aiming goes on as before it.
		if (InSceneState(SceneSingleton<RageActiveState>.GetInstance()))
		{
			SceneSingleton<SceneStateSystem>.GetInstance().SetActiveState(SceneSingleton<LauncherAimingState>.GetInstance());
		}
		m_view.ResetAnimationSpeed();
		if ((m_state == State.RUNNING || m_state == State.FLYING) && !m_traveller.IsTravelling())
		{
			m_continueTravel = true;
		}
	}

	public float GetPowerLevel()
	{
		Initialise();
		return m_speedData.GetPowerLevel();
	}

	// --- Queries ---

	public State GetCurrentState()
	{
		return m_state;
	}

	public GroundState GetGroundState()
	{
		return m_groundState;
	}

	/// <summary>
	/// The escape watchdog puts back the ground state saved with the last valid position.
	/// </summary>
	public void WatchdogOverrideSetGroundState(GroundState in_groundState)
	{
		SetGroundState(in_groundState);
	}

	public bool HasBeenLaunched()
	{
		return m_hasBeenLaunched;
	}

	public float GetDistanceTravelled()
	{
		return m_distanceTravelled;
	}

	public int GetNumBounces()
	{
		return m_numBounces;
	}

	/// <summary>
	/// Picks the run or the jog by the bird's speed.
	/// </summary>
	public void SelectRunningMotionSubstate()
	{
		if (m_view.IsSprintVelocity())
		{
			m_view.ShowRunning();
		}
		else
		{
			m_view.ShowJogging();
		}
	}

	// --- Collisions ---

	public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
	{
		m_numBounces++;
		m_view.ShowColliding();
		OnBounce();
	}

	private void OnImpactWarning(float in_time, SimpleCollisionData in_collision)
	{
		if (m_state != State.RUNNING || (m_isRaging && !m_view.m_shouldBraceWhenRaging))
		{
			return;
		}
		Vector3 point = in_collision.GetCollisionPoint() ?? in_collision.m_position;
		m_view.ShowRunningBracing(Vector3.Dot(point - transform.position, transform.right) < 0f ? ImpactBraceType.LEFT : ImpactBraceType.RIGHT);
	}

	// --- Helpers ---

	private void SetState(State in_state)
	{
		m_state = in_state;
	}

	/// <summary>
	/// While the bird moves, its state follows the ground state: FLYING in the air, RUNNING on the
	/// ground.
	/// </summary>
	private void StartMoving(GroundState in_groundState)
	{
		m_groundState = in_groundState;
		m_state = in_groundState == GroundState.AIRBORNE ? State.FLYING : State.RUNNING;
		if (m_state == State.FLYING)
		{
			m_view.ShowFlying();
		}
		else
		{
			SelectRunningMotionSubstate();
		}
	}

	private void SetGroundState(GroundState in_groundState)
	{
		if (m_state == State.RUNNING || m_state == State.FLYING)
		{
			if (m_groundState != in_groundState)
			{
				StartMoving(in_groundState);
			}
		}
		else
		{
			m_groundState = in_groundState;
		}
	}

	private void SetAimReminderActive(bool in_active)
	{
		AimReminderSystem aimReminder = SceneSingleton<AimReminderSystem>.GetInstance();
		if (aimReminder != null)
		{
			aimReminder.SetAimReminderActive(in_active, false);
		}
	}

	private float GetColliderRadius()
	{
		return m_sphereCollider != null ? m_sphereCollider.radius : 0f;
	}
}
