/*
 * Builds and holds the state of a team challenge, split into a public part shared with other
 * players and a private part kept on this device. The public part holds the challenge id, chosen
 * levels, per-level target scores, participants keyed by ID, invites and state. The private part
 * holds a challenge count, a video flag and gifted IDs. CreateNewPublicSaveData picks a challenge
 * from the most recent difficulty and draws its levels at random. It then adds the local owner,
 * fills the targets and adds three generated participants whose scores are derived from those
 * targets. Instance lookups all go through PublicData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Both parts start as fresh instances from the field initializers, so PublicData and PrivateData
/// are non-null unless a setter assigns null.
/// </summary>
public class SocialChallengeSaveData
{
    public SocialChallengeSaveData()
    {
    }

    public PublicSaveData PublicData
    {
        get { return m_publicData; }
        set { m_publicData = value; }
    }

    public PrivateSaveData PrivateData
    {
        get { return m_privateData; }
        set { m_privateData = value; }
    }

    /// <summary>
    /// Picks one level per slot of the challenge. For each slot the metadata gives a room count,
    /// the pool is filtered to names for that count, and one match is drawn at random and removed
    /// from the pool so it cannot be drawn again. Example: room counts 2, 3, 2 yield one "SC_Rm2"
    /// level, one "SC_Rm3" level and a second, different "SC_Rm2" level.
    /// </summary>
    private static List<string> SelectSocialChallengeLevels(string in_socialChallengeId)
    {        
        List<string> levelsToPlay = new List<string>();

        LevelsListSystem.LevelLists availableLevels = LevelsListSystem.LevelLists.LoadConfigurationFile("SocialChallengeLevels");
        // Works on a copy so that removals leave the loaded configuration list untouched.
        List<string> mutableLevelsList = new List<string>(availableLevels.LevelsList);

        int numberOfRooms = SocialChallengeEconomyMetadata.GetNumberOfLevels(in_socialChallengeId);
        for (int roomIndex = 0; roomIndex < numberOfRooms; ++roomIndex)
        {
            int roomCount = SocialChallengeEconomyMetadata.GetNumberOfRoomForLevel(in_socialChallengeId, roomIndex);
            List<string> levelsList = GetLevelsListFromRoomsSize(mutableLevelsList, roomCount);

            // Unity's integer Range excludes the upper bound, so the index lies in 0..Count-1.
            // When no level matches, the list is empty and the indexed read below throws.
            int randomIndex = UnityEngine.Random.Range(0, levelsList.Count);
            string selectedLevel = levelsList[randomIndex];
            levelsToPlay.Add(selectedLevel);
            // Remove drops only the first equal entry from the pool.
            mutableLevelsList.Remove(selectedLevel);
        }

        return levelsToPlay;
    }

    /// <summary>
    /// Keeps, in input order, every name containing the marker plus the count; for example, 4 keeps
    /// names containing "SC_Rm4". Returns an empty list when nothing matches.
    /// </summary>
    private static List<string> GetLevelsListFromRoomsSize(List<string> in_levelsList, int in_roomsCount)
    {
        List<string> outLevelsList = new List<string>();

        for (int i = 0; i < in_levelsList.Count; ++i)
        {
            if (in_levelsList[i].Contains("SC_Rm" + in_roomsCount.ToString()))
            {
                outLevelsList.Add(in_levelsList[i]);
            }
        }

        return outLevelsList;
    }

    /// <summary>
    /// Joins owner and time with a bar, so "abc" and 12345 give "abc|12345".
    /// </summary>
    public static string CreateUniqueID(string in_ownerID, long in_timeOfCreation)
    {
        StringBuilder idMaker = new StringBuilder();
        idMaker.Append(in_ownerID);
        idMaker.Append("|");
        idMaker.Append(in_timeOfCreation.ToString());
        return idMaker.ToString();
    }
    
    /// <summary>
    /// Order matters here: m_scoreTargets must be filled before InsertFakePlayers, which sizes the
    /// fake score arrays and derives fake scores from those targets.
    /// </summary>
    public static PublicSaveData CreateNewPublicSaveData()
    {
        PublicSaveData data = new PublicSaveData();
        Maybe<string> ownerID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
        data.m_challengeId = SocialChallengeEconomyMetadata.GetRandomSocialChallengeIdFromDifficulty(
            AppSingleton<AdaptiveDifficultySystem>.GetInstance().GetMostRecentDifficulty());
        // The number of levels actually selected sets the length of m_scoreTargets, keeping
        // targets and m_levelsList index-aligned.
        data.m_levelsList = SelectSocialChallengeLevels(data.m_challengeId);

        int numberOfLevels = data.m_levelsList.Count;
        data.m_scoreTargets = new int[numberOfLevels];
        data.m_state = SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;
        data.m_uniqueChallengeID = CreateUniqueID(ownerID.GetValue(), AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp());
        // OB-9531 This update needs to go before making a team member
        AppSingleton<LevelsListSystem>.GetInstance().UpdateSocialChallengeIsland(data.m_challengeId, data.m_levelsList);

        // Create player for challenge user
        data.AddNewTeamMember(new SocialChallengeParticipant(
                ownerID.GetValue(),
                MessageCenter.GetLocalUserNameOrFallback(),
                numberOfLevels,
                1,
                true,
                false));

        // Starts the owner on the first level.
        data.GetParticipant(ownerID.GetValue()).CurrentLevelIndex = 0;
        // Set target scores for every level
        for (int i = 0; i < numberOfLevels; ++i)
        {
            // Target i belongs to level i of m_levelsList.
            data.m_scoreTargets[i] = SocialChallengeEconomyMetadata.GetLevelTargetScore(data.m_challengeId, i);
        }

        // Insert fake players
        InsertFakePlayers(ref data, 3);

        return data;
    }

    /// <summary>
    /// Adds generated participants with a rank near the local player's and a score for every level,
    /// derived from the challenge targets scaled by a difficulty profile chosen from the highest
    /// unlocked level.
    /// </summary>
    private static void InsertFakePlayers(ref PublicSaveData in_saveData, int in_fakePlayerCount)
    {
        // Relies on m_scoreTargets already being allocated and filled by the caller.
        int levelCount = in_saveData.m_scoreTargets.Length;
        Maybe<LevelsListSystem.LevelInfo> currentLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();
        SocialFakeAccountEconData.SocialPlayerMetaData.SocialPlayer fakePlayerProfile = 
            SocialFakeAccountEconData.GetPlayerFromDifficulty(AppSingleton<AdaptiveDifficultySystem>.GetInstance().GetLevelDifficulty(currentLevel.GetValue()));
        
        float[] modifiedTargetScores = new float[levelCount];
        for (int j = 0; j < levelCount; ++j)
        {
            // Integer division runs before the result is stored as a float, so a target of 1234
            // becomes 246, not 246.8.
            modifiedTargetScores[j] = in_saveData.m_scoreTargets[j] / 5;
        }

        // Each fake name is used both as the participant's ID and as its display name.
        string[] fakeNames = SocialFakeAccountEconData.GetFakeNames(in_fakePlayerCount);
        int localPlayerSocialRank = AppSingleton<PlayerXP>.GetInstance().GetCurrentSocialRank();

        
        // The rank comes from a float range around the local rank and is cast to int; see
        // k_fakeRankRange for a worked example.
        for (int playerIndex = 0; playerIndex < in_fakePlayerCount; ++playerIndex)
        {
            string hatchID = fakeNames[playerIndex];
            // A clash is only logged. AddNewTeamMember below then warns and keeps the existing
            // member, so that fake player is not added.
            if (in_saveData.TeamMembers.ContainsKey(hatchID))
            {
                LogUtils.ErrorLog(string.Format("SocialChallengeSaveData::InsertFakePlayers - There is already a team member names: {0}", hatchID));
            }
            // GDD definition of fake user is basically an average of all existing users so give them full access to level
            SocialChallengeParticipant fakePlayer = new SocialChallengeParticipant(hatchID, hatchID, levelCount, 1, false, true);

            /*	*	*	*	*	Generating ranks (FAKE!!!) 	*	*	*	*	*/

            fakePlayer.SocialRank = (int)UnityEngine.Random.Range(Mathf.Max(1, localPlayerSocialRank - k_fakeRankRange.x), localPlayerSocialRank + k_fakeRankRange.y);

            // Set scores for each level
            for (int levelIndex = 0; levelIndex < levelCount; ++levelIndex)
            {
                // The modifier is fetched again for every level.
                float scoreModifier = fakePlayerProfile.GetAverageScoreModifier();
                // Example: a scaled target of 246 with a modifier of 1.1 gives 270.6, truncated to
                // 270.
                int score = (int)(modifiedTargetScores[levelIndex] * scoreModifier);
                // Continuing the example, 270 % 50 leaves 20, so the stored score is 250.
                int remainder = score % k_roundValue;
                if (remainder > 0)
                {
                    // Round score down so ends in 0 or 50
                    score -= remainder;
                }
                fakePlayer.LevelScores[levelIndex] = score;                
            }

            in_saveData.AddNewTeamMember(fakePlayer);
        }
    }

    /// <summary>
    /// Returns null when no participant has that ID.
    /// </summary>
    public SocialChallengeParticipant GetParticipant(string in_hatchID)
    {
        return PublicData.GetParticipant(in_hatchID);
    }

    public SocialChallengeParticipant GetLocalParticipant()
    {
        // Looks up the local account's participant; the result is null when that account is not on
        // the team.
        Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
        return PublicData.GetParticipant(accountId.GetValue());
    }

    /// <summary>
    /// Stops at the first participant in a level; an empty team gives false.
    /// </summary>
    public bool IsTeamMemberInLevel()
    {
        foreach (SocialChallengeParticipant participant in PublicData.TeamMembers.Values)
        {
            if (participant.IsInLevel)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Index 0 is zeroed only when a participant has more than one level score, so a single-level
    /// array keeps its score. DisplayScore is reset for every participant.
    /// </summary>
    public void ZeroLevelOneScores()
    {
        foreach (SocialChallengeParticipant participant in PublicData.TeamMembers.Values)
        {
            if (participant.LevelScores.Length > 1)
            {
                participant.LevelScores[0] = 0;
            }            
            participant.DisplayScore = 0;
        }
     }

    /// <summary>
    /// Clears the private part first and then the public part.
    /// </summary>
    public void ClearAllData()
    {
        PrivateData.ClearData();
        PublicData.ClearData();
    }

    private PrivateSaveData m_privateData = new PrivateSaveData();
    private PublicSaveData m_publicData = new PublicSaveData();

    // Fill this class with data that is saved online/publicly
    public class PublicSaveData 
    {
        public PublicSaveData()
        { }

        public string m_uniqueChallengeID = string.Empty;

        // Scores
        private Dictionary<string, SocialChallengeParticipant> m_teamMembers = new Dictionary<string, SocialChallengeParticipant>();
        /// <summary>
        /// Entries are added through AddNewTeamMember, which keys each one by its HatchID.
        /// </summary>
        public Dictionary<string, SocialChallengeParticipant> TeamMembers
        {
            get { return m_teamMembers; }
            set { m_teamMembers = value; }
        }
        public int TeamCount
        {
            get{ return TeamMembers.Count; }
        }

        /// <summary>
        /// Copies the incoming values into the stored object in place, so other references to it
        /// see the change, and ignores unknown IDs. CopyTo throws if the incoming score array is
        /// longer than the stored one; a shorter array leaves the remaining scores unchanged. Name
        /// and owner flag are not copied.
        /// </summary>
        public void UpdateTeamMember(string in_hatchID, SocialChallengeParticipant in_participant)
        {
            if (TeamMembers.ContainsKey(in_hatchID))
            {
                SocialChallengeParticipant participant = TeamMembers[in_hatchID];
                participant.IsInLevel = in_participant.IsInLevel;
                in_participant.LevelScores.CopyTo(participant.LevelScores, 0);
                participant.SocialRank = in_participant.SocialRank;
                participant.CurrentLevelIndex = in_participant.CurrentLevelIndex;
                participant.LastPlayedEpoch = in_participant.LastPlayedEpoch;
            }
        }

        /// <summary>
        /// Keeps the first participant registered for a HatchID; later duplicates are only logged.
        /// </summary>
        public void AddNewTeamMember(SocialChallengeParticipant in_participant)
        {
            if (!m_teamMembers.ContainsKey(in_participant.HatchID))
            {
                m_teamMembers.Add(in_participant.HatchID, in_participant);
            }
            else
            {
                LogUtils.WarningLog("Participant is already a team member");
            }
        }

        /// <summary>
        /// The input keys are ignored, and each value is re-keyed by its own HatchID.
        /// </summary>
        public void AddTeamMemberRange(Dictionary<string, SocialChallengeParticipant> in_teamMembers)
        {
            foreach (var entry in in_teamMembers)
            {
                AddNewTeamMember(entry.Value);
            }
        }

        public void RemoveTeamMember(string in_hatchID)
        {
            if (m_teamMembers.ContainsKey(in_hatchID))
            {
                m_teamMembers.Remove(in_hatchID);
            }
            else
            {
                LogUtils.ErrorLog(string.Format("{0}::RemoveTeamMember - No team member found for the ID: {1}", GetType(), in_hatchID));
            }
        }

        /// <summary>
        /// Returns the first owner met in dictionary enumeration order, or an empty string when no
        /// participant is the owner.
        /// </summary>
        public string GetOwnerID()
        {
            foreach (SocialChallengeParticipant participant in TeamMembers.Values)
            {
                if (participant.IsOwner)
                {
                    return participant.HatchID;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Moves the local player to the furthest level any member has reached, or one past it if
        /// the local player is already there. The result is clamped to the challenge's level count
        /// minus one. Example with 3 levels: local 1 and best 2 gives 2; local 2 and best 2 gives
        /// 3, clamped to 2.
        /// </summary>
        public void FindNextLevel()
        {
            Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
            SocialChallengeParticipant localParticipant = GetParticipant(accountId.GetValue());
            int currentLevel = localParticipant.CurrentLevelIndex;

            foreach (SocialChallengeParticipant teamMember in TeamMembers.Values)
            {
                currentLevel = Mathf.Max(currentLevel, teamMember.CurrentLevelIndex);
            }

            // If the current playing level == the local participant's level then
            // progress to the next level
            if (currentLevel == localParticipant.CurrentLevelIndex)
            {
                ++currentLevel;
            }            

            // Clamp the current level to the number of possible levels
            currentLevel = Mathf.Clamp(currentLevel, 0, SocialChallengeEconomyMetadata.GetNumberOfLevels(m_challengeId) - 1);
            localParticipant.CurrentLevelIndex = currentLevel;
        }

        public SocialChallengeParticipant GetParticipant(string in_hatchID)
        {
            SocialChallengeParticipant member = null;
            // TryGetValue leaves member null when the ID is missing, and its bool result goes
            // unused.
            bool result = TeamMembers.TryGetValue(in_hatchID, out member);
            return member;
        }

        public DateTime m_levelEndTime = DateTime.UtcNow;

        public SocialChallengeSystem.ChallengeState m_state = SocialChallengeSystem.ChallengeState.INACTIVE;

        /// <summary>
        /// Stays null until a challenge is created or copied, and ClearData sets it back to null.
        /// </summary>
        public int[] m_scoreTargets = null;

        // Invites
        public List<string> m_invitesPending = new List<string>();
        /// <summary>
        /// ClearData leaves this list untouched.
        /// </summary>
        public List<bool> m_invitesSent = new List<bool>();

        public string m_challengeId = string.Empty;
        public List<string> m_levelsList = new List<string>();

        /// <summary>
        /// Takes targets, end time, ids, levels and pending invites, but not team members, and
        /// always resets the state to WAITING_TO_PLAY. m_levelsList ends up referring to the same
        /// list as the source. The source's m_scoreTargets must be non-null.
        /// </summary>
        public void CopyData(PublicSaveData in_copyData)
        {
            // Copy score targets as client and server may have a different number of levels defined
            m_scoreTargets = new int[in_copyData.m_scoreTargets.Length];
            for (int i = 0; i < m_scoreTargets.Length; ++i)
            {
                m_scoreTargets[i] = in_copyData.m_scoreTargets[i];
            }

            m_levelEndTime = in_copyData.m_levelEndTime;
            m_challengeId = in_copyData.m_challengeId;
            m_uniqueChallengeID = in_copyData.m_uniqueChallengeID;
            m_levelsList = in_copyData.m_levelsList;
            m_state = SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;

            // Invites
            m_invitesPending.Clear();
            m_invitesPending.AddRange(in_copyData.m_invitesPending);
        }

        /// <summary>
        /// Returns the public part to the same values a new instance starts with, apart from
        /// m_invitesSent.
        /// </summary>
        public void ClearData()
        {
            TeamMembers.Clear();
            m_invitesPending.Clear();
            m_levelEndTime = DateTime.UtcNow;
            m_challengeId = string.Empty;
            m_levelsList.Clear();
            m_scoreTargets = null;
            m_state = SocialChallengeSystem.ChallengeState.INACTIVE;
            m_uniqueChallengeID = string.Empty;
        }
    }

    // Fill this class with data that is relevant only on this device
    public class PrivateSaveData 
    {
        public PrivateSaveData()
        { }

        public int m_challengeCount = 0;
        public bool m_videoAvailable = true;

        // Store the IDs of all the hatches that we have gifted to
        public List<string> m_giftedIDs = new List<string>();

        /// <summary>
        /// Keeps m_challengeCount; ClearData adds that reset on top of this one.
        /// </summary>
        public void ResetLevelData()
        {
            m_videoAvailable = true;
            ClearGiftedIDs();
        }

        public void ClearData()
        {
            ResetLevelData();
            m_challengeCount = 0;
        }

        public void SetVideoPlayAvailable(bool in_videoAvailable)
        {
            m_videoAvailable = in_videoAvailable;
        }

        public bool HasGiftBeenSent(string in_hatchID)
        {
            return m_giftedIDs.Contains(in_hatchID);
        }

        /// <summary>
        /// Records each ID at most once and only logs a warning on repeats.
        /// </summary>
        public void RecordGiftSent(string in_hatchID)
        {
            if (HasGiftBeenSent(in_hatchID) == false)
            {
                m_giftedIDs.Add(in_hatchID);
            }
            else
            {
                LogUtils.WarningLog("Gift already sent to hatch ID: " + in_hatchID);
            }
        }

        public void ClearGiftedIDs()
        {
            m_giftedIDs.Clear();
        }
    }

    /// <summary>
    /// Fake scores are rounded down to a multiple of this value.
    /// </summary>
    private const int k_roundValue = 50;

    /// <summary>
    /// x is subtracted from and y added to the local rank. For local rank 10 the range is 8 to 12;
    /// for rank 1 the lower bound is held at 1, giving 1 to 3. The cast to int truncates the float
    /// drawn from that range.
    /// </summary>
    private static readonly Vector2 k_fakeRankRange = new Vector2(2, 2);
}
