using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;

/// <summary>
/// Controls the state and sequencing of the Wheel of Fortune minispin. Also
/// handles configuration of the 3d wheel and the animation of the bird.
/// </summary>
public class WoFController : MonoBehaviour
{
	private const string k_wheelOfFortune = "WheelOfFortune";
	private const string k_wheelGeometry = "Wheel_Position";
	private const string k_slotsParent = "OutcomeNodeMain";
	private const string k_bird = "Bird";
	private const string k_levelCardCamera = "LevelCardCamera";
	private const string k_continueTextName = "WoFContText";
	private const string k_respinButtonName = "WoFRespinButton";
	private const string k_proceedButtonName = "WoFGoButton";
	private const string k_canvasName = "WoFCanvas";
	private const string k_costTextName = "WoFRespinCostText";
	private const string k_wofSpinAnim = "Spinning";
	private const string k_birdSpinAnim = "Spin";
	private const string k_birdCelebrateAnim = "Celebrating";
	private const string k_spinCompleteInvoke = "OnSpinComplete";
	private const float k_tweenTime = 0.5f;
	private const float k_waitTimeNoRespin = 1.0f;

	private readonly Vector3 k_highlightZPos = new Vector3( 0.0f, 0.0f, 3.0f );
	private readonly Vector3 k_unhighlightZPos = new Vector3( 0.0f, 0.0f, 0.1f );
	private const float k_highlightScale = 3.0f;
	private const float k_naturalScale = 1.0f;
	private readonly string[] k_outcomeSpriteNames = 
	{
		"IconNothing",
		"WheelIconWind",
		"WheelIconRandom",
		"WheelIconTNT"
	};
	private const string k_disabledOutcomeSpriteName = "WOFIconCross";

	private class Slot
	{
		public Transform m_transform;
		public UISpriteSetter m_spriteSetter;
		public WoFOutcome.OutcomeType m_type;
		public bool m_isActive = true;
	}
	private int m_lastRespinCost;

	// We keep a local reference to the LevelsListSystem.LevelInfo in reference
	//  to which the wheel is being spun
	private LevelsListSystem.LevelInfo m_levelInfo;

	private Transform m_wheel;
	private Transform m_wheelGeometry;

	private Slot[] m_slots;
	private int m_chosenIndex = -1;

	private Animator m_wheelAnimator;

	private Animator m_birdAnimator;

	private Tweener m_selectedScaleAnim;
	private Tweener m_selectedMoveAnim;
	private Tweener m_respinButtonAnim;
	private Tweener m_proceedButtonAnim;
	private Tweener m_continueTextAnim;

	private RectTransform m_respinButtonTrans;
	private RectTransform m_continueTextTrans;
	private RectTransform m_proceedButtonTrans;

	private float m_onScreenBottYPos;
	private float m_onScreenTopYPos;
	private float m_offScreenBottYPos;
	private float m_offScreenTopYPos;

	private bool m_spinWheelRequested = false;
	private Action m_onCeremonyCompleteAction = () => { };

	// member variables concerning the behaviour of the Wheel of Fortune UI

	// whether or not the wheel is allowed to be respun, used to determine if there is wait time
	private bool m_allowRespin = true;

	// The current phase of the spin, including spinning, showing the result, allowing a respin
	//  or animating the bird.
	private SpinState m_currentState;

	// the time it is in the current ui state for
	private float m_currentStateTimer;

	// reference to the continue timer UI component
	private TMPro.TMP_Text m_continueText;

	private TMPro.TMP_Text m_costText;

	private int m_spinNum;

	private enum SpinState
	{
		NONE,
		SPINNING,
		SHOW_SELECTION,
		WAITING,
		WAITING_PAUSED,
		RESPIN_PREP,
		FINISH
	}
	private float m_waitTime;

