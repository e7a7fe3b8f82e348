using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// This singleton handles room systems in levels. To setup a room system to work with this, place a prefab
/// named RoomSystems as a child of the "room root" GameObject. The "room root" GameObject has a 
/// RoomBehaviour component attached. The children GameObjects of this prefab can have a component
/// that derives from IRoomSystem, when this is the case this class will manage the GameObjects
/// enabling and disabling, depending on which room the player is in.
/// </summary>
public class RoomSystemManager : SceneSingleton<RoomSystemManager>
{
    /// <summary>
    /// The name of the prefab that houses IRoomSystems, it must be a child of a GameObject with RoomBehaviour attached
    /// </summary>
    public const string k_roomSystemsContainer = "RoomSystems";

    /// <summary>
    /// Class that stores the original state of any RoomBehaviour GameObjects, so they can be subscribed
    /// and deactivated without affecting their initialisation process
    /// </summary>
    public class RoomUpdateSystem
    {
        /// <summary>
        /// A delegate that takes no arguments and returns no value, which is invoked by the RoomSystemManager
        /// as certain events occur.
        /// </summary>
        public delegate void RoomDelegate();

        /// <summary>
        /// Struct that stores a behaviour component, and the Unity callbacks defined in IRoomSystem implementation
        /// that this component has. These are subscribed to and executed like if the behaviour callbacks are executed
        /// </summary>
        private struct BehaviourData
        {
            public RoomBehaviour m_behaviour;
            public RoomDelegate m_roomAwakeDelegate;
            public RoomDelegate m_roomStartDelegate;
            public RoomDelegate m_roomUpdateDelegate;
            public RoomDelegate m_roomFixedUpdateDelegate;
            public RoomDelegate m_roomLateUpdateDelegate;

            public BehaviourData(RoomBehaviour in_behaviour,
                    RoomUpdateSystem.RoomDelegate in_awakeDelegate,
                    RoomUpdateSystem.RoomDelegate in_startDelegate,
                    RoomUpdateSystem.RoomDelegate in_updateDelegate,
                    RoomUpdateSystem.RoomDelegate in_fixedUpdateDelegate,
                    RoomUpdateSystem.RoomDelegate in_lateUpdateDelegate)
            {
                m_behaviour = in_behaviour;
                // Missing handlers become no-op lambdas, so the dispatch loops can invoke every
                // delegate without null checks.
                m_roomAwakeDelegate = in_awakeDelegate != null ? in_awakeDelegate : () => { };
                m_roomStartDelegate = in_startDelegate != null ? in_startDelegate : () => { };
                m_roomUpdateDelegate = in_updateDelegate != null ? in_updateDelegate : () => { };
                m_roomFixedUpdateDelegate = in_fixedUpdateDelegate != null ? in_fixedUpdateDelegate : () => { };
                m_roomLateUpdateDelegate = in_lateUpdateDelegate != null ? in_lateUpdateDelegate : () => { };
            }
        }

        /// <summary>
        /// Dictionary of room behaviours and the callbacks they subscribed with
        /// This collection tends to be highly dynamic when the level is loading, remove/add operations
        /// need to be vary performant
        /// </summary>
        private Dictionary<RoomBehaviour, BehaviourData> m_roomEvents = new Dictionary<RoomBehaviour, BehaviourData>();

        /// <summary>
        /// Array of behaviours to enumerate when stepping the room system manager
        /// As adding new objects is not the intent of this manager, this array will only
        /// be updated every call to a RoomSystemManager update function, when a new object
        /// has been subscribed
        /// </summary>
        private BehaviourData[] m_roomEventDelegates = new BehaviourData[0];

        /// <summary>
        /// Keeps track of whether or not the m_roomEventDelegates array needs updating
        /// </summary>
        private bool m_eventArrayDirtyFlag;

