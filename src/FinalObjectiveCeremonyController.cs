/*
 * Runs the slow-motion ceremony around the level's final objective as a four-state machine, driven
 * by Update and by Activate, Deactivate and InformGameOver. While INACTIVE, it requests the
 * FINAL_OBJECTIVE cutscene when ObjectiveSystem reports the near condition and the cooldown has
 * run out. ACTIVE holds a slow-motion time request, slowed audio and hidden score text until the
 * objective completes or the near condition has been gone for 1.5 seconds. ChangeState applies
 * each state's side effects on entry, and all timers run on unscaled game time so slow motion does
 * not stretch them.
 */
using UnityEngine;

public class FinalObjectiveCeremonyController : SceneSingleton<FinalObjectiveCeremonyController>
{
	/// <summary>
	/// Update has no case for GAME_OVER, so once reached it is left only through Activate or
	/// Deactivate.
	/// </summary>
	private enum State
	{
		ACTIVE,
		INACTIVE,
		OBJECTIVE_COMPLETE,
		GAME_OVER
	}

	public enum Progress
	{
		IN_PROGRESS,
		SUCCESSFUL,
		FAILED,
		INACTIVE
	}

	private ObjectiveSystem m_objectiveSystem;
	private CameraController m_cameraController;
	/// <summary>
	/// Held from entering ACTIVE until the state moves to INACTIVE or GAME_OVER; the null check on
	/// entry stops a second request being created.
	/// </summary>
	private TimeScaleSystem.TimeProfileRequest m_slowMotionTimeRequest;

	private float m_waitTimer;
	/// <summary>
	/// Set to 2 seconds on entering INACTIVE; it counts down while positive and blocks a new
	/// cutscene request until it reaches zero.
	/// </summary>
	private float m_cooldownTimer;

	private State m_currentState = State.INACTIVE;

	private void Start()
	{
		m_objectiveSystem = AppSingleton<ObjectiveSystem>.GetInstance();
		// Camera.main must carry a CameraController, since entering ACTIVE calls it without a null
		// check.
		m_cameraController = Camera.main.GetComponent<CameraController>();
		m_waitTimer = 1.5f;
		m_currentState = State.INACTIVE;
	}

	public Progress GetSlowMoProgress()
	{
		switch( m_currentState )
		{
			case State.OBJECTIVE_COMPLETE:
			{
				return Progress.SUCCESSFUL;
			}

			case State.GAME_OVER:
			{
				return Progress.FAILED;
			}

			case State.ACTIVE:
			{
				if( m_objectiveSystem.IsNearConditionActive() )
				{
					return Progress.IN_PROGRESS;
				}
				break;
			}
		}

		// INACTIVE, and ACTIVE without the near condition, both report FAILED.
		return Progress.FAILED;
	}

	private void Update()
	{
		if ( m_cooldownTimer > 0.0f )
		{
			m_cooldownTimer -= Time.getDeltaTime( Time.Channel.GAME_UNSCALED );
		}

		bool objectiveComplete = m_objectiveSystem.IsObjectiveComplete();
		bool nearObjectiveCondition = m_objectiveSystem.IsNearConditionActive();

		switch( m_currentState )
		{
			case State.ACTIVE:
			{
				if ( objectiveComplete )
				{
					ChangeState( State.OBJECTIVE_COMPLETE );
				}
				else if ( nearObjectiveCondition )
				{
					// Re-arming the timer each frame the near condition holds means ACTIVE ends
					// 1.5 seconds after the condition last held.
					m_waitTimer = 1.5f;
				}
				break;
			}

			case State.INACTIVE:
			{
				if ( objectiveComplete )
				{
					ChangeState( State.GAME_OVER );
					SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying( CutsceneManager.Name.FINAL_OBJECTIVE );
				}
				else if ( nearObjectiveCondition && m_cooldownTimer <= 0.0f )
				{
					SceneSingleton<CutsceneManager>.GetInstance().Request( CutsceneManager.Name.FINAL_OBJECTIVE, null );
				}
				break;
			}
		}


		// This runs after the switch in the same frame, so a state just entered loses that frame's
		// delta from its fresh timer.
		if( IsActive() )
		{
			m_waitTimer -= Time.getDeltaTime( Time.Channel.GAME_UNSCALED );

			if ( m_waitTimer <= 0.0f )
			{
				// OBJECTIVE_COMPLETE waits its 2 seconds and then finishes as GAME_OVER; an
				// expired ACTIVE falls back to INACTIVE.
				if ( m_currentState == State.OBJECTIVE_COMPLETE )
				{
					ChangeState( State.GAME_OVER );
				}
				else
				{
					ChangeState( State.INACTIVE );
				}

				SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying( CutsceneManager.Name.FINAL_OBJECTIVE );
			}
		}
	}