	void Awake()
	{
		// search for some UI game objects

		Maybe <GameObject> opt = GameObjectUtils.FindChildByName( gameObject, k_wheelOfFortune );
		m_wheel = opt.GetValue().GetComponent <Transform>();

		opt = GameObjectUtils.FindChildByName( m_wheel.gameObject, k_wheelGeometry );
		m_wheelGeometry = opt.GetValue().GetComponent <Transform>();

		m_wheelAnimator = m_wheel.GetComponent <Animator>();

		opt = GameObjectUtils.FindChildByName( gameObject, k_slotsParent );
		Transform slotsParent = opt.GetValue().GetComponent <Transform>();

		m_slots = new Slot[ slotsParent.childCount ];
		for( int i = 0; i < m_slots.Length; ++i )
		{
			m_slots[i] = new Slot();
			m_slots[i].m_transform = slotsParent.GetChild( i ).GetComponent <Transform>();
			m_slots[i].m_spriteSetter = m_slots[i].m_transform.GetComponentInChildren <UISpriteSetter>();
		}

		opt = GameObjectUtils.FindChildByName( gameObject, k_bird );
		m_birdAnimator = opt.GetValue().GetComponent <Animator>();

		m_continueTextTrans = GameObject.Find( k_continueTextName ).GetComponent <RectTransform>();
		m_continueText = m_continueTextTrans.GetComponent <TMPro.TMP_Text>();

		m_respinButtonTrans = GameObject.Find( k_respinButtonName ).GetComponent <RectTransform>();
		m_proceedButtonTrans = GameObject.Find( k_proceedButtonName ).GetComponent <RectTransform>();

		GameObject costTextObj = GameObject.Find( k_costTextName );
		m_costText = costTextObj.GetComponent <TMPro.TMP_Text>();
	}

	private void Start()
	{
		// store the y pos for on screen anims
		m_onScreenBottYPos = m_proceedButtonTrans.localPosition.y;
		m_onScreenTopYPos = m_continueTextTrans.localPosition.y;

		// find a reference to the canvas
		Canvas canvas = GameObject.Find( k_canvasName ).GetComponent <Canvas>();
		RectTransform canvasRect = canvas.GetComponent <RectTransform>();

		float parentHeight = canvasRect.rect.height * 0.5f;

		// compute the off screen y positions
		m_offScreenTopYPos = parentHeight + ( m_continueTextTrans.rect.width * 1.1f );
		m_offScreenBottYPos = -parentHeight - ( m_proceedButtonTrans.rect.width * 1.1f );

		// start with UI off-screen until the reel deems appropriate to show it
		ShowUI( false, 0.0f );
	}

	private void PlayWheelSpinAnim()
	{
		m_wheelAnimator.Play( k_wofSpinAnim );
	}

	private void PlayBirdSpinAnimation()
	{
		m_birdAnimator.Play( k_birdSpinAnim );
	}

	// Invoked after a spin is complete
	private void OnSpinComplete()
	{
		WoFDataSystem.GetInstance().OnSpinComplete();

		// once done, move to the selection state
		ChangeState( SpinState.SHOW_SELECTION );
	}

	private void ChangeState( SpinState in_state )
	{
		m_currentState = in_state;
		m_currentStateTimer = 0.0f;

		switch( in_state )
		{
			case SpinState.SPINNING:
				m_spinNum++;
				PlayWheelSpinAnim();
				PlayBirdSpinAnimation();
				AudioSystem.GetInstance().Play( "WheelAnimSeq" );
				// Wait for 4/3 of a second since that is when the spin ends
				Invoke( k_spinCompleteInvoke, 1.333333f );
				// This is pushed on every spin, including respins.
				AnalyticsEventSystem.GetInstance().PushToUIStack( AnalyticsEventSystem.UIScreen.WOF );
				break;

			case SpinState.SHOW_SELECTION:
				// first animate the selection
				SetSlotHighlighted( true, m_chosenIndex,
									() =>
									{
										ChangeState( SpinState.WAITING );
									} );
				switch(WoFDataSystem.GetInstance().GetCurrentOutcome().GetValue())
				{
					case WoFOutcome.OutcomeType.WIND:
						AudioSystem.GetInstance().Play( "WoFCrosswinds" );
						break;
					case WoFOutcome.OutcomeType.TNT:
						AudioSystem.GetInstance().Play( "WoFTNT" );
						break;
					case WoFOutcome.OutcomeType.RANDOM:
						AudioSystem.GetInstance().Play( "WoFMystery" );
						break;
					case WoFOutcome.OutcomeType.NONE:
						AudioSystem.GetInstance().Play( "WoFNone" );
						break;
				}
				break;

			// With no respin possible the buttons stay hidden and the wait falls back to a fixed
			// one second before FINISH.
			case SpinState.WAITING:
				if( m_allowRespin )
				{
					m_waitTime = GeneralEconomyMetadata.GetWoFRespinTimerSecs();
					ShowUI( true );
				}
				else
				{
					m_waitTime = k_waitTimeNoRespin;
				}
				break;

			// RESPIN_PREP only reconfigures and spins again after the unhighlight tween finishes,
			// so the chosen index must not change before that callback runs.
			case SpinState.RESPIN_PREP:
				ShowUI( false );

				// setup the botched slot
				m_slots[m_chosenIndex].m_spriteSetter.SetSprite( k_disabledOutcomeSpriteName );
				m_slots[m_chosenIndex].m_spriteSetter.ShowSprite( true );
				m_slots[m_chosenIndex].m_isActive = false;

				// clear the selection
				SetSlotHighlighted( false, m_chosenIndex, () =>
				{
					// configure the wheel for the retry
					ConfigureWheel( m_levelInfo );
					// spin the wheel!
					ChangeState( SpinState.SPINNING );
				});
				break;

			// The analytics event is sent before the completion callback because later handlers
			// may move the flow on and never return here.
			case SpinState.FINISH:
				// Send analytic based on the result of the wheel of fortune before continuing
				// with restoring the level stuff.  We're doing this before continuing because some of the later
				// events will push the flow along to the line indefinitely, thus this one may never get called.
				AnalyticsEventSystem.GetInstance().CreateData(
					AnalyticMicroEvents.WOF_OUTCOME,
					// Add the metric information.
					WoFDataSystem.GetInstance().GetCurrentOutcome().GetValue().ToString(),
					m_levelInfo.ProgressNumber.ToString(),
					m_levelInfo.LevelName,
					m_levelInfo.IslandName,
					(m_lastRespinCost > 0).ToString(),
					m_lastRespinCost.ToString()
				);

				// before transitioning the game state to level intro, call a game event to notify
				// listeners, this is important for the tutorial
				GameEventSystem.GetInstance().TriggerEvent( "WheelOfFortuneFinished" );
				m_onCeremonyCompleteAction();
				break;
		}
	}