        /// <summary>
        /// Called to subscribe a room system to the room update events
        /// </summary>
        /// <param name="in_behaviour">Room Behaviour, we store this to access at runtime whether it is active
        ///                            in the hierarchy</param>
        /// <param name="in_awakeDelegate">A delegate that is invoked when the object receives the awake Unity
        ///                                callback. Will respLoaded even if room is not active. </param>
        /// <param name="in_startDelegate">A delegate that is invoked when the object receives the start Unity
        ///                                callback, if the object has been triggered once already, this will be
        ///                                invoked as soon as it's subscribed.
        ///                                Will NOT resp until room is set to active.</param>
        /// <param name="in_updateDelegate">A delegate that is invoked when the object receives the update Unity
        ///                                callback</param>
        /// <param name="in_fixedUpdateDelegate">A delegate that is invoked when the object receives the fixed update
        ///                                      Unity callback</param>
        /// <param name="in_lateUpdateDelegate">A delegate that is invoked when the object receives the late update
        ///                                     Unity callback</param>
        public void AddRoomEvents(RoomBehaviour in_behaviour, RoomDelegate in_awakeDelegate, RoomDelegate in_startDelegate, RoomDelegate in_updateDelegate, RoomDelegate in_fixedUpdateDelegate, RoomDelegate in_lateUpdateDelegate)
        {
            // Dictionary.Add throws ArgumentException if this behaviour is already subscribed. A
            // behaviour must unsubscribe before subscribing again.
            m_roomEvents.Add(in_behaviour, new BehaviourData(in_behaviour,
                                                             in_awakeDelegate,
                                                             in_startDelegate,
                                                             in_updateDelegate,
                                                             in_fixedUpdateDelegate,
                                                             in_lateUpdateDelegate));
            // The array is rebuilt lazily on the next dispatch. A handler that subscribes during a
            // dispatch is not called in that pass, and one removed during a pass may still be
            // called in it.
            m_eventArrayDirtyFlag = true;
        }

        /// <summary>
        /// Copies the dictionary values into the array, this function should only be called when m_eventArrayDirtyFlag
        /// is true.
        /// </summary>
        private void UpdateEventArray()
        {
            // Guarding here makes the per-frame calls cheap when no subscription has changed.
            if (m_eventArrayDirtyFlag)
            {
                // Dispatch order follows the dictionary's enumeration order, which is not
                // guaranteed to match subscription order.
                m_roomEventDelegates = new BehaviourData[m_roomEvents.Values.Count];
                m_roomEvents.Values.CopyTo(m_roomEventDelegates, 0);
                m_eventArrayDirtyFlag = false;
            }
        }

        /// <summary>
        /// This function should be called when data is loaded, IRoomSystem 'Awake' callback is invoked on all
        /// subscribed behaviours that are active in the hierarchy
        /// </summary>
        public void OnRoomAwake()
        {
            UpdateEventArray();
            for (int i = 0; i < m_roomEventDelegates.Length; i++)
            {
                // Activity is checked on every call, so a behaviour disabled in the hierarchy
                // stays subscribed but is skipped.
                if(m_roomEventDelegates[i].m_behaviour.IsRoomBehaviourActive())
                    m_roomEventDelegates[i].m_roomAwakeDelegate();
            }
        }

        /// <summary>
        /// This function should be called when a room is set to active, so that the initialisation callbacks
        /// can be invoked on room entry.
        /// IRoomSystem 'Start' callback is invoked on all subscribed behaviours that are active in the hierarchy
        /// </summary>
        public void OnRoomStart()
        {
            UpdateEventArray();
            for (int i = 0; i < m_roomEventDelegates.Length; i++)
            {
                if (m_roomEventDelegates[i].m_behaviour.IsRoomBehaviourActive())
                    m_roomEventDelegates[i].m_roomStartDelegate();
            }
        }

        /// <summary>
        /// IRoomSystem 'Update' callback is invoked on all subscribed behaviours that are active in the hierarchy
        /// </summary>
        public void OnRoomUpdate()
        {
            UpdateEventArray();
            for (int i = 0; i < m_roomEventDelegates.Length; i++)
            {
                if (m_roomEventDelegates[i].m_behaviour.IsRoomBehaviourActive())
                    m_roomEventDelegates[i].m_roomUpdateDelegate();
            }
        }

        /// <summary>
        /// IRoomSystem 'FixedUpdate' callback is invoked on all subscribed behaviours that are active in the hierarchy
        /// </summary>
        public void OnRoomFixedUpdate()
        {
            UpdateEventArray();
            for (int i = 0; i < m_roomEventDelegates.Length; i++)
            {
                if (m_roomEventDelegates[i].m_behaviour.IsRoomBehaviourActive())
                    m_roomEventDelegates[i].m_roomFixedUpdateDelegate();
            }
        }

        /// <summary>
        /// IRoomSystem 'LateUpdate' callback is invoked on all subscribed behaviours that are active in the hierarchy
        /// </summary>
        public void OnRoomLateUpdate()
        {
            UpdateEventArray();
            for (int i = 0; i < m_roomEventDelegates.Length; i++)
            {
                if (m_roomEventDelegates[i].m_behaviour.IsRoomBehaviourActive())
                    m_roomEventDelegates[i].m_roomLateUpdateDelegate();
            }
        }