	private void ChangeState( State in_newState )
	{
		// Fetched before the state changes; it may hold no value, so every use checks HasValue.
		var scoreTextFlag = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<ScoreTextSystem>();

		m_currentState = in_newState;
		
		switch ( in_newState )
		{
			case State.ACTIVE:
			{
				m_cameraController.OnFinalObjectiveActivation();

				if ( m_slowMotionTimeRequest == null )
				{
					m_slowMotionTimeRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateSlowMotionTimeProfileRequest( gameObject, 0.0f, 0.0f );
				}

				m_waitTimer = 1.5f;

				AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();

				audioSystem.Play( "SlowMoEnter", 0.0f, 0 );
				audioSystem.Play( "SlowMoLoop", 0.0f, 0 );
				audioSystem.FadeChannelVolume( AudioChannel.MUSIC, 0.2f, 0.25f );
				audioSystem.ActivateLowPassFilter();

				if( scoreTextFlag.HasValue() )
				{
					scoreTextFlag.GetValue().SetShowScoreState( false );
				}	

				var maybeCurrentPlayer = SceneSingleton<LauncherSystem>.GetInstance().GetLastUsedLaunchable();
				if ( maybeCurrentPlayer.HasValue() )
				{
					var birdController = maybeCurrentPlayer.GetValue().GetComponent<BirdController>();
					if ( birdController != null && birdController.GetGroundState() == BirdController.GroundState.RUNNING )
					{
						birdController.SelectRunningMotionSubstate();
					}
				}

				break;
			}

			case State.INACTIVE:
			{
				m_cooldownTimer = 2.0f;

				if ( m_slowMotionTimeRequest != null )
				{
					m_slowMotionTimeRequest.Unrequest();
					m_slowMotionTimeRequest = null;
				}

				SceneSingleton<CutsceneManager>.GetInstance().Request( CutsceneManager.Name.WHOLE_ROOM_VIEW, null );

				AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();

				audioSystem.Play( "SlowMoInterrupt", 0.0f, 0 );
				audioSystem.Stop( "SlowMoLoop", 0.0f, 0.0f );
				audioSystem.FadeChannelVolume( AudioChannel.MUSIC, 1.0f, 0.25f );
				audioSystem.DeactivateLowPassFilter();

				if( scoreTextFlag.HasValue() )
				{
					scoreTextFlag.GetValue().SetShowScoreState( true );
				}

				break;
			}

			case State.OBJECTIVE_COMPLETE:
			{
				// The slow-motion request is kept here and released only when the state next moves
				// to INACTIVE or GAME_OVER.
				m_waitTimer = 2.0f;

				AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();

				audioSystem.Play( "SlowMoExit", 0.0f, 0 );
				audioSystem.Stop( "SlowMoLoop", 0.0f, 0.0f );
				audioSystem.FadeChannelVolume( AudioChannel.MUSIC, 1.0f, 0.25f );
				audioSystem.DeactivateLowPassFilter();

				break;
			}

			case State.GAME_OVER:
			{

				if ( m_slowMotionTimeRequest != null )
				{
					m_slowMotionTimeRequest.Unrequest();
					m_slowMotionTimeRequest = null;
				}

				AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();

				audioSystem.Play( "SlowMoExit", 0.0f, 0 );
				audioSystem.Stop( "SlowMoLoop", 0.0f, 0.0f );
				audioSystem.FadeChannelVolume( AudioChannel.MUSIC, 1.0f, 0.25f );
				audioSystem.DeactivateLowPassFilter();

				break;
			}
		}
	}

	public void InformGameOver()
	{
		// Only ACTIVE and OBJECTIVE_COMPLETE change state here; the cutscene is stopped in every
		// case.
		if ( IsActive() )
		{
			ChangeState( State.GAME_OVER );
		}

		SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying( CutsceneManager.Name.FINAL_OBJECTIVE );
	}

	public bool IsActive()
	{
		return m_currentState != State.INACTIVE && m_currentState != State.GAME_OVER;
	}

	public void Deactivate()
	{
		ChangeState( State.INACTIVE );
	}

	/// <summary>
	/// There is no guard: calling this while already ACTIVE replays the entry audio and resets the
	/// wait timer, but the slow-motion request is not duplicated.
	/// </summary>
	public void Activate()
	{
		ChangeState( State.ACTIVE );
	}
}