	private void ConfigureWheel( LevelsListSystem.LevelInfo in_levelInfo )
	{
		WoFEconomyMetadata.LevelOutcomes outcomes =
			WoFDataSystem.GetInstance().GetAvailableOutcomes( in_levelInfo );

		List <WoFOutcome.OutcomeType> typesToRemove = new List <WoFOutcome.OutcomeType>();

		// For each possible outcome, see if there are slots to fill it. If not, mark it for removal.
		for( int i = 0; i < outcomes.m_types.Length; ++i )
		{
			bool outcomeSlotUsed = false;
			for( int j = 0; j < m_slots.Length; ++j )
			{
				if( m_slots[j].m_isActive && ( m_slots[j].m_type == outcomes.m_types[i] ) )
				{
					outcomeSlotUsed = true;
					break;
				}
			}
			if( !outcomeSlotUsed )
			{
				typesToRemove.Add( outcomes.m_types[i] );
			}
		}
		// Filter out the outcomes that don't have slots
		KeyValuePair<WoFOutcome.OutcomeType[], float[]> resultPair = ArrayUtils.FilterPaired( outcomes.m_types, outcomes.m_weights,
																							  ( t ) => !typesToRemove.Contains( t ) );
		// Create outcome struct from result
		WoFEconomyMetadata.LevelOutcomes filteredOutcomes = new WoFEconomyMetadata.LevelOutcomes();
		filteredOutcomes.m_types = resultPair.Key;
		filteredOutcomes.m_weights = resultPair.Value;

		// select the result of the spin based on the weightings in the metadata
		// for this level AND the enabled slots on the wheel
		WoFOutcome.OutcomeType selection = WoFDataSystem.GetInstance().GenerateOutcomeForLevel( filteredOutcomes );

		// determine which slot was selected
		for( int i = 0; i < m_slots.Length; ++i )
		{
			if( m_slots[i].m_isActive && m_slots[i].m_type == selection )
			{
				m_chosenIndex = i;
				break;
			}
		}

		// set this result as the current outcome so other modules can know about it
		WoFDataSystem.GetInstance().SetCurrentOutcome( selection );

		// adjust the wheel on-screen to reflect the result
		AdjustWheelOrientation( m_chosenIndex );

		// A respin cannot land on the same slot twice, thus if there is only 1 outcome, no respin allowed.
		m_allowRespin = ( filteredOutcomes.m_types.Length > 1 );
	}

