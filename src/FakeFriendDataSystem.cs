/*
 * Generates, stores and restores the fake players shown on saga map islands, kept per island name
 * as one array of followers and one array of loopers. Reset builds fresh random arrays for every
 * saga-map island and saves them. Pull fetches the stored private JSON and rebuilds the arrays
 * through OnPullSuccess, or falls back to Reset when the fetch fails. Save flattens each island's
 * players into SaveData records indexed by AvatarType, and SolveConflictPrivate merges two such
 * payloads, keeping the higher level index for each avatar name. Avatar names come from one shared
 * counter that cycles through 35 indices, so names can repeat across islands.
 */
using System;
using System.Collections.Generic;

public class FakeFriendDataSystem : AppSingleton<FakeFriendDataSystem>, IOnlineStorage
{
    private const string k_storageKey = "FakeFriendDataSystem";
    private const string k_avatarNamePreffix = "FBAvatar_";
   
    /// <summary>
    /// Sets the size of each island's looper array and the number of slices the island's levels are
    /// split into.
    /// </summary>
    private const int k_numberLoopingFriends = 20;
    private const int k_numberFollowerFriends = 4;
    private const int k_minFollowerMinStart = 1;
    private const int k_maxFollowerMaxStart = 4;

    /// <summary>
    /// GetFriendAvatarIndex cycles through 1 to this value inclusive, so avatar names end in 1 to
    /// 35.
    /// </summary>
    private const int k_numberFriendAvatars = 35;

    /// <summary>
    /// One fake player in saved JSON: the level it sits on, its rank there and its avatar name.
    /// </summary>
    public class SaveData {
        public int m_currentLevelIndex;
        public int m_currentLevelRank;
        public string m_avatarName;

        public SaveData()
        {

        }

        public SaveData(int in_currentLevelIndex, int in_currentLevelRank, string in_avatarName) {
            m_currentLevelIndex = in_currentLevelIndex;
            m_currentLevelRank = in_currentLevelRank;
            m_avatarName = in_avatarName;
        }
    }

    /// <summary>
    /// Values index the inner arrays of saved data, and COUNT gives their length; Save fills only
    /// the follower and looper slots, so the FACEBOOK slot is stored as null.
    /// </summary>
    public enum AvatarType {
        FACEBOOK,
        FAKE_LOOPER,
        FAKE_FOLLOWER,
        COUNT
    }

        

    /// <summary>
    /// Both dictionaries are keyed by island name and hold one array per saga-map island.
    /// </summary>
    private Dictionary<string, FakeLoop[]> m_fakeLoopingFriends;
    private Dictionary<string, FakeFollower[]> m_fakeFollowingPlayers;
    /// <summary>
    /// Next avatar index to hand out, always between 1 and k_numberFriendAvatars.
    /// </summary>
    private int m_friendAvatarNumber = 1;

    /// <summary>
    /// Replaces the whole follower dictionary with 4 new followers per island; Dictionary.Add
    /// throws if the island list holds the same name twice.
    /// </summary>
    private void CreateFollowingFriends() {
        m_fakeFollowingPlayers = new Dictionary<string, FakeFollower[]>();
        List<string> levels = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        for (int i = 0; i < levels.Count; i++) {
            FakeFollower[] followers = new FakeFollower[k_numberFollowerFriends];
            for (int friendsCounter = 0; friendsCounter < k_numberFollowerFriends; friendsCounter++) {
                // Integer Random.Range excludes its upper bound, so each value falls in 1 to 3,
                // and the two are drawn independently, so either may be the larger.
                int minStart = UnityEngine.Random.Range(1, k_maxFollowerMaxStart);
                int maxStart = UnityEngine.Random.Range(1, k_maxFollowerMaxStart);
                followers[friendsCounter] = new FakeFollower(minStart, maxStart, k_avatarNamePreffix + GetFriendAvatarIndex());
            }
            m_fakeFollowingPlayers.Add(levels[i], followers);
        }
    }