        /// <summary>
        /// Called when a subscribed IRoomSystem is unsubscribed from updates (happens when Behaviours are destroyed)
        /// </summary>
        /// <param name="in_behaviour">Room behaviour to unsubscribe</param>
        public void RemoveRoomEvents(RoomBehaviour in_behaviour)
        {
            // Removing an unknown behaviour returns false rather than throwing. The array is still
            // marked for rebuild.
            m_roomEvents.Remove(in_behaviour);
            m_eventArrayDirtyFlag = true;
        }
    }

    /// <summary>
    /// Private class struct to store metadata for a room index
    /// </summary>
    private class RoomData
    {
        /// <summary>
        /// This gameobject is the root of all IRoomSystems
        /// </summary>
        public GameObject m_roomSystems;
        /// <summary>
        /// True if we have loaded, this is set by callback, as it's possible loading states are complicated.
        /// </summary>
        public bool m_loaded;

        /// <summary>
        /// MAnages subscriptions of the room systems
        /// </summary>
        public RoomUpdateSystem m_roomSubscribers = new RoomUpdateSystem();
    }

    /// <summary>
    /// Array of struct that stores room specific data for each loaded room segment
    /// </summary>
    private RoomData[] m_roomData;

    /// <summary>
    /// Value of active room, set to the lowest value so that it is never a valid index
    /// </summary>
    private int m_roomToUpdate = int.MinValue;

    public override void OnAwake()
    {
        StartCoroutine(WaitOnRooms());

    }

    private void Start()
    {
        // These handlers are removed again in OnRelease.
        SceneSingleton<RoomStreamingSystem>.GetInstance().OnLoadedLate += RetrieveLoadedRoomRoot;
        SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange += SwitchActiveRoom;
    }

    /// <summary>
    /// Called by room instances to subscribe to room system events
    /// </summary>
    /// <param name="in_behaviour">The behaviour the game object is addressed with</param>
    /// <param name="in_awakeDelegate">A delegate that is invoked when the object receives the awake Unity
    ///                                callback. Will respLoaded even if room is not active. </param>
    /// <param name="in_startDelegate">A delegate that is invoked when the object receives the start Unity
    ///                                callback, if the object has been triggered once already, this will be
    ///                                invoked as soon as it's subscribed.
    ///                                Will NOT resp until room is set to active.</param>
    /// <param name="in_updateDelegate">A delegate that is invoked when the object receives the update Unity
    ///                                callback</param>
    /// <param name="in_fixedUpdateDelegate">A delegate that is invoked when the object receives the fixed update
    ///                                      Unity callback</param>
    /// <param name="in_lateUpdateDelegate">A delegate that is invoked when the object receives the late update
    ///                                     Unity callback</param>
    public void SubscribeToRoomEvents(RoomBehaviour in_behaviour,
        RoomUpdateSystem.RoomDelegate in_awakeDelegate, 
        RoomUpdateSystem.RoomDelegate in_startDelegate, 
        RoomUpdateSystem.RoomDelegate in_updateDelegate,
        RoomUpdateSystem.RoomDelegate in_fixedUpdateDelegate,
        RoomUpdateSystem.RoomDelegate in_lateUpdateDelegate)
    {
        // RoomIndex must be a valid index into m_roomData. InitialiseWithConfig must have run
        // first, or m_roomData is null.
        m_roomData[in_behaviour.RoomIndex].m_roomSubscribers.AddRoomEvents(in_behaviour,
                                                                           in_awakeDelegate,
                                                                           in_startDelegate,
                                                                           in_updateDelegate,
                                                                           in_fixedUpdateDelegate,
                                                                           in_lateUpdateDelegate);

        // A room that has already loaded ran its OnRoomAwake dispatch before this subscription
        // existed, so the awake handler is called here instead. Unlike the dispatch loops, this
        // call does not check IsRoomBehaviourActive.
        if (m_roomData[in_behaviour.RoomIndex].m_loaded && in_awakeDelegate != null)
        {
            in_awakeDelegate();
        }

        // If the room is already active, its OnRoomStart dispatch has passed, so the start handler
        // runs at once. Subscribing to an inactive room defers start until SwitchActiveRoom enters
        // it.
        if(IsActiveRoom(in_behaviour.RoomIndex) && in_startDelegate != null)
        {
            in_startDelegate();
        }

    }