	/// <summary>
	/// Place the corresponding texture in each OutcomeNode UI element for the current outcomes. If there is no
	/// valid outcomes for a given slot, it will be blank instead.
	/// </summary>
	private void PopulateSlots( LevelsListSystem.LevelInfo in_levelInfo )
	{
		WoFEconomyMetadata.LevelOutcomes outcomes =
			WoFDataSystem.GetInstance().GetAvailableOutcomes( in_levelInfo );
		for( int i = 0; i < m_slots.Length; ++i )
		{
			// Outcome types repeat round the wheel by index modulo the type count, e.g. with three
			// types slot 4 takes type 1. The modulo fails with a divide by zero if the metadata
			// has no types.
			WoFOutcome.OutcomeType type = outcomes.m_types[i % outcomes.m_types.Length];
			int typeNum = (int)type;
			m_slots[i].m_type = type;
			if( !m_slots[i].m_isActive )
			{
				// outcome already resolved
				m_slots[i].m_spriteSetter.ShowSprite( true );
				m_slots[i].m_spriteSetter.SetSprite( k_disabledOutcomeSpriteName );
			}
			else if( type == WoFOutcome.OutcomeType.NONE )
			{
				// no outcome
				m_slots[i].m_spriteSetter.ShowSprite( false );
			}
			else if( typeNum > 0 && typeNum < k_outcomeSpriteNames.Length )
			{
				// valid texture
				m_slots[i].m_spriteSetter.ShowSprite( true );
				m_slots[i].m_spriteSetter.SetSprite( k_outcomeSpriteNames[typeNum] );
			}
			else
			{
				m_slots[i].m_spriteSetter.ShowSprite( false );
			}
		}
	}

	private void AdjustWheelOrientation( int in_chosenIndex )
	{
		// Each slot index maps to a 45-degree step, so the wheel is laid out for eight slots; slot
		// 3 gives a Z rotation of -135 degrees. A slot count other than eight leaves the chosen
		// slot out of line with the pointer.
		m_wheelGeometry.localEulerAngles = new Vector3( 0.0f, 0.0f, in_chosenIndex * -45.0f );
	}

	private void SetSlotHighlighted( bool in_highlighted, int in_slotIndex, System.Action in_completeAction )
	{
		// Running tweens are killed first so a new highlight never fights an older one on the same
		// child transform.
		if( m_selectedScaleAnim != null )
			m_selectedScaleAnim.Kill();
		if( m_selectedMoveAnim != null )
			m_selectedMoveAnim.Kill();

		Vector3 targetScale;
		Vector3 targetPosition;

		if( in_highlighted )
		{
			targetScale = Vector3.one * k_highlightScale;
			// Highlighting moves the slot icon to the wheel centre, pushed 3 units on Z;
			// unhighlighting returns it to its own slot position with a small 0.1 offset.
			targetPosition = m_wheel.position + k_highlightZPos;
		}
		else
		{
			targetScale = Vector3.one * k_naturalScale;
			targetPosition = m_slots[in_slotIndex].m_transform.position + k_unhighlightZPos;
		}

		// Only the first child of the slot is animated, leaving the slot transform itself as the
		// fixed home position.
		m_selectedScaleAnim = m_slots[in_slotIndex].m_transform.GetChild( 0 )
							  .DOScale( targetScale, k_tweenTime )
							  .SetEase( Ease.InOutCubic );

		m_selectedMoveAnim = m_slots[in_slotIndex].m_transform.GetChild( 0 )
							 .DOMove( targetPosition, k_tweenTime )
							 .SetEase( Ease.InOutCubic )
							 .OnComplete( () =>
		{
			if( in_completeAction != null )
				in_completeAction();
		} );
	}

	public void Init( LevelsListSystem.LevelInfo in_levelInfo )
	{
		m_levelInfo = in_levelInfo;

		// Slots must be populated before ConfigureWheel, which matches on each slot's type.
		PopulateSlots( m_levelInfo );
		ConfigureWheel( m_levelInfo );
	}

	// method to set this instance into a state to spin the wheel when it deems fit
	public void RequestSpinWheel( Action in_ceremonyCompleteAction )
	{
		// Only the latest callback is kept; a second request replaces the first.
		m_onCeremonyCompleteAction = in_ceremonyCompleteAction;
		m_spinWheelRequested = true;
	}