    /// <summary>
    /// Spreads 20 loopers over each island's playable levels, one per equal slice, with a random
    /// rank per looper.
    /// </summary>
    private void CreateLoopingFriends() {
        m_fakeLoopingFriends = new Dictionary<string, FakeLoop[]>();
        List<string> levels = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
            
        for (int i = 0; i < levels.Count; i++) {
            string island = levels[i];
            int numLevels = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(island);

            // Integer slice width. With 50 levels, 50 / 20 = 2.5 truncates to 2, so looper 5 draws
            // from Range(10, 12) and lands on 10 or 11, and levels 40 to 49 get no looper. With
            // fewer than 20 levels the width is 0 and every looper lands on level 0.
            int divisor = (int)((float)numLevels / (float)k_numberLoopingFriends);
            FakeLoop[] loops = new FakeLoop[k_numberLoopingFriends];
            for (int friendsCounter = 0; friendsCounter < k_numberLoopingFriends; friendsCounter++) {
                // Clamps the exclusive upper bound so a slice never reaches past the last playable
                // level.
                int second = UnityEngine.Mathf.Min(divisor * friendsCounter + divisor, numLevels);
                int levelAssigned = UnityEngine.Random.Range(divisor * friendsCounter, second);
                // Rank is 1 to 3, because the upper bound is exclusive.
                int randomRankLevel = UnityEngine.Random.Range(1, 4);
                loops[friendsCounter] = new FakeLoop(levelAssigned, randomRankLevel, k_avatarNamePreffix + GetFriendAvatarIndex());
            }
            m_fakeLoopingFriends.Add(levels[i], loops);
        }
    }

