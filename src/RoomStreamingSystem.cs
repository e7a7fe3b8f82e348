using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Streams the rooms of a level one after another, keeping at most the current room and the one
/// after it loaded.
/// </summary>
public class RoomStreamingSystem : SceneSingleton<RoomStreamingSystem>, IStreamingSystem
{
	//The room is split into segments, which are [linearly] streamed 
	//in/out beside and behind the player, to keep gameObject numbers
	//under control.


	private Transform 			m_launcherObject;
	private SegmentStreamer 	m_segmentStreamer;
	private Transform			m_previousSegmentTransform;
	private BoxCollider			m_groundBoxCollider;

	/// <summary>
	/// These events forward to the SegmentStreamer and can only be subscribed after OnAwake has
	/// created it.
	/// </summary>
	public event SegmentStreamer.LoadedDelegate OnCurrentSegmentChange
	{
		add
		{
			m_segmentStreamer.OnCurrentSegmentChange += value;
		}
		remove
		{
			m_segmentStreamer.OnCurrentSegmentChange -= value;
		}
	}


	public event SegmentStreamer.LoadedDelegate OnLoadedEarly
	{
		add
		{
			m_segmentStreamer.OnLoadedEarly += value;
		}
		remove
		{
			m_segmentStreamer.OnLoadedEarly -= value;
		}
	}


	public event SegmentStreamer.LoadedDelegate OnLoadedLate
	{
		add
		{
			m_segmentStreamer.OnLoadedLate += value;
		}
		remove
		{
			m_segmentStreamer.OnLoadedLate -= value;
		}
	}


	public event SegmentStreamer.LoadedDelegate OnUnloaded
	{
		add
		{
			m_segmentStreamer.OnUnloaded += value;
		}
		remove
		{
			m_segmentStreamer.OnUnloaded -= value;
		}
	}


	public override void OnAwake()
	{
		//Create the synchronous SegmentStreamer
		m_segmentStreamer = new SegmentStreamer(this, SegmentStreamer.LoadingTypes.SYNC);

		//The maximum number of neightbours means the maximum on each side, so max total = (x * 2) + mid segment
		m_segmentStreamer.SetMaximumBackwardsNeighbours(0);
		// No rooms are kept behind and one is kept ahead, so at most 2 rooms are loaded at once.
		m_segmentStreamer.SetMaximumForwardNeighbours(1);

		// This subscription goes through the forwarding event, so it relies on m_segmentStreamer
		// being assigned on the line above.
		OnCurrentSegmentChange += HandleOnCurrentSegmentChange;
	}


	/// <summary>
	/// Handles the on current segment change, caching the ground collider of the new segment.
	/// </summary>
	/// <param name="in_segmentName">Segment name.</param>
	private void HandleOnCurrentSegmentChange(string in_segmentName)
	{
		// Every room needs an "ArenaGround" child with a BoxCollider, or GetCurrentSegmentGround
		// stops tracking the current room.
		Transform arenaGround = FindChildTransform("ArenaGround");
		m_groundBoxCollider = arenaGround.GetComponent<BoxCollider>();
	}


	/// <summary>
	/// Initialises the segments.
	/// Takes the current level name and creates all segment names for it out of it.
	/// </summary>
	/// <returns>List of names of segments.</returns>
	/// <param name="in_levelInfo">In level info.</param>
	public List<string> InitialiseSegments(LevelsListSystem.LevelInfo in_levelInfo)
	{
		List<string> outSegments = new List<string>();

		// Get the number of rooms needed to load the prefabs
		LevelConfig levelConfig = LevelConfigUtil.Load(in_levelInfo.LevelName);
		outSegments = new List<string>(levelConfig.GetNumberRooms());

		for (int i = 0; i < levelConfig.GetNumberRooms(); ++i)
		{
			// Room names are 1-based: a level named L with 3 rooms gives L_Room1, L_Room2 and
			// L_Room3.
			outSegments.Add(in_levelInfo.LevelName + "_Room" + (i + 1));
		}

		m_segmentStreamer.SetSegmentNames(outSegments);

		return outSegments;
	}


	/// <summary>
	/// Starts the streaming.
	/// </summary>
	/// <param name="in_maxNumberSegments">In max number segments.</param>
	public void StartStreaming(int in_maxNumberSegments, int in_startRoomNum = 1)
	{
		m_segmentStreamer.SetMaximumNumberSegments (in_maxNumberSegments);
		// in_startRoomNum is 1-based, matching the room names.
		m_segmentStreamer.StartStreaming(in_startRoomNum);

		// Save the previous room object
		m_segmentStreamer.OnLoadedEarly += SetInitialPreviousSegment;
	}