    /// <summary>
    /// IEnuumerator that delays anything that is waiting on the room streaming system before it can finish
    /// initializing. It will wait for the streaming system to finish loading
    /// </summary>
    public IEnumerator WaitOnRooms()
    {
        // This key must match the DecrementLock call below so the transition lock is released once
        // rooms have loaded.
        AppSingleton<TransitionSystem>.GetInstance().IncrementLock("RoomSystemManager-WaitOnRooms");

        // Polls once per frame, because the streaming system may not exist yet when this coroutine
        // starts.
        while (SceneSingleton<RoomStreamingSystem>.GetInstance() == null
            || !(SceneSingleton<RoomStreamingSystem>.GetInstance().IsFinishedLoading()))
        {
            yield return null;
        }
        // Requires Camera.main to exist and carry a CameraController.
        Camera.main.GetComponent<CameraController>().ShowRoom(0f);

        AppSingleton<TransitionSystem>.GetInstance().DecrementLock("RoomSystemManager-WaitOnRooms");
    }

    /// <summary>
    /// Called to initialise this instance with particular level config data. This function
    /// should be called when a level is loaded.
    /// </summary>
    /// <param name="in_levelConfig">Relevant level config for the level to be loaded</param>
    public void InitialiseWithConfig(LevelConfig in_levelConfig)
    {
        // Each call replaces every RoomData, discarding existing subscriptions and loaded flags.
        m_roomData = new RoomData[in_levelConfig.GetNumberRooms()];
        for (int i = 0; i < m_roomData.Length; i++)
        {
            m_roomData[i] = new RoomData();
        }
    }

    /// <summary>
    /// Calculates the game object position bucket.
    /// </summary>
    /// <returns>Maybe.Some int("Occupying Room"), Maybe.None if no valid occupied room was found</returns>
    /// <param name="in_gameObject">Game object to check occupyee</param>
    private Maybe<int> GetOccupyingRoomIndex(GameObject in_gameObject)
    {
        // The search starts at the object itself and walks up, so the nearest RoomContainer
        // decides the room.
        RoomContainer roomContainer = in_gameObject.GetComponentInParent<RoomContainer>();

        if (roomContainer != null)
        {
            return Maybe<int>.Some(roomContainer.m_index);
        }

        return Maybe<int>.None();
    }

    /// <summary>
    /// Gets the run time index for a segment if it is loaded, otherwise Maybe.None
    /// </summary>
    /// <returns>The loaded room index.</returns>
    /// <param name="in_segmentName">In_segment name.</param>
    private Maybe<int> GetLoadedRoomIndex(string in_segmentName)
    {
        Maybe<Transform> segment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetNamedSegment(in_segmentName);
        if (segment.HasValue())
        {
            // Room index is required as we may not have loaded the RoomSystems yet
            RoomContainer roomContainer = segment.GetValue().GetComponentInChildren<RoomContainer>();
            if (roomContainer != null)
            {
                int loadedRoomIndex = roomContainer.m_index;
                return Maybe<int>.Some(loadedRoomIndex);
            }
        }
        return Maybe<int>.None();
    }

    /// <summary>
    /// Returns which room index is considered active, this is directly lined to whether RoomBehaviours
    /// in the hierarchy are active.
    /// </summary>
    /// <returns>Index of the active room</returns>
    public int GetActiveRoomIndex()
    {
        return m_roomToUpdate;
    }

    /// <summary>
    /// Finds room system prefab if exists on the given room
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    private Maybe<T> GetRoomSystem<T>(int in_roomIndex) where T:IRoomSystem
    {
        // m_roomSystems is null until the room's segment has loaded, and again after the player
        // leaves that room.
        if (m_roomData[in_roomIndex].m_roomSystems == null)
        {
            return Maybe<T>.None();
        }

        // Without includeInactive, GetComponentInChildren finds only components on active
        // GameObjects and returns the first match.
        return m_roomData[in_roomIndex].m_roomSystems.GetComponentInChildren<T>().ToMaybe();
    }

    public Maybe<T> GetCurrentRoomSystem<T>() where T:IRoomSystem
    {
        return GetRoomSystem<T>(GetActiveRoomIndex());
    }

    public Maybe<T> GetOccupyingRoomSystem<T>(GameObject in_gameObject) where T:IRoomSystem
    {
        Maybe<int> roomIndex = GetOccupyingRoomIndex(in_gameObject);
        if (roomIndex.HasValue())
        {
            return GetRoomSystem<T>(roomIndex.GetValue());
        }
        return Maybe<T>.None();
    }