    /// <summary>
    /// Returns the current index and then advances it. After 35 is handed out, the next call
    /// returns 1.
    /// </summary>
    private int GetFriendAvatarIndex() {
        int newIdx = m_friendAvatarNumber;
        m_friendAvatarNumber++;
        if (m_friendAvatarNumber > k_numberFriendAvatars) {
            m_friendAvatarNumber = 1;
        }
        return newIdx;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an island that was never generated or
    /// loaded.
    /// </summary>
    public FakeFollower[] GetFollowingFriends(string in_islandName) {
        return m_fakeFollowingPlayers[in_islandName];
    }

    public FakeLoop[] GetLoopFriends(string in_islandName) {
        return m_fakeLoopingFriends[in_islandName];
    }

    #region IOnlineStorage implementation

    public string GetStorageKey() {
        return k_storageKey;
    }

    /// <summary>
    /// Both callbacks finish setting up the players before calling the completion delegate, so
    /// callers can read the arrays as soon as it runs.
    /// </summary>
    public void Pull(Action in_completeDelegate) {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(GetStorageKey(), 
            (string in_data) => {
                OnPullSuccess(in_data);
                in_completeDelegate();
            }, () => {                
                Reset();
                in_completeDelegate();
            }
        );
    }

    /// <summary>
    /// Each island saves as an array of AvatarType.COUNT slots, looper records at FAKE_LOOPER and
    /// follower records at FAKE_FOLLOWER. Saving throws if an island in the current list has no
    /// entry in either dictionary.
    /// </summary>
    public void Save() {
        var saveData = new Dictionary<string, SaveData[][]>();
        List<string> levels = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        for (int i = 0; i < levels.Count; i++) {
            string level = levels[i];
            SaveData[][] data = new SaveData[(int)AvatarType.COUNT][];
            data[(int)AvatarType.FAKE_FOLLOWER] = Array.ConvertAll(m_fakeFollowingPlayers[level], (FakeFollower element) => new SaveData(element.CurrentLevelIndex, element.CurrentLevelRank, element.AvatarName));
            data[(int)AvatarType.FAKE_LOOPER] = Array.ConvertAll(m_fakeLoopingFriends[level], (FakeLoop element) => new SaveData(element.CurrentLevelIndex, element.CurrentLevelRank, element.AvatarName));
            saveData.Add(level, data);
        }

        string json = JsonUtils.SerialiseDataToJson(saveData);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(GetStorageKey(), json);
    }

    /// <summary>
    /// The public slot holds no data here, so its conflicts resolve to an empty string.
    /// </summary>
    public string SolveConflictPublic(string in_local, string in_remote) {
        return string.Empty;
    }

    /// <summary>
    /// If only one side parses, that side wins unchanged. If neither parses, an empty dictionary's
    /// JSON is returned, which OnPullSuccess later treats as a reason to Reset.
    /// </summary>
    public string SolveConflictPrivate(string in_local, string in_remote) {
        Maybe<Dictionary<string, SaveData[][]>> localMaybe = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, SaveData[][]>>(in_local);
        Maybe<Dictionary<string, SaveData[][]>> remoteMaybe = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, SaveData[][]>>(in_remote);

        if (!localMaybe.HasValue() && remoteMaybe.HasValue()) {
            return in_remote;
        }

        if (localMaybe.HasValue() && !remoteMaybe.HasValue()) {
            return in_local;
        }

        if (!localMaybe.HasValue() && !remoteMaybe.HasValue()) {
            return JsonUtils.SerialiseDataToJson(new Dictionary<string, SaveData[][]>());
        }

        Dictionary<string, SaveData[][]> localData = localMaybe.GetValue();
        Dictionary<string, SaveData[][]> remoteData = remoteMaybe.GetValue();

        Dictionary<string, SaveData[][]> newData = new Dictionary<string, SaveData[][]>();

        // Only islands present in the local data are walked, so an island found only in the remote
        // data is left out of the result.
        foreach (var element in localData) {
            SaveData[] localFollower = element.Value[(int)AvatarType.FAKE_FOLLOWER];
            SaveData[] localLooper = element.Value[(int)AvatarType.FAKE_LOOPER];

            SaveData[] newFollowerData = null;
            SaveData[] newLooperData = null;

            if (remoteData.ContainsKey(element.Key)) {
                SaveData[] remoteFollower = remoteData[element.Key][(int)AvatarType.FAKE_FOLLOWER];
                SaveData[] remoteLooper = remoteData[element.Key][(int)AvatarType.FAKE_LOOPER];
                newFollowerData = Merge(localFollower, remoteFollower);
                newLooperData = Merge(localLooper, remoteLooper);
            }
            else {
                newFollowerData = localFollower;
                newLooperData = localLooper;
            }
            SaveData[][] merged = new SaveData[(int)AvatarType.COUNT][];
            merged[(int)AvatarType.FAKE_FOLLOWER] = newFollowerData;
            merged[(int)AvatarType.FAKE_LOOPER] = newLooperData;
            newData.Add(element.Key, merged);
        }

        string json = JsonUtils.SerialiseDataToJson(newData);
        return json;
    }

    /// <summary>
    /// Copies in_a's references into a list, so raising a level changes the SaveData objects of
    /// in_a itself. Example: a holds FBAvatar_3 at level 5 rank 2, and b holds FBAvatar_3 at level
    /// 7 rank 1 plus FBAvatar_9; the result is FBAvatar_3 at level 7 rank 1, followed by FBAvatar_9
    /// appended.
    /// </summary>
    private SaveData[] Merge(SaveData[] in_a, SaveData[] in_b) {
        // Lists more flexible than arrays. Like a sane language
        List<SaveData> newData = new List<SaveData>(in_a);
        for (int i = 0; i < in_b.Length; i++) {
            bool found = false;
            for (int j = 0; j < newData.Count; j++) {
                if (in_b[i].m_avatarName == newData[j].m_avatarName) {
                    // The rank is taken only together with the higher level, so a better rank on a
                    // lower or equal level is dropped.
                    if (in_b[i].m_currentLevelIndex > newData[j].m_currentLevelIndex) {
                        newData[j].m_currentLevelIndex = in_b[i].m_currentLevelIndex;
                        newData[j].m_currentLevelRank = in_b[i].m_currentLevelRank;
                    }
                    // If not greater, nothing to do
                    found = true;
                    break;
                }
            }
            if (!found) {
                newData.Add(in_b[i]);
            }
        }

        return newData.ToArray();
    }

    /// <summary>
    /// Priority per island is stored data first, then arrays already in memory, then freshly
    /// generated ones.
    /// </summary>
    public void OnPullSuccess(string in_local) {
        Maybe<Dictionary<string, SaveData[][]>> localMaybe = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, SaveData[][]>>(in_local);
        Dictionary<string, SaveData[][]> localData = localMaybe.GetValue();

        // Makes sure the restore loops below have something to enumerate before the first
        // generation has run.
        if (m_fakeFollowingPlayers == null) {
            m_fakeFollowingPlayers = new Dictionary<string, FakeFollower[]>();
        }

        if (m_fakeLoopingFriends == null) {
            m_fakeLoopingFriends = new Dictionary<string, FakeLoop[]>();
        }

        // An empty stored dictionary, such as the one written after two unparsable payloads,
        // regenerates everything and saves it.
        if (localData.Count == 0) {
            Reset();
        }
        else {
            // Islands with no stored or current players get freshly generated ones.
            var previousFollowers = m_fakeFollowingPlayers;
            var previousLoopers = m_fakeLoopingFriends;
            // Generation replaces both dictionaries and advances the avatar counter, which is why
            // the old dictionaries are kept in locals first and copied back afterwards.
            CreateFollowingFriends();
            CreateLoopingFriends();
            foreach (var previous in previousFollowers) {
                m_fakeFollowingPlayers[previous.Key] = previous.Value;
            }
            foreach (var previous in previousLoopers) {
                m_fakeLoopingFriends[previous.Key] = previous.Value;
            }

            foreach (var element in localData) {
                string level = element.Key;

                // Stored records are read by slot index, so the saved layout must keep the
                // AvatarType order.
                var followers = Array.ConvertAll(element.Value[(int)AvatarType.FAKE_FOLLOWER], (SaveData saveData) => new FakeFollower(saveData.m_currentLevelIndex, saveData.m_currentLevelRank, saveData.m_avatarName));
                if (!m_fakeFollowingPlayers.ContainsKey(level)) {
                    m_fakeFollowingPlayers.Add(level, followers);
                }
                else {
                    m_fakeFollowingPlayers[level] = followers; 
                }


                var loop = Array.ConvertAll(element.Value[(int)AvatarType.FAKE_LOOPER], (SaveData saveData) => new FakeLoop(saveData.m_currentLevelIndex, saveData.m_currentLevelRank, saveData.m_avatarName));
                if (!m_fakeLoopingFriends.ContainsKey(level)) {
                    m_fakeLoopingFriends.Add(level, loop);
                }
                else {
                    m_fakeLoopingFriends[level] = loop;
                }

            }
        }
    }

    public void OnResolvedPublic(string in_local) { }
   
    /// <summary>
    /// Null or empty resolved data leaves the current players untouched.
    /// </summary>
    public void OnResolvedPrivate(string in_local) {
        if (!string.IsNullOrEmpty(in_local)) {
            OnPullSuccess(in_local);
        }
    }

    public void OnPushedPublic() { }
    public void OnPushedPrivate() { }

    /// <summary>
    /// Overwrites all in-memory players and the stored copy. Saving in the same step keeps the two
    /// in step.
    /// </summary>
    public void Reset() {
        CreateFollowingFriends();
        CreateLoopingFriends();
        Save();
    }


    /// <summary>
    /// No version conversion is done; the data passes through unchanged.
    /// </summary>
    public string ConvertVersion(int in_from, int in_to, string in_toConvert) {
        return in_toConvert;
    }
    #endregion
}