	private void Update()
	{
		switch( m_currentState )
		{
			// The spin waits in NONE until both a request exists and the data system no longer
			// defers it, so a request made early is held rather than lost.
			case SpinState.NONE:
				// check if we should spin the wheel
				if( m_spinWheelRequested && !WoFDataSystem.GetInstance().GetDeferSpinWheel() )
				{
					m_spinWheelRequested = false;

					ChangeState( SpinState.SPINNING );
				}
				break;

			case SpinState.WAITING:
				// Time accumulates on the app channel, and the label rounds the remaining time up,
				// e.g. 2.1 seconds left shows 3, never going below 0.
				m_currentStateTimer += Time.getDeltaTime( Time.Channel.APP );
				// keep the countdown text updated
				m_continueText.SetText( NamedFormatter.Inject( LocalisationSystem.GetInstance().GetLocalisedText( "CONTINUE_TIMER" ),
															   "time",
															   Mathf.CeilToInt( Mathf.Max( 0.0f, m_waitTime - m_currentStateTimer ) ) ) );

				if( m_currentStateTimer >= m_waitTime )
				{
					ChangeState( SpinState.FINISH );
				}
				break;

			case SpinState.WAITING_PAUSED:
				if( !StorefrontUISystem.GetInstance().IsShowing() )
				{
					ChangeState( SpinState.WAITING );
				}
				break;
		}
	}

	public void OnRespinPressed()
	{
		// Button presses are ignored outside WAITING, which prevents double respins or proceeding
		// during a spin or tween.
		if( m_currentState == SpinState.WAITING )
		{
			// The cost is indexed from zero by spin count, so the first respin after spin 1 uses
			// entry 0; ShowUI reads the same index so the shown price matches the charge.
			int respinCost = GeneralEconomyMetadata.GetWoFRespinPremiumCost( m_spinNum - 1 );
			if( PlayerInventory.GetInstance().TrySpendPremiumCurrency( respinCost, "WoFRespin" ) )
			{
				m_lastRespinCost = respinCost;
				ChangeState( SpinState.RESPIN_PREP );
			}
			else
			{
				// A failed purchase pauses the countdown; Update resumes WAITING once the
				// storefront closes, which restarts the timer from zero.
				ChangeState( SpinState.WAITING_PAUSED );
			}
		}
	}

	public void OnProceedPressed()
	{
		if( m_currentState == SpinState.WAITING )
		{
			ChangeState( SpinState.FINISH );
		}
	}

	private void ShowUI( bool in_show, float in_tweenTime = k_tweenTime )
	{
		// Old tweens are killed so rapid show/hide calls do not leave a hide callback that
		// deactivates objects just shown.
		if( m_respinButtonAnim != null )
			m_respinButtonAnim.Kill();
		if( m_proceedButtonAnim != null )
			m_proceedButtonAnim.Kill();
		if( m_continueTextAnim != null )
			m_continueTextAnim.Kill();

		Ease ease = in_show ? Ease.OutBack : Ease.InBack;

		float textYPos = in_show ? m_onScreenTopYPos : m_offScreenTopYPos;
		float buttonYPos = in_show ? m_onScreenBottYPos : m_offScreenBottYPos;

		m_respinButtonAnim = m_respinButtonTrans.DOLocalMoveY( buttonYPos, in_tweenTime )
							 .SetEase( ease );

		m_proceedButtonAnim = m_proceedButtonTrans.DOLocalMoveY( buttonYPos, in_tweenTime )
							  .SetEase( ease );

		m_continueTextAnim = m_continueTextTrans.DOLocalMoveY( textYPos, in_tweenTime )
							 .SetEase( ease );

		// Objects are deactivated only after the hide tween completes so they can be seen sliding
		// off-screen.
		if( !in_show )
		{
			m_respinButtonAnim.OnComplete( () =>
			{
				m_respinButtonTrans.gameObject.SetActive( false );
			} );

			m_proceedButtonAnim.OnComplete( () =>
			{
				m_proceedButtonTrans.gameObject.SetActive( false );
			} );

			m_continueTextAnim.OnComplete( () =>
			{
				m_continueTextTrans.gameObject.SetActive( false );
			} );
		}
		else
		{
			int respinCost = GeneralEconomyMetadata.GetWoFRespinPremiumCost( m_spinNum - 1 );
			m_costText.text = respinCost.ToString();

			// Objects are activated immediately so the show tween is visible from its start.
			m_respinButtonTrans.gameObject.SetActive( true );
			m_proceedButtonTrans.gameObject.SetActive( true );
			m_continueTextTrans.gameObject.SetActive( true );
		}
	}
}