    /// <summary>
    /// Finds the room system container and stores it reference on the appropriate run time room index
    /// </summary>
    /// <param name="in_segmentName">The named segment to find the room system for</param>
    private void RetrieveLoadedRoomRoot(string in_segmentName)
    {
        // Check the currently loaded segment to see if any gameobjects reference this run-time room index
        Maybe<Transform> loadedSegment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetNamedSegment(in_segmentName);
        if (loadedSegment.HasValue())
        {
            Transform root = loadedSegment.GetValue();
            // Segment numbers are one-based and room indices zero-based, so segment 3 maps to
            // index 2. This must agree with the RoomContainer.m_index that SwitchActiveRoom uses,
            // or awake and start reach different rooms.
            int roomIndex = (SceneSingleton<RoomStreamingSystem>.GetInstance().GetSegmentNumber(in_segmentName) - 1);

            Maybe<GameObject> roomRoot = root.gameObject.FindChildByName(k_roomSystemsContainer);
            m_roomData[roomIndex].m_roomSystems = roomRoot.GetValue();

            // Awake is dispatched before m_loaded is set. Behaviours subscribed before this point
            // get awake only through this dispatch. Ones subscribed afterwards get it immediately
            // in SubscribeToRoomEvents.
            m_roomData[roomIndex].m_roomSubscribers.OnRoomAwake();
            m_roomData[roomIndex].m_loaded = true;
        }
        else
        {
            LogUtils.ErrorLog("ROOM SYSTEM MANAGER: Room not loaded " + in_segmentName);
        }
    }

    /// <summary>
    /// Switches the active room, sets the old room reference to null, and triggers OnRoomStart for subscribed room systems
    /// on the correct index
    /// </summary>
    /// <param name="in_segmentName">In_segment name.</param>
    private void SwitchActiveRoom(string in_segmentName)
    {
        if (MathUtils.IndexWithinRange(m_roomData, m_roomToUpdate))
        {
            // Dropping the previous room's reference makes GetRoomSystem return None for it until
            // RetrieveLoadedRoomRoot runs for that room again.
            m_roomData[m_roomToUpdate].m_roomSystems = null;
        
        }
        Maybe<int> roomIndex = GetLoadedRoomIndex(in_segmentName);
        // If the segment has no RoomContainer, the previously active room index is kept.
        if (roomIndex.HasValue())
        {
            m_roomToUpdate = roomIndex.GetValue();
        }
        else
        {
            // We should assert this as the behaviour is undefined. But in the interests of project stability, do nothing (the streaming system has failed)
        }

        // Invoke start callbacks if it's the first invocation
        if (MathUtils.IndexWithinRange(m_roomData, m_roomToUpdate))
        {
            m_roomData[m_roomToUpdate].m_roomSubscribers.OnRoomStart();
        }
    }

    private void Update()
    {
        // m_roomData is null until InitialiseWithConfig runs. m_roomToUpdate starts at
        // int.MinValue, which fails the range check until a room becomes active.
        if (m_roomData != null
            && MathUtils.IndexWithinRange(m_roomData, m_roomToUpdate))
        {
            m_roomData[m_roomToUpdate].m_roomSubscribers.OnRoomUpdate();
        }
    }

    private void FixedUpdate()
    {
        // Same guard as Update: no fixed-update dispatch before initialisation or before a room is
        // active.
        if (m_roomData != null
            && MathUtils.IndexWithinRange(m_roomData, m_roomToUpdate))
        {
            m_roomData[m_roomToUpdate].m_roomSubscribers.OnRoomFixedUpdate();
        }
    }

    private void LateUpdate()
    {
        // Same guard as Update: no late-update dispatch before initialisation or before a room is
        // active.
        if (m_roomData != null
            && MathUtils.IndexWithinRange(m_roomData, m_roomToUpdate))
        {
            m_roomData[m_roomToUpdate].m_roomSubscribers.OnRoomLateUpdate();
        }
    }

    public void UnsubscribeFromRoomEvents(RoomBehaviour in_behaviour)
    {
        // Uses the same RoomIndex as SubscribeToRoomEvents. If the index has changed, the entry
        // stays in its original room.
        m_roomData[in_behaviour.RoomIndex].m_roomSubscribers.RemoveRoomEvents(in_behaviour);
    }

    public override void OnRelease()
    {
        // The streaming system may already be gone during teardown, so unsubscribing is skipped
        // then.
        if (SceneSingleton<RoomStreamingSystem>.GetInstance() != null)
        {
            SceneSingleton<RoomStreamingSystem>.GetInstance().OnLoadedLate -= RetrieveLoadedRoomRoot;
            SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange -= SwitchActiveRoom;
        }
    }

    public bool IsActiveRoom(int in_roomIndex)
    {
        // Before any room switch, m_roomToUpdate is int.MinValue, so no real index compares equal.
        return in_roomIndex == m_roomToUpdate;
    }
}
