/*
 * Places avatar markers on saga map level markers, for real friends and for the fake players held
 * by FakeFriendDataSystem. A state machine driven by Update waits in INIT until Start has created
 * the marker pool. It then enters PULLING_FRIENDS, which collects the friends whose public
 * progress covers the current island, and moves to READY. Requests from TryAddFriendAvatar queue
 * up and run one per frame only in READY, so every avatar sees the finished friend list.
 * ProgressAvatars advances the fake players after a level result and saves them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelMarkerAvatarSystem : SceneSingleton<LevelMarkerAvatarSystem>
{
    private enum SystemStates
    {
        INIT,               // Init until pools are ready
        PULLING_FRIENDS,    // Fetching Asyncronously facebook friends progress
        READY,              // Ready to create avatars
        NONE
    }

    private const int k_avatarPoolSize = 15; // each prepooled gameobject uses memory!
    private const string k_avatarMarkerPrefabName = "Map/LevelMarker/MarkerAvatar";
    private const string k_avatarMarkerName = "AvatarMarker";


    private PoolsManagerPool m_avatarMarkersPool;
    /// <summary>
    /// Starts as INIT, the enum's default value, which is what Update waits on.
    /// </summary>
    private SystemStates m_currentState;
    private List<FacebookPlayer> m_facebookFriends = new List<FacebookPlayer>();
    /// <summary>
    /// Deferred avatar creations, run one per frame in READY.
    /// </summary>
    private Queue<Action> m_createQueue = new Queue<Action>();
    
    private void Start () {
        CreatePool();
    }

    /// <summary>
    /// Adds the pool to the level markers system's object, with 15 pre-pooled markers that can
    /// expand under the EXPAND policy.
    /// </summary>
    private void CreatePool() {
        PoolsManagerPool pool = null;
        GameObject markersPoolGo = SceneSingleton<LevelMarkersSystem>.GetInstance().gameObject;
        GameObject avatarPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_avatarMarkerPrefabName, ".prefab");
        GameObject[] prefabsArray = new GameObject[] { avatarPrefab };
        GameObject avatarsParent = new GameObject("Avatars");
        avatarsParent.transform.SetParent(markersPoolGo.transform);
        pool = markersPoolGo.AddComponent<PoolsManagerPool>();
        pool.RequestPoolCreation(PoolsManagerPool.PoolPolicy.EXPAND, k_avatarPoolSize, prefabsArray);
        m_avatarMarkersPool = pool;
    }

    /// <summary>
    /// Repeated requests for the same state are ignored, so the friend fetch starts once.
    /// PULLING_FRIENDS is the only state with an entry action.
    /// </summary>
    private void ChangeState(SystemStates in_newState) {
        if (m_currentState == in_newState) {
            return;
        }

        m_currentState = in_newState;
        
        switch(m_currentState) {
            case SystemStates.PULLING_FRIENDS:
                OnPullingFriends();
                break;
        }

    }

    // Fetch facebook friends for the current island
    private void OnPullingFriends() {
        string[] friendsId = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriendIDs();
        string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();

        // Do not consider merge conflicts
        if (friendsId.Length > 0) {
            // Values are read under the key that holds friends' public progression.
            AppSingleton<OnlineStorageSystem>.GetInstance().PullOthersPublic(friendsId, "PublicProgressionData", (string key, Rcs.StringDict accountToValueMap) => {
                foreach (var accountToValue in accountToValueMap) {
                    // Friends with no stored progress, or not known to the friends manager, are
                    // skipped.
                    if (string.IsNullOrEmpty(accountToValue.Value)) {
                        continue;
                    }
                    Maybe<FriendsManager.Friend> friend = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriend(accountToValue.Key);
                    if (friend.HasValue()) {
                        var progressHistory = LevelProgressSystem.LevelProgressSaveData.ParsePublicUnlockData(accountToValue.Value);
                        if (progressHistory.ContainsKey(currentIsland)) {
                            // The first stored value for the island, offset by 2, becomes the
                            // level index the avatar is matched against; the second value is the
                            // rank.
                            int unlockOrder = progressHistory[currentIsland][0] - 2;
                            int rank = progressHistory[currentIsland][1];
                            FacebookPlayer newFriend = new FacebookPlayer(friend.GetValue().HatchAccountId, rank, unlockOrder);
                            m_facebookFriends.Add(newFriend);
                        }
                    }
                }
                // Both the success and the error callback end in READY, so queued avatars still
                // appear, with fake players only, when the fetch fails.
                ChangeState(SystemStates.READY);
            }, (string key, Rcs.Storage.ErrorCode errorCode) => {
                ChangeState(SystemStates.READY);
            });
        }
        else {
            // With no friends, READY is entered straight away, nested inside the call that entered
            // PULLING_FRIENDS.
            ChangeState(SystemStates.READY);
        }
    }

    /// <summary>
    /// Only enqueues the request; Update runs it once the system is READY.
    /// </summary>
    public void TryAddFriendAvatar(int in_levelIndex, Transform in_markerTransform) {
        int levelIndex = in_levelIndex;
        Transform markerTransform = in_markerTransform;
        m_createQueue.Enqueue(()=> {
            TryCreateFriendAvatar(levelIndex, markerTransform);
        });
    }

    /// <summary>
    /// A request is dropped if its transform's marker now shows a different level. At most one
    /// avatar is placed per level: a real friend first, then a follower, then a looper.
    /// </summary>
    private void TryCreateFriendAvatar(int in_levelIndex, Transform in_markerTransform) {
        LevelMarkerController levelMarker = in_markerTransform.GetComponent<LevelMarkerController>();
        if (levelMarker.GetLevelIndex() != in_levelIndex) {
            return;
        }

        string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();

        for (int i = 0; i < m_facebookFriends.Count; i++) {
            if (m_facebookFriends[i].CurrentLevelIndex == in_levelIndex) {
                CreateSagaMapAvatar(m_facebookFriends[i], levelMarker);
                return;
            }
        }

        FakeFollower[] fakeFollowers = AppSingleton<FakeFriendDataSystem>.GetInstance().GetFollowingFriends(currentIsland);
        for (int i = 0; i < fakeFollowers.Length; i++) {
            if (fakeFollowers[i].CurrentLevelIndex == in_levelIndex) {
                CreateSagaMapAvatar(fakeFollowers[i], levelMarker);
                return;
            }
        }

        FakeLoop[] fakeLoopers = AppSingleton<FakeFriendDataSystem>.GetInstance().GetLoopFriends(currentIsland);
        for (int i = 0; i < fakeLoopers.Length; i++) {
            if (fakeLoopers[i].CurrentLevelIndex == in_levelIndex) {
                CreateSagaMapAvatar(fakeLoopers[i], levelMarker);
                return;
            }
        }
    }

    /// <summary>
    /// Takes a pooled marker, attaches it to the level marker's avatar node, then sets its name,
    /// rank and avatar type.
    /// </summary>
    private void CreateSagaMapAvatar(SagaMapAvatarData in_player, LevelMarkerController in_markerController) {
        Maybe<PooledGameObject> avatarGo = m_avatarMarkersPool.GetPooledObject(k_avatarMarkerName, Vector3.zero, Vector3.zero, Vector3.one);
        GameObject goValue = avatarGo.GetValue().gameObject; 
        UILevelMarkerAvatar script = goValue.GetComponent<UILevelMarkerAvatar>();
        in_markerController.AttachToAvatarNode(script);
        script.SetInfo(in_player.AvatarName, in_player.CurrentLevelRank, in_player.AvatarType);
    }

    /// <summary>
    /// Runs at most one queued creation per frame.
    /// </summary>
    public void Update() {
        switch (m_currentState) {
            case SystemStates.INIT:
                if (m_avatarMarkersPool != null) {
                    ChangeState(SystemStates.PULLING_FRIENDS);
                }
                break;
            case SystemStates.READY:
                if (m_createQueue.Count > 0) {
                    m_createQueue.Dequeue().Invoke();
                }
                break;
        }
    }
       

    /// <summary>
    /// Followers advance before loopers. The single Save in ProgressLoopers writes both, because
    /// Save serialises every island's followers and loopers.
    /// </summary>
    public void ProgressAvatars(LevelProgressSystem.LevelResult in_result) {
        ProgressFollowers(in_result);
        ProgressLoopers(in_result);
    }

    private void ProgressFollowers(LevelProgressSystem.LevelResult in_result) {
        string islandName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
        // Works on the arrays held by FakeFriendDataSystem, so progress changes the stored players
        // directly.
        FakeFollower[] m_fakeFollowers = AppSingleton<FakeFriendDataSystem>.GetInstance().GetFollowingFriends(islandName);

        for (int i = 0; i < m_fakeFollowers.Length; i++) {
            m_fakeFollowers[i].ProgressPlayer(in_result, islandName);
        }
    }

    private void ProgressLoopers(LevelProgressSystem.LevelResult in_result) {
        string islandName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
        FakeLoop[] m_fakeLoops = AppSingleton<FakeFriendDataSystem>.GetInstance().GetLoopFriends(islandName);

        for (int i = 0; i < m_fakeLoops.Length; i++) {
            m_fakeLoops[i].ProgressPlayer(in_result, islandName);
        }
        // Saves after both groups have moved, so followers advanced a moment earlier are written
        // too.
        AppSingleton<FakeFriendDataSystem>.GetInstance().Save();
    }    
}