	/// <summary>
	/// Set the initial previous segment.
	/// </summary>
	private void SetInitialPreviousSegment(string in_segmentName)
	{
		// This handler removes itself after the first early load, so it sets the previous room
		// only once per StartStreaming call.
		m_previousSegmentTransform = m_segmentStreamer.GetCurrentSegment();

		m_segmentStreamer.OnLoadedEarly -= SetInitialPreviousSegment;
	}


	/// <summary>
	/// Loads the next segment.
	/// </summary>
	public void LoadNextRoom()
	{
		//For this to work, StartStreaming must be called correctly first
		m_previousSegmentTransform = m_segmentStreamer.GetCurrentSegment();
		// The previous room is saved before the next room is requested, so GetPreviousSegment
		// still returns the room being left while the next one loads.
		m_segmentStreamer.RegisterSegmentForLoad (m_segmentStreamer.GetCurrentSegmentNumber () + 1);	
	}


	/// <summary>
	/// Gets the transform for the current segment.
	/// </summary>
	/// <returns>The current segment's Transform.</returns>
	public Transform GetCurrentSegment()
	{
		return m_segmentStreamer.GetCurrentSegment();
	}


	/// <summary>
	/// Gets the previous segment.
	/// </summary>
	/// <returns>The previous segment.</returns>
	public Transform GetPreviousSegment()
	{
		return m_previousSegmentTransform;
	}


	/// <summary>
	/// Returns the first child from any currently streamed in level segment with the given name, or null if not found.
	/// </summary>
	/// <param name="in_childName"></param>
	/// <returns></returns>
	public Transform FindChildTransform(string in_childName)
	{
		return m_segmentStreamer.FindChildTransform (in_childName);
	}


	/// <summary>
	/// Gets a numbered segment.
	/// </summary>
	/// <returns>The numbered segment.</returns>
	/// <param name="in_segmentNumber">In segment number.</param>
	public Maybe<Transform> GetNumberedSegment(int in_segmentNumber)
	{
		return m_segmentStreamer.GetSegment (in_segmentNumber);
	}

	
	// Update is called once per frame
	private void Update()
	{
		if (m_segmentStreamer != null)
		{
			// Loading only advances here, once per frame. Before OnAwake or after OnRelease the
			// streamer is null and nothing loads.
			m_segmentStreamer.UpdateSegmentLoading();
		}
	}

	
	/// <summary>
	/// Get the ground for the current segment.
	/// </summary>
	/// <returns>The current level segment ground.</returns>
	public BoxCollider GetCurrentSegmentGround()
	{
		return m_groundBoxCollider;
	}


	/// <summary>
	/// Gets a named segment.
	/// </summary>
	/// <returns>The Transform for the segment.</returns>
	/// <param name="in_segmentName">In segment name.</param>
	public Maybe<Transform> GetNamedSegment(string in_segmentName)
	{
		return m_segmentStreamer.GetSegment (in_segmentName);
	}


	/// <summary>
	/// Gets the current room number.
	/// </summary>
	/// <returns>The current room number.</returns>
	public int GetCurrentSegmentNumber()
	{
		return m_segmentStreamer.GetCurrentSegmentNumber();
	}


	/// <summary>
	/// Gets a segment with the number it was created from its name.
	/// </summary>
	/// <returns>The segment number.</returns>
	/// <param name="in_segmentName">In segment name.</param>
	public int GetSegmentNumber(string in_segmentName)
	{
		return m_segmentStreamer.GetNumberFromName(in_segmentName);
	}


	/// <summary>
	/// Whether the system is finished loading or not.
	/// </summary>
	/// <returns><c>true</c> if this instance is finished loading; otherwise, <c>false</c>.</returns>
	public bool IsFinishedLoading()
	{
		return m_segmentStreamer.IsFinishedLoading();
	}


	/// <summary>
	/// The handler is removed before the streamer is released and set to null, because removing it
	/// afterwards would fail.
	/// </summary>
	public override void OnRelease()
	{
		OnCurrentSegmentChange -= HandleOnCurrentSegmentChange;
		m_segmentStreamer.OnRelease();
        m_segmentStreamer = null;
	}
}
