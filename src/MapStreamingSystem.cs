/*
 * Drives the map camera along per-segment camera rails while a SegmentStreamer loads and unloads
 * map segments around it. The camera's place is a rail number, starting at 1, plus a normalised
 * point on that rail. Drags, release momentum, auto-scrolls and the pull back inside bounds all
 * move that point through MoveCameraByNormalised, which crosses to neighbouring rails at 0 and 1.
 * Each Update measures z offsets to the highest unlocked level marker or to a target level. It
 * then applies and decays velocity, updates the HUD buttons, advances streaming and steers
 * auto-scrolls until they arrive or overshoot. The events forward to the streamer created in
 * OnAwake.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapStreamingSystem : SceneSingleton<MapStreamingSystem>, IStreamingSystem
{
	/// <summary>
	/// GOTO marks a pending jump to a segment that is not loaded. InitNewSegment returns to
	/// SCROLLABLE once loading finishes, and Update only applies velocity while SCROLLABLE.
	/// </summary>
	public enum State
	{
		SCROLLABLE,
		GOTO,
	}

	public enum Direction
	{
		NONE = 0,
		NEXT,
		PREVIOUS,
	}

	private const float k_lastSegMaxAnimPoint = 0.33f;
	private const float k_maxAnimationPoint = 1.0f;
	private const float k_minAnimationPoint = 0.0f;
	/// <summary>
	/// On rail 1 the point may be dragged down to -0.4 before the position locks.
	/// </summary>
	private const float k_lowestAnimPointFirstSeg = -0.4f;
	private const float k_highestAnimPointLastSeg = 1.5f;
	private const float k_waitTimeWhenShowingLevel = 3.0f;
	private const float k_closeEnoughThreshold = 3.0f;
	private const float k_segmentLength = 60.0f;
	private const float k_segmentHalfLength = 30.0f;
	private const float k_goToVelocity = 0.5f;
	private const float k_cameraVelocityThreshold = 0.0001f;
	private const float k_minDeltaToAddVelocity = 0.01f;
	private const float k_camVelocityModifierWaitingForLoad = 0.4f;
	private const float k_camDistanceToShowGotoButton = 13.0f;
	private const float k_offsetToUnloadedMarker = 1000.0f;
	/// <summary>
	/// Added to every marker offset, so an offset of zero means the camera sits 10 z units short of
	/// the marker. An offset below -10 means the camera is past the marker.
	/// </summary>
	private const float k_camGotoFocusOffset = -10.0f;
	private const float k_dragStrengthOutsideMap = 0.5f;
	private SegmentStreamer m_segmentStreamer = null;
	private float k_releaseForceMultiplier = 20.0f;
	/// <summary>
	/// Velocity keeps 95% of itself each frame it is applied.
	/// </summary>
	private float k_cameraVelocityDecay = 0.05f;
	private bool m_isScrolling = true;
	private bool m_scrollingEnabled = true;
	private Direction m_direction = Direction.NONE;
	private State m_currentState = State.SCROLLABLE;
	private Camera m_camera = null;
	private Vector2 m_lastKnownMousePosition = Vector2.zero;
	/// <summary>
	/// Starts as an empty action so it can be invoked without a null check.
	/// </summary>
	private System.Action m_onMoveToHighestUnlockCompleteOrSkipped = () => { };
	private float m_lastDelta = 0.0f;
	private float m_cameraVelocity = 0.0f;
	/// <summary>
	/// Normalised position on the current rail. It can go below 0 on rail 1 and is carried into the
	/// next rail when it crosses 0 or 1.
	/// </summary>
	private float m_pointOnRail;
	private int m_currentRailNumber = 1;
	/// <summary>
	/// Lags m_currentRailNumber while the new rail's segment is not yet available, so Update keeps
	/// retrying the rail lookup.
	/// </summary>
	private int m_intendedCameraRailNumber = 1;
	private CameraRail m_currentCameraRail = null;
	private bool m_autoScrollToHighestUnlocked = false;
	private bool m_autoScrollToTarget = false;
	private bool m_allowOutsideBounds = false;
	private bool m_autoScrollToVillage = false;
	private string m_cameraTargetLevel = string.Empty;
	private string m_levelMarker = "Level_5";
	/// <summary>
	/// Lets the village event fire once per arrival near the start instead of every frame.
	/// </summary>
	private bool m_nearStart = false;

	/// <summary>
	/// Gets called when the current (main) segment changes, but will not get called unless a segment that is also within
	/// one maximum load distance from the viewer is progressively (asynchronously) finished non-urgently loading,
	/// or in the case that none is finished non-urgently loading, when a segment that is also within one maximum
	/// load distance from the viewer is progressively (asynchronously) finished urgently loading.
	/// </summary>
	public event SegmentStreamer.LoadedDelegate OnCurrentSegmentChange
	{
		// These accessors use m_segmentStreamer, so subscribe only between OnAwake and OnRelease.
		add { m_segmentStreamer.OnCurrentSegmentChange += value; }
		remove { m_segmentStreamer.OnCurrentSegmentChange -= value; }
	}

	/// <summary>
	/// Gets called when a segment that is not also within one maximum load distance from the viewer is
	/// progressively (asynchronously) finished non-urgently loading.
	/// </summary>
	public event SegmentStreamer.LoadedDelegate OnLoadedEarly
	{
		add { m_segmentStreamer.OnLoadedEarly += value; }
		remove { m_segmentStreamer.OnLoadedEarly -= value; }
	}

	/// <summary>
	/// Gets called when a segment that is also within one maximum load distance from the viewer is progressively
	/// (asynchronously) finished non-urgently loading, or synchronously finished non-urgently loading after having
	/// already triggered the event for the same segment in the frame of the progressive (asynchronous) non-urgent
	/// loading finishing.
	/// </summary>
	public event SegmentStreamer.LoadedDelegate OnLoadedLate
	{
		add { m_segmentStreamer.OnLoadedLate += value; }
		remove { m_segmentStreamer.OnLoadedLate -= value; }
	}

	/// <summary>
	/// Gets called when a segment unloads.
	/// </summary>
	public event SegmentStreamer.LoadedDelegate OnUnloaded
	{
		add { m_segmentStreamer.OnUnloaded += value; }
		remove { m_segmentStreamer.OnUnloaded -= value; }
	}

	public override void OnAwake()
	{
		m_camera = Camera.main;
		m_segmentStreamer = new SegmentStreamer(this, SegmentStreamer.LoadingTypes.ASYNC);
		// A rail is picked up as soon as its segment finishes loading, even before it is current.
		OnLoadedEarly += InitNewSegment;
	}

	// Use this for initialization
	void Start()
	{
		SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_panning,
													   new InputSystem.PointerDelegate(OnPointerDownEvent),
													   new InputSystem.PointerDelegate(OnPointerDragEvent),
													   new InputSystem.PointerDelegate(OnPointerUpEvent)
													   );
	}

	public void StartStreaming(string in_islandName)
	{
		// The segment count and names must be set before streaming starts.
		m_segmentStreamer.SetMaximumNumberSegments(SceneSingleton<LevelMarkersSystem>.GetInstance().GetNumberSegments());
		m_segmentStreamer.SetSegmentNames(SceneSingleton<LevelMarkersSystem>.GetInstance().GetSegmentNames(in_islandName));

		Maybe<LevelsListSystem.LevelInfo> lastPlayedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevelInfoForIsland(in_islandName);

		int startSegment = 0;
		if(lastPlayedLevelInfo.HasValue() && lastPlayedLevelInfo.GetValue().LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
		{
			// The marker index is zero-based while streamer segments start at 1, hence the +1
			// below. If no level applies, streaming starts at segment 1.
			startSegment = SceneSingleton<LevelMarkersSystem>.GetInstance().GetSegmentIndexForLevel(lastPlayedLevelInfo.GetValue()).GetValueOrDefault();
			// Update scrolls to the last played level once loading has finished.
			m_autoScrollToTarget = true;
			m_cameraTargetLevel = lastPlayedLevelInfo.GetValue().LevelName;
		}

		m_segmentStreamer.StartStreaming(startSegment+1);

		EnableScrolling(true);
	}

	public int GetSegmentNumberFromName(string in_segmentName)
	{
		return m_segmentStreamer.GetNumberFromName(in_segmentName);
	}

	private void InitNewSegment(string in_segmentName)
	{
		// Only acts while no rail is held. GoTo clears the rail, so a jump is completed here by
		// the first segment loaded after it.
		if(m_currentCameraRail == null)
		{
			if(m_currentState == State.GOTO)
			{
				if(m_segmentStreamer.IsFinishedLoading())
				{
					m_currentState = State.SCROLLABLE;
					int goToSkipStep = m_direction == Direction.PREVIOUS ? -1 : 1;
					int newSegmentNumber = m_segmentStreamer.GetNumberFromName(in_segmentName);

					m_currentRailNumber = newSegmentNumber;
					TryLoadRailForSegment(newSegmentNumber);

					Maybe<int> currentLevelMarkerIndex = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarkerIndex(m_levelMarker);
					Maybe<LevelMarkerData> nextLevelMarker = Maybe<LevelMarkerData>.None();

					if(currentLevelMarkerIndex.HasValue())
					{
						// Moving NEXT looks three markers before m_levelMarker, since Max(3, 0) is
						// 3. Moving PREVIOUS uses that marker itself, since Max(-3, 0) is 0.
						nextLevelMarker = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(currentLevelMarkerIndex.GetValue() - Mathf.Max(3 * goToSkipStep, 0));
					}

					if(nextLevelMarker.HasValue())
					{
						Vector3 nextMarkerPos = nextLevelMarker.GetValue().transform.position;
						RailInfo right = CameraRail.FindClosestPointOnRail(m_currentCameraRail.GetPointsOnRail(), nextMarkerPos);
						// Sets the camera moving in the jump direction, with speed derived from
						// where the marker lies on the new rail.
						m_cameraVelocity = (right.m_normalisedValue - k_cameraVelocityDecay) * goToSkipStep;
						// The rail position matches the camera position next to the marker.
						m_pointOnRail = right.m_normalisedValue;
						m_camera.transform.position = right.m_position;
					}
					else
					{
						// With no reference marker, the camera starts at the beginning of the new
						// rail.
						m_pointOnRail = k_minAnimationPoint;
					}
				}
			}
			else
			{
				int newSegmentNumber = m_segmentStreamer.GetNumberFromName(in_segmentName);
				m_currentRailNumber = newSegmentNumber;
				TryLoadRailForSegment(newSegmentNumber);
			}
		}
	}

	private void TryLoadRailForSegment(int in_number)
	{
		Transform segmentTransform = m_segmentStreamer.GetSegment(in_number).GetValue();
		// If the segment has no CameraRail, the rail stays null and MoveCameraByNormalised ignores
		// movement until a rail is set.
		m_currentCameraRail = segmentTransform.GetComponentInChildren<CameraRail>();
		if(m_currentCameraRail != null)
		{
			MoveCameraToNormalised(m_pointOnRail, m_currentCameraRail);
		}
	}

	private void GoTo(int in_segment)
	{
		if(m_segmentStreamer.IsSegmentLoaded(in_segment))
		{
			//The segment is already loaded, dont load again
			return;
		}

		// A target above the current rail means NEXT. For example, rail 2 to segment 5 gives 2 - 5
		// < 0, so the skip direction is +1.
		int skipDirection = m_currentRailNumber - in_segment > 0 ? -1 : 1;
		m_currentCameraRail = null;
		m_segmentStreamer.GoToSegmentNumber(in_segment);
		m_pointOnRail = k_minAnimationPoint;

		m_direction = skipDirection < 0 ? Direction.PREVIOUS : Direction.NEXT;
		m_currentState = State.GOTO;
	}

	public void EnableScrolling(bool in_canScroll)
	{
		m_scrollingEnabled = in_canScroll;
	}

	private void OnPointerDownEvent(Vector2 in_position)
	{
		if(!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
		{
			return;
		}

		m_lastKnownMousePosition = in_position;
		// Touching down stops any momentum so the map follows the finger.
		m_cameraVelocity = 0.0f;
		m_isScrolling = true;
	}

	private float GetOffsetToHighestUnlock(out bool out_markerLoaded, string in_levelName = "")
	{
		float offsetZ;
		out_markerLoaded = GetOffsetZToGivenLevel(out offsetZ, in_levelName);
		offsetZ += k_camGotoFocusOffset;

		return offsetZ;
	}

	private bool OutsidePermittedBounds(float in_offsetToTarget)
	{
		// True before the start of rail 1, or when the camera is past the highest unlocked marker.
		return (m_pointOnRail < 0.0f && m_currentRailNumber == 1) || in_offsetToTarget < k_camGotoFocusOffset;
	}

	private void OnPointerDragEvent(Vector2 in_position)
	{
		if(!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
		{
			return;
		}

		Vector2 currentMousePos = in_position;

		if(m_scrollingEnabled && !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
		{
			if(m_isScrolling && currentMousePos != m_lastKnownMousePosition)
			{
				// Positive when the pointer moves down the screen, which scrolls forward (NEXT).
				float delta = m_lastKnownMousePosition.y - currentMousePos.y;

				if(delta < 0.0f)
				{
					m_direction = Direction.PREVIOUS;
				}
				else
				{
					m_direction = Direction.NEXT;
				}

				//normalise delta to screen height
				float normalisedDelta = delta / Screen.height;

				bool markerLoaded;
				var deltaToTarget = GetOffsetToHighestUnlock(out markerLoaded);

				var outsidePermittedBounds = OutsidePermittedBounds(deltaToTarget);

				//Limit strength of dragging if moving outside bounds
				if(outsidePermittedBounds)
				{
					if(m_pointOnRail <= 0.0f)
					{
						if(m_direction == Direction.PREVIOUS)
						{
							normalisedDelta *= k_dragStrengthOutsideMap;
						}
					}
					else
					{
						if(m_direction == Direction.NEXT)
						{
							normalisedDelta *= k_dragStrengthOutsideMap;
						}
					}
				}

				// Hard stops: point -0.4 on rail 1, or 1 unit beyond the marker's focus point,
				// where the offset is below -11.
				if((m_currentRailNumber == 1 && m_pointOnRail < k_lowestAnimPointFirstSeg) ||
				deltaToTarget < k_camGotoFocusOffset - 1)
				{
					//lock position, not allowed to move past this
					normalisedDelta = 0.0f;
				}

				MoveCameraByNormalised(normalisedDelta);
				m_lastDelta = normalisedDelta;
				m_lastKnownMousePosition = currentMousePos;

				// Any drag cancels all auto-scrolls, first reporting a pending scroll to the
				// highest unlocked level as skipped.
				if(m_autoScrollToHighestUnlocked)
				{
					m_onMoveToHighestUnlockCompleteOrSkipped();
				}

				m_autoScrollToHighestUnlocked = m_autoScrollToTarget = m_autoScrollToVillage = false;
				m_cameraVelocity = 0.0f;
			}
		}
	}

	private void OnPointerUpEvent(Vector2 in_position)
	{
		if(!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
		{
			return;
		}

		// A flick gives momentum only if the last drag step exceeded 0.01. For example, a step of
		// 0.02 gives a velocity of 0.4.
		if(Mathf.Abs(m_lastDelta) > k_minDeltaToAddVelocity)
		{
			m_cameraVelocity = m_lastDelta * k_releaseForceMultiplier;
		}


		m_lastDelta = 0.0f;
		m_isScrolling = false;
	}

	public void AutoMoveCameraToVillage()
	{
		m_cameraVelocity = 0.0f;

		if(m_autoScrollToHighestUnlocked)
		{
			m_onMoveToHighestUnlockCompleteOrSkipped();
		}
		m_autoScrollToHighestUnlocked = false;
		m_autoScrollToTarget = false;
		m_cameraTargetLevel = string.Empty;

		m_autoScrollToVillage = true;
		m_allowOutsideBounds = false;
	}

	public void AutoMoveCameraHighestUnlocked()
	{
		AutoMoveCameraHighestUnlocked(() => { });
	}

	public void AutoMoveCameraHighestUnlocked(System.Action in_onCompleteOrSkipped)
	{
		m_cameraVelocity = 0.0f;
		m_autoScrollToHighestUnlocked = true;
		if(in_onCompleteOrSkipped == null)
		{
			m_onMoveToHighestUnlockCompleteOrSkipped = () => { };
		}
		else
		{
			m_onMoveToHighestUnlockCompleteOrSkipped = () =>
			{
				in_onCompleteOrSkipped();
				m_autoScrollToHighestUnlocked = false;
			};
		}
		m_autoScrollToTarget = false;
		m_cameraTargetLevel = string.Empty;
		m_autoScrollToVillage = false;
		m_allowOutsideBounds = false;
	}

	void Update()
	{
		bool markerLoaded = false;
		float deltaToTarget = 0.0f;
		float deltaToHighestUnlocked = 0.0f;
		// The target level is measured only after loading finishes. Until then, both offsets point
		// at the highest unlocked marker.
		if(m_autoScrollToTarget && m_segmentStreamer.IsFinishedLoading())
		{
			deltaToHighestUnlocked = GetOffsetToHighestUnlock(out markerLoaded);
			deltaToTarget = GetOffsetToHighestUnlock(out markerLoaded, m_cameraTargetLevel);
		}
		else
		{
			deltaToTarget = deltaToHighestUnlocked = GetOffsetToHighestUnlock(out markerLoaded);
		}

		//Move with velocity
		if(!AppSingleton<TransitionSystem>.GetInstance().IsLoading() && m_currentState == State.SCROLLABLE && Mathf.Abs(m_cameraVelocity) > 0.0f)
		{
			float delta = m_cameraVelocity;

			// Moving toward a neighbour that is not yet loaded runs at 40% speed to give streaming
			// time. Rail 1 going back and the last rail going forward are exempt.
			if((m_cameraVelocity > 0.0f && m_currentRailNumber < m_segmentStreamer.GetMaximumSegmentNumber()) ||
			   (m_cameraVelocity < 0.0f && m_currentRailNumber > 1))
			{
				if(!m_segmentStreamer.IsSegmentLoaded(m_currentRailNumber + (m_cameraVelocity > 0.0f ? 1 : -1)))
				{
					delta *= k_camVelocityModifierWaitingForLoad;
				}
			}

			// Frame time is capped at 0.05 s so a hitch cannot throw the camera far along the
			// rail.
			var gameDelta = Mathf.Min(Time.getDeltaTime(Time.Channel.GAME_UNSCALED), 0.05f);
			MoveCameraByNormalised(delta * gameDelta);
			// For example, 1.0 becomes 0.95 and then 0.9025. The velocity is zeroed once it drops
			// to 0.0001 or below.
			m_cameraVelocity *= (1.0f - k_cameraVelocityDecay);

			if(Mathf.Abs(m_cameraVelocity) <= k_cameraVelocityThreshold)
			{
				m_cameraVelocity = 0.0f;
			}

			// Momentum stops once the camera is beyond the marker lock point.
			if(deltaToTarget < k_camGotoFocusOffset - 1)
			{
				m_cameraVelocity = 0.0f;
			}
		}

		//Check near start
		if(m_currentRailNumber == 1 && m_pointOnRail < 0.05f)
		{
			if(!m_nearStart)
			{
				AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapScrolledToVillage");
				m_nearStart = true;
			}
		}
		else if(m_nearStart)
		{
			m_nearStart = false;
		}

		if(!AppSingleton<TransitionSystem>.GetInstance().IsLoading())
		{
			// The go-to buttons appear when the highest unlocked marker is more than 13 units
			// ahead or behind.
			SceneSingleton<UIMapHudController>.GetInstance().ShowGotoMapButton((deltaToHighestUnlocked > k_camDistanceToShowGotoButton));
			SceneSingleton<UIMapHudController>.GetInstance().ShowGotoMapLowerButton((deltaToHighestUnlocked < -k_camDistanceToShowGotoButton));
		}

		//segment streaming
		if(m_segmentStreamer != null)
		{
			m_segmentStreamer.UpdateSegmentLoading();
		}
		//if there is a newer rail attempt to set the current one
		if(m_intendedCameraRailNumber != m_currentRailNumber)
		{
			if(SetCameraRailBySegment(m_currentRailNumber))
			{
				m_intendedCameraRailNumber = m_currentRailNumber;
			}
		}

		//Goto marker
		if(m_autoScrollToHighestUnlocked || (m_autoScrollToTarget && m_segmentStreamer.IsFinishedLoading()))
		{
			// Arrival means within 3 units. Overshoot means moving one way while a loaded marker's
			// offset points the other way. Either case ends the scroll.
			float absOfSlideDelta = Mathf.Abs(deltaToTarget);
			bool right = absOfSlideDelta < k_closeEnoughThreshold;

			if(((m_cameraVelocity > 0.0f && deltaToTarget < 0.0f && markerLoaded) ||
				(m_cameraVelocity < 0.0f && deltaToTarget > 0.0f && markerLoaded) ||
				right))
			{
				if(m_autoScrollToHighestUnlocked)
				{
					m_onMoveToHighestUnlockCompleteOrSkipped();
				}

				m_autoScrollToHighestUnlocked = false;
				m_autoScrollToTarget = false;
				m_cameraVelocity = 0.0f;
			}
			else
			{
				if(deltaToTarget > 0.0f)
				{
					m_cameraVelocity = 1.0f;
				}
				else if(deltaToTarget < 0.0f)
				{
					m_cameraVelocity = -1.0f;
				}

				// Sets full speed toward the target, scaled down when closer than half a segment.
				m_cameraVelocity *= GetVelocityModifierForOffset(absOfSlideDelta);
			}
		}
		else if(m_autoScrollToVillage)
		{
			float absOfSlideDelta = Mathf.Abs(deltaToTarget);
			m_cameraVelocity = -1.0f;
			m_cameraVelocity *= GetVelocityModifierForOffset(absOfSlideDelta);

			// Ends once the start-of-map check has fired, leaving the point at 0.05 inside the
			// village zone.
			if(m_nearStart)
			{
				m_autoScrollToVillage = false;
				m_cameraVelocity = 0.0f;
				m_pointOnRail = 0.05f + k_minAnimationPoint;
			}
		}

		// With no auto-scroll active, the camera drifts back inside the bounds when the marker is
		// loaded or the point is before the map start.
		if(!m_autoScrollToHighestUnlocked && !m_autoScrollToTarget && !m_autoScrollToVillage && !m_allowOutsideBounds)
		{
			if(markerLoaded || m_pointOnRail < k_minAnimationPoint)
			{
				FloatBackInsideMapEscaping(deltaToHighestUnlocked);
			}
		}
	}

	float GetVelocityModifierForOffset(float in_absOffset)
	{
		if(in_absOffset < k_segmentHalfLength)
		{
			// For example, an offset of 15 gives 0.5, an offset of 3 clamps up to 0.2, and 30 or
			// more gives 1.
			return Mathf.Clamp(in_absOffset / k_segmentHalfLength, 0.2f, 1);
		}

		return 1;
	}

	void FloatBackInsideMapEscaping(float in_offsetToTarget)
	{
		var outsidePermittedBounds = OutsidePermittedBounds(in_offsetToTarget);

		if(!outsidePermittedBounds)
		{
			return;
		}

		if(m_currentRailNumber == 1 && m_pointOnRail < 0.0f)
		{
			// The push back is proportional to how far before the start the point is. For example,
			// -0.2 gives a velocity of 0.8.
			m_cameraVelocity = -m_pointOnRail * 4.0f;
		}
		else
		{
			// When the camera is past the marker, the velocity is always made negative to pull it
			// back. For example, an offset of -15 gives -0.29.
			m_cameraVelocity = (in_offsetToTarget + k_dragStrengthOutsideMap) * 0.02f;

			if(m_cameraVelocity > 0.0f)
			{
				m_cameraVelocity = -m_cameraVelocity;
			}
		}
	}

	private void MoveCameraByNormalised(float in_normalisedDelta)
	{
		if(m_currentCameraRail == null)
		{
			return;
		}

		// Crossing 1 moves to the next rail unless this is the last one, where the point is
		// clamped. Crossing 0 moves back unless this is rail 1.
		m_pointOnRail += in_normalisedDelta;
		if(m_pointOnRail >= k_maxAnimationPoint)
		{
			if(m_currentRailNumber < m_segmentStreamer.GetMaximumSegmentNumber())
			{
				OnRailTransition(in_normalisedDelta);
			}
			else
			{
				m_pointOnRail = k_maxAnimationPoint;
			}
		}
		else if(m_pointOnRail <= k_minAnimationPoint &&
				m_currentRailNumber > 1)
		{
			OnRailTransition(in_normalisedDelta);
		}

		bool markerLoaded;
		var offsetToHighestUnlocked = GetOffsetToHighestUnlock(out markerLoaded);

		var outsidePermittedBounds = OutsidePermittedBounds(offsetToHighestUnlocked);

		// Out of bounds before the start of rail 1, the camera slides directly along z by three
		// times the delta and stops, instead of following the rail.
		if(!outsidePermittedBounds ||
			m_currentRailNumber > 1 ||
			m_pointOnRail > k_minAnimationPoint)
		{
			MoveCameraToNormalised(m_pointOnRail, m_currentCameraRail);
		}
		else
		{
			m_camera.transform.position = new Vector3(m_camera.transform.position.x, m_camera.transform.position.y, m_camera.transform.position.z + (in_normalisedDelta * 3.0f));
			m_cameraVelocity = 0;
		}
	}

	private void OnRailTransition(float in_delta)
	{
		int in_sign = 1;
		if(in_delta < 0.0f)
		{
			in_sign = -1;
		}
		// Recorded before the change so Update retries if the new segment is not available yet.
		m_intendedCameraRailNumber = m_currentRailNumber;

		// Fractional overflow carried into the next rail. For example, 1.08 continues at 0.08, and
		// -0.05 continues at 0.95 on the previous rail. A point of exactly 1.0 fails the strict
		// check and stays on the current rail.
		float holdPoint = Mathf.Abs(m_pointOnRail - (int)m_pointOnRail);
		if(in_sign > 0)
		{
			if(m_pointOnRail > k_maxAnimationPoint)
			{
				m_currentRailNumber++;
				m_pointOnRail = k_minAnimationPoint + holdPoint;
				m_segmentStreamer.RegisterSegmentForLoad(m_currentRailNumber);
			}
		}
		else if(in_sign < 0 && m_pointOnRail < k_minAnimationPoint)
		{
			m_currentRailNumber--;
			m_pointOnRail = k_maxAnimationPoint - holdPoint;
			m_segmentStreamer.RegisterSegmentForLoad(m_currentRailNumber);
		}

		if(SetCameraRailBySegment(m_currentRailNumber))
		{
			m_intendedCameraRailNumber = m_currentRailNumber;
		}
	}

	private bool SetCameraRailBySegment(int in_segment)
	{
		Maybe<Transform> potentialSegment = m_segmentStreamer.GetSegment(in_segment);
		if(potentialSegment.HasValue())
		{
			// The rail can still be null if the segment has no CameraRail, which
			// MoveCameraByNormalised then ignores.
			m_currentCameraRail = potentialSegment.GetValue().GetComponentInChildren<CameraRail>();
			return true;
		}
		return false;
	}

	private void MoveCameraToNormalised(float in_normalisedAnimPoint, CameraRail in_rail)
	{
		if(in_rail != null)
		{
			// Copies both position and rotation, so the rail fully controls the view.
			Transform toGoTo = in_rail.GetCameraTransformAtNormalisedTime(in_normalisedAnimPoint);
			m_camera.transform.position = toGoTo.position;
			m_camera.transform.rotation = toGoTo.rotation;
		}
	}

	private int GetSegmentNumberFromPosition(float in_zPosition, float in_startOffsetOrigin, int in_numSegments, float in_segmentSize)
	{
		// Reduces to floor(delta / size) + 1. For example, z 130, origin 10, 4 segments of 60 give
		// 120 / 240 * 4 = 2, which returns 3.
		float totalNumPoints = in_numSegments * in_segmentSize;
		float deltaOfPosToOrigin = in_zPosition - in_startOffsetOrigin;
		float deltaRatio = deltaOfPosToOrigin / (totalNumPoints) * in_numSegments;
		return Mathf.FloorToInt(deltaRatio) + 1;
	}

	private bool GetOffsetZToGivenLevel(out float out_positionZ, string in_levelName = "")
	{
		string island = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
		Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(island);
		Maybe<LevelMarkerData> levelMarker;

		// An empty name targets the highest unlocked level on the current island.
		if(in_levelName == string.Empty)
		{
			levelMarker = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(highestUnlockedLevelInfo.GetValue().LevelName);
		}
		else
		{
			levelMarker = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(in_levelName);
		}
		if(levelMarker.HasValue())
		{
			// A positive offset means the marker lies ahead in z.
			out_positionZ = levelMarker.GetValue().transform.position.z - m_camera.transform.position.z;
			return true;
		}

		var first_marker = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(0);
		if(!first_marker.HasValue())
		{
			out_positionZ = 0;
			return false;
		}

		// The marker is not loaded, so direction comes from comparing level indices: highest
		// unlocked against the level of marker 0.
		int first_idx = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(first_marker.GetValue().LevelName).LevelIndex;
		int current_idx = highestUnlockedLevelInfo.GetValue().LevelIndex;

		if(current_idx > first_idx)
		{ // try to go forward (marker was not loaded but should be).
			// A large offset keeps the camera heading toward the unloaded marker. Returning false
			// tells callers it is not a real position.
			out_positionZ = k_offsetToUnloadedMarker;
		}
		else
		{ // try to go back
			out_positionZ = -k_offsetToUnloadedMarker;
		}

		return false;
	}

	public bool IsScrollingEnabled()
	{
		return m_scrollingEnabled;
	}

	public bool IsFinishedLoading()
	{
		return m_segmentStreamer.IsFinishedLoading();
	}

	public Transform GetLoadedSegment(string in_segmentName)
	{
		return m_segmentStreamer.GetLoadedSegment(in_segmentName);
	}

	public HashSet<string> GetLoadedSegmentNames()
	{
		return m_segmentStreamer.GetLoadedSegmentNames();
	}

	public override void OnRelease()
	{
		m_segmentStreamer.OnRelease();
		// After release the streamer is null, and Update's null check then skips segment
		// streaming.
		m_segmentStreamer = null;
		if(SceneSingleton<InputSystem>.GetInstance() != null)
		{
			SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_panning);
		}
	}
}
