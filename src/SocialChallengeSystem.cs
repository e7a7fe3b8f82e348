/*
 * Runs a team score challenge for the local player as an app-wide singleton that saves one record
 * and shares its public half with teammates. Local actions (level results, invites, accepting,
 * ending) change m_saveData, push it to online storage through Save, and broadcast a snapshot of
 * the public data as a SOCIAL message through SendMsgToAllIDs. Incoming SOCIAL messages are
 * parsed, put in priority order, digested into the same record and then deleted, except invites,
 * which stay for display. Update moves the challenge from playing into a grace period, then
 * ending, then inactive as time runs out. Pull must run once before incoming messages are listened
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Implementing IOnlineStorage lets the online storage system drive loading, conflict resolution
/// and pushes for this record under k_milenorStorageKey.
/// </summary>
public class SocialChallengeSystem : AppSingleton<SocialChallengeSystem>, IOnlineStorage
{
	public const int k_completionKeysReward = 3;
	/// <summary>
	/// SendMsgToAllIDs skips any pending invitee whose ID contains this text, so those entries
	/// never get a network message.
	/// </summary>
	public const string k_fakeName = "Anonymous";
	public const int k_socialChallengeTeamCount = 5;
	public const int k_fakePlayerCount = 3;
	/// <summary>
	/// The one key used by GetStorageKey, Pull and Save, so the pulled and pushed records are the
	/// same entry.
	/// </summary>
	private const string k_milenorStorageKey = "SocialChallenge";
	private const int k_socialGameCost = 1;
	/// <summary>
	/// Added to m_levelEndTime in Update; for example, a level ending at 12:00 keeps GRACE_PERIOD
	/// until 12:30 unless no teammate is still in the level.
	/// </summary>
	private const double k_socialGracePeriodMins = 30.0;
	private const float k_warningMinsRemaining = 60f;
	/// <summary>
	/// Holds the whole saved record; PublicData carries the state and team and is what goes out in
	/// messages, while PrivateData (challenge count, video flag, gifts) stays local. OnPullSuccess
	/// replaces the whole object, so references to its parts taken before a pull go stale.
	/// </summary>
	private SocialChallengeSaveData m_saveData;
	/// <summary>
	/// Loaded on the first LoadMessageUIElement call and reused after that.
	/// </summary>
	private GameObject m_invitePrefab;

	/// <summary>
	/// Starting with an empty delegate lets the class raise the event without a null check; it is
	/// raised after a new challenge is set up and after a successful pull.
	/// </summary>
	public event System.Action OnChallengeStateUpdated = delegate{};
	
	/// <summary>
	/// A batch of steps; ExecuteCommand runs the CommandType entries in array order, so their order
	/// in the array is the order of effect.
	/// </summary>
	public class Command
	{
		public enum Type
		{
			ZERO_SCORES,
			CALCULATE_WIN_SCORES,
			BEGIN_SCORE_CEREMONY
		}
		
		public SocialChallengeSystem.Command.Type[] CommandType;
	}
	
	/// <summary>
	/// Sent as the JSON body of a SOCIAL network message. When it is received,
	/// ParseJsonMessageToSocialMessage overwrites the ID, timestamp, sender ID and sender name with
	/// the envelope's values, so the defaults below only last in outgoing bodies.
	/// </summary>
	public class SocialMessage
	{
		public enum MessageType
		{
			ERROR,
			INVITE,
			INVITE_ACCEPTED,
			INVITE_DECLINED,
			TEAM_AT_CAPACITY,
			UPDATE,
			CHALLENGE_ENDED
		}
		
		/// <summary>
		/// A snapshot of the sender's public challenge data; receivers match it to their own
		/// challenge by its owner ID and m_uniqueChallengeID.
		/// </summary>
		public SocialChallengeSaveData.PublicSaveData m_saveData;
		public SocialChallengeSystem.SocialMessage.MessageType m_msgType;
		public string m_senderID = "SenderID";
		public string m_senderName = "SenderName";
		/// <summary>
		/// Used as the sort key in PrioritiseSocialMessages; outgoing messages pass 0, and received
		/// copies take the envelope time.
		/// </summary>
		public long m_timeStamp;
		public string m_msgID = "MsgID";
		
		public SocialMessage()
		{
		}
		
		public SocialMessage(SocialChallengeSystem.SocialMessage.MessageType in_msgType, string in_senderName, SocialChallengeSaveData.PublicSaveData in_saveData, long in_timeStamp = 0L)
		{
			this.m_msgType = in_msgType;
			this.m_senderName = in_senderName;
			this.m_saveData = in_saveData;
			this.m_timeStamp = in_timeStamp;
		}
	}
	
	/// <summary>
	/// Update moves WAITING_TO_PLAY or WAITING_FOR_TEAM to GRACE_PERIOD, then to ENDING, then to
	/// INACTIVE through ChallengeEnded. The level callbacks set WAITING_FOR_TEAM, REWARDS_WAITING
	/// and COMPLETE. IsChallengeActive treats every value except INACTIVE as active.
	/// </summary>
	public enum ChallengeState
	{
		WAITING_TO_PLAY,
		WAITING_FOR_TEAM,
		REWARDS_WAITING,
		ENDING,
		INACTIVE,
		GRACE_PERIOD,
		COMPLETE
	}
	
	/// <summary>
	/// Makes sure the record exists before Pull finishes, so Update and the getters do not run
	/// against a null record in the first frames.
	/// </summary>
	public override void OnAwake()
	{
		if (this.m_saveData == null)
		{
			this.m_saveData = new SocialChallengeSaveData();
		}
	}
	
	/// <summary>
	/// Listens only to game events here; the message-center handler is added by Pull once the saved
	/// record has loaded.
	/// </summary>
	private void Start()
	{
		GameEventSystem gameEventSystem = AppSingleton<GameEventSystem>.GetInstance();
		if (gameEventSystem != null)
		{
			gameEventSystem.OnEvent += this.OnGameEvent;
		}
	}
	
	/// <summary>
	/// Removes both handlers, the one added in Start and the one added in Pull.
	/// </summary>
	public override void OnRelease()
	{
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		if (messageCenter != null)
		{
			messageCenter.OnMessagesChanged -= this.OnMessagesChanged;
		}
		GameEventSystem gameEventSystem = AppSingleton<GameEventSystem>.GetInstance();
		if (gameEventSystem != null)
		{
			gameEventSystem.OnEvent -= this.OnGameEvent;
		}
	}
	
	/// <summary>
	/// Runs each frame and only makes time-driven changes; it changes state in memory without
	/// calling Save or raising OnChallengeStateUpdated, except that ChallengeEnded saves.
	/// </summary>
	private void Update()
	{
		SocialChallengeSystem.ChallengeState state = this.m_saveData.PublicData.m_state;
		switch (state)
		{
		case SocialChallengeSystem.ChallengeState.GRACE_PERIOD:
			// The deadline is compared with the device UTC clock here, while GetRemainingTimeSpan
			// uses server time. Leaving early when no teammate is in a level ends the grace period
			// as soon as nobody is still playing.
			if (this.m_saveData.PublicData.m_levelEndTime.AddMinutes(k_socialGracePeriodMins) <= System.DateTime.UtcNow || !this.m_saveData.IsTeamMemberInLevel())
			{
				this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.ENDING;
			}
			break;
		case SocialChallengeSystem.ChallengeState.ENDING:
			// Waits until the local player is out of the level so the challenge is not closed
			// during a run; OnLevelComplete, OnLevelFailed and OnLevelLeft clear the flag.
			if (!this.m_saveData.GetLocalParticipant().IsInLevel)
			{
				this.ChallengeEnded();
			}
			break;
		default:
			// States other than the two waiting states have no timed change.
			if (state != SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY && state != SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM)
			{
				return;
			}
			// A negative remaining span means the server clock has passed m_levelEndTime, for
			// example 5 seconds past gives -5.
			if (this.GetRemainingTimeSpan().TotalSeconds < 0.0)
			{
				this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.GRACE_PERIOD;
			}
			break;
		}
	}
	
	/// <summary>
	/// Fills the gap to the current target with scores for the fake participants so the team total
	/// reaches the target exactly, then marks rewards as waiting. With a gap of 100 and three
	/// fakes, the first might get Random.Range(0,100) = 40, the second Range(0,60) = 25, and the
	/// last the remaining 35. The total added is always the full gap.
	/// </summary>
	private void CalculateWinningScore()
	{
		List<SocialChallengeParticipant> fakeParticipants = new List<SocialChallengeParticipant>();
		List<string> participantsList = this.GetParticipantsList();
		for (int i = 0; i < participantsList.Count; i++)
		{
			SocialChallengeParticipant participant = this.GetParticipant(participantsList[i]);
			if (participant.IsFakeAccount)
			{
				fakeParticipants.Add(participant);
			}
		}
		// A gap of zero or less, or a team with no fake participants, adds nothing, but the state
		// still becomes REWARDS_WAITING.
		int remainingScore = this.GetCurrentTargetScore() - this.GetCurrentAccumulativeScore();
		if (remainingScore > 0)
		{
			int currentLevelIndex = this.GetCurrentLevelIndex();
			int scoreShare = 0;
			for (int j = 0; j < fakeParticipants.Count; j++)
			{
				if (j == fakeParticipants.Count - 1)
				{
					scoreShare = remainingScore;
				}
				else
				{
					// The integer Random.Range excludes its upper bound, so a share is at most
					// remainingScore - 1 and the last fake is left a positive amount whenever the
					// gap is at least 1.
					scoreShare = UnityEngine.Random.Range(0, remainingScore);
				}
				remainingScore -= scoreShare;
				fakeParticipants[j].LevelScores[currentLevelIndex] += scoreShare;
			}
		}
		this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.REWARDS_WAITING;
	}
	
	/// <summary>
	/// Sets up the tutorial version of a challenge on the record that CreateNewChallenge has just
	/// made fresh.
	/// </summary>
	private void LoadTutotialLevel()
	{
		// The challenge ID must be set first, because the level list and the score target array
		// are both sized from it.
		this.m_saveData.PublicData.m_challengeId = SocialChallengeEconomyMetadata.GetRandomSocialChallengeIdFromDifficulty(AdaptiveDifficultySystem.Difficulty.TUTORIAL);
		this.m_saveData.PublicData.m_levelsList = this.SelectSocialChallengeTutorialLevels();
		this.m_saveData.PublicData.m_scoreTargets = new int[SocialChallengeEconomyMetadata.GetNumberOfLevels(this.m_saveData.PublicData.m_challengeId)];
		AppSingleton<LevelsListSystem>.GetInstance().UpdateSocialChallengeIsland(this.m_saveData.PublicData.m_challengeId, this.m_saveData.PublicData.m_levelsList);

		this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;
		for (int i = 0; i < this.m_saveData.PublicData.m_scoreTargets.Length; i++)
		{
			this.m_saveData.PublicData.m_scoreTargets[i] = SocialChallengeEconomyMetadata.GetLevelTargetScore(this.m_saveData.PublicData.m_challengeId, i);
		}
		// Sets the deadline and its warning notifications before saving, so the pushed record and
		// the event listeners see a complete challenge.
		this.SetChallengeLevelTimeLimit();
		this.Save();
		this.OnChallengeStateUpdated();
	}
	
	/// <summary>
	/// Joins another player's challenge from their invite snapshot and returns true, or returns
	/// false when the inbox already holds a TEAM_AT_CAPACITY or INVITE_ACCEPTED message for that
	/// owner and challenge ID.
	/// </summary>
	private bool AcceptInvite(string in_hostAccountID, SocialChallengeSaveData.PublicSaveData in_saveData)
	{
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		string localAccountID = accountId.GetValue();
		List<SocialChallengeSystem.SocialMessage> messagesForChallenge = this.GetMessagesForChallenge(in_hostAccountID, in_saveData.m_uniqueChallengeID);
		// Any such message in the inbox is taken to mean the team is already full, and the join is
		// refused.
		for (int msgIndex = 0; msgIndex < messagesForChallenge.Count; msgIndex++)
		{
			if (messagesForChallenge[msgIndex].m_msgType == SocialChallengeSystem.SocialMessage.MessageType.TEAM_AT_CAPACITY || messagesForChallenge[msgIndex].m_msgType == SocialChallengeSystem.SocialMessage.MessageType.INVITE_ACCEPTED)
			{
				// Adds one SOCIAL_CURRENCY when the join is refused.
				AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1, false, false, false);
				// When the blocking message is INVITE_ACCEPTED rather than TEAM_AT_CAPACITY, this
				// player sends TEAM_AT_CAPACITY to the team's real members and to the other
				// pending invitees.
				if (messagesForChallenge[msgIndex].m_msgType != SocialChallengeSystem.SocialMessage.MessageType.TEAM_AT_CAPACITY)
				{
					SocialChallengeSystem.SocialMessage capacityMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.TEAM_AT_CAPACITY, MessageCenter.GetLocalUserNameOrFallback(), in_saveData, 0L);
					string msgContents = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(capacityMessage, false);
					// Removes the local ID from the incoming snapshot's parallel pending and sent
					// lists, so the broadcast below does not go back to this player.
					int inviteIndex = in_saveData.m_invitesPending.IndexOf(localAccountID);
					if (inviteIndex != -1)
					{
						in_saveData.m_invitesPending.RemoveAt(inviteIndex);
						in_saveData.m_invitesSent.RemoveAt(inviteIndex);
					}
					foreach (SocialChallengeParticipant participant in in_saveData.TeamMembers.Values)
					{
						if (!participant.IsFakeAccount)
						{
							AppSingleton<MessageCenter>.GetInstance().SendNetworkMessage(participant.HatchID, MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, msgContents, MessageCenter.SendPriority.BLOCKING, null);
						}
					}
					for (int i = 0; i < in_saveData.m_invitesPending.Count; i++)
					{
						AppSingleton<MessageCenter>.GetInstance().SendNetworkMessage(in_saveData.m_invitesPending[i], MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, msgContents, MessageCenter.SendPriority.BLOCKING, null);
					}
				}
				// Deletes every inbox message for that challenge, so a later accept of the same
				// invite finds nothing to refuse on.
				this.PurgeMessagesForSocialChallenge(in_hostAccountID, in_saveData.m_uniqueChallengeID);
				return false;
			}
		}
		// Replaces the local public data with the host's snapshot and resets the private per-level
		// data; the challenge count increase lets SolveConflictPrivate prefer this newer record.
		this.m_saveData.PublicData.ClearData();
		this.m_saveData.PrivateData.ResetLevelData();
		this.m_saveData.PublicData.CopyData(in_saveData);
		this.m_saveData.PrivateData.m_challengeCount++;
		// The local player is added before the host's members are copied in; each participant gets
		// one slot per score target.
		SocialChallengeParticipant socialChallengeParticipant = new SocialChallengeParticipant(localAccountID, MessageCenter.GetLocalUserNameOrFallback(), in_saveData.m_scoreTargets.Length, 1, false, false);
		this.m_saveData.PublicData.AddNewTeamMember(socialChallengeParticipant);
		this.m_saveData.PublicData.AddTeamMemberRange(in_saveData.TeamMembers);
		this.RemoveFromInviteList(localAccountID);
		int[] treasureHuntNotifIntervals = GeneralEconomyMetadata.GetTreasureHuntNotifIntervals();
		for (int j = 0; j < treasureHuntNotifIntervals.Length; j++)
		{
			// A warning is scheduled only if it falls in the future. For example, with the end 10
			// hours away and intervals {1, 4, 12}, warnings are set 1 and 4 hours before the end,
			// and 12 is skipped.
			if (System.DateTime.Compare(this.m_saveData.PublicData.m_levelEndTime, AppSingleton<ServerTime>.GetInstance().GetServerDateTime().AddHours((double)treasureHuntNotifIntervals[j])) > 0)
			{
				AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(this.m_saveData.PublicData.m_levelEndTime.Subtract(new System.TimeSpan(treasureHuntNotifIntervals[j], 0, 0)), LocalNotificationSystem.NotificationTypes.SOCIAL_CHALLENGE_TIME_WARNING, default(System.Collections.Generic.KeyValuePair<string, string>), string.Empty, true);
			}
		}
		AppSingleton<LevelsListSystem>.GetInstance().UpdateSocialChallengeIsland(this.m_saveData.PublicData.m_challengeId, this.m_saveData.PublicData.m_levelsList);
		this.m_saveData.PublicData.FindNextLevel();
		// The INVITE_ACCEPTED body is serialised before the backlog is processed, so the broadcast
		// carries the state as it was right after joining.
		SocialChallengeSystem.SocialMessage acceptedMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.INVITE_ACCEPTED, MessageCenter.GetLocalUserNameOrFallback(), this.m_saveData.PublicData, 0L);
		string acceptedJson = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(acceptedMessage, false);
		// Digests messages that were waiting for this challenge, such as updates from teammates,
		// into the newly copied data, and saves.
		this.ProcessMessageBacklog();
		this.SendMsgToAllIDs(acceptedJson, SocialChallengeSystem.SocialMessage.MessageType.INVITE_ACCEPTED, MessageCenter.SendPriority.BLOCKING, null);
		this.Save();
		return true;
	}
	
	/// <summary>
	/// Sends INVITE_DECLINED, carrying the host's snapshot, to everyone involved in that challenge
	/// except the local player and fake accounts.
	/// </summary>
	public void DeclineInvite(string in_declinedID, SocialChallengeSaveData.PublicSaveData in_saveData)
	{
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// Changes the snapshot passed in, not the local record, so the declined ID does not appear
		// in the pending list that is sent out.
		int inviteIndex = in_saveData.m_invitesPending.IndexOf(in_declinedID);
		if (inviteIndex != -1)
		{
			in_saveData.m_invitesPending.RemoveAt(inviteIndex);
			in_saveData.m_invitesSent.RemoveAt(inviteIndex);
		}
		SocialChallengeSystem.SocialMessage declinedMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.INVITE_DECLINED, MessageCenter.GetLocalUserNameOrFallback(), in_saveData, 0L);
		string msgContents = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(declinedMessage, false);
		foreach (SocialChallengeParticipant participant in in_saveData.TeamMembers.Values)
		{
			if (participant.HatchID != accountId.GetValue() && !participant.IsFakeAccount)
			{
				messageCenter.SendNetworkMessage(participant.HatchID, MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, msgContents, MessageCenter.SendPriority.BLOCKING, null);
			}
		}
		for (int i = 0; i < in_saveData.m_invitesPending.Count; i++)
		{
			if (accountId.GetValue() != in_saveData.m_invitesPending[i])
			{
				messageCenter.SendNetworkMessage(in_saveData.m_invitesPending[i], MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, msgContents, MessageCenter.SendPriority.BLOCKING, null);
			}
		}
	}
	
	/// <summary>
	/// Returns the SOCIAL inbox messages that parse, carry save data, and match both the owner ID
	/// and the unique challenge ID; matching the owner alone would mix up different challenges from
	/// the same host.
	/// </summary>
	private List<SocialChallengeSystem.SocialMessage> GetMessagesForChallenge(string in_ownerID, string in_uniqueID)
	{
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		List<JSONMessage> socialJsonMessages = messageCenter.GetMessages().FindAll((JSONMessage msg) => msg.MsgType == JSONMessage.MessageType.SOCIAL);
		List<SocialChallengeSystem.SocialMessage> result = new List<SocialChallengeSystem.SocialMessage>();
		for (int i = 0; i < socialJsonMessages.Count; i++)
		{
			SocialChallengeSystem.SocialMessage socialMessage = this.ParseJsonMessageToSocialMessage(socialJsonMessages[i]);
			if (socialMessage == null || socialMessage.m_saveData == null)
			{
				continue;
			}
			if (string.Equals(socialMessage.m_saveData.GetOwnerID(), in_ownerID) && socialMessage.m_saveData.m_uniqueChallengeID == in_uniqueID)
			{
				result.Add(socialMessage);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Parses every SOCIAL message in the inbox, handles them in priority order, then deletes the
	/// ones DigestMessage reports as consumed and saves the record.
	/// </summary>
	private void ProcessMessageBacklog()
	{
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		List<JSONMessage> messages = messageCenter.GetMessages();
		List<SocialChallengeSystem.SocialMessage> socialMessages = this.ParseJsonMessageToSocialMessage(messages);
		socialMessages = this.PrioritiseSocialMessages(socialMessages);
		List<string> digestedIDs = new List<string>();
		for (int i = 0; i < socialMessages.Count; i++)
		{
			// DigestMessage returns false only for INVITE, so invites stay in the inbox for
			// FilterDisplayableMessages and LoadMessageUIElement.
			if (this.DigestMessage(socialMessages[i]))
			{
				digestedIDs.Add(socialMessages[i].m_msgID);
			}
		}
		// Deleting happens after the loop, so the list being read is not changed while it is
		// processed.
		for (int j = 0; j < digestedIDs.Count; j++)
		{
			AppSingleton<MessageCenter>.GetInstance().DeleteMessage(digestedIDs[j]);
		}
		this.Save();
	}
	
	/// <summary>
	/// Deletes every inbox message tied to that owner and challenge ID.
	/// </summary>
	private void PurgeMessagesForSocialChallenge(string in_ownerID, string in_uniqueID)
	{
		List<SocialChallengeSystem.SocialMessage> messagesForChallenge = this.GetMessagesForChallenge(in_ownerID, in_uniqueID);
		for (int i = 0; i < messagesForChallenge.Count; i++)
		{
			AppSingleton<MessageCenter>.GetInstance().DeleteMessage(messagesForChallenge[i].m_msgID);
		}
	}
	
	/// <summary>
	/// Orders messages in three groups: TEAM_AT_CAPACITY and CHALLENGE_ENDED first, then the invite
	/// kinds, then UPDATE. Each group is sorted by timestamp, so capacity and end events apply
	/// before any join or score change of the same pass.
	/// </summary>
	private List<SocialChallengeSystem.SocialMessage> PrioritiseSocialMessages(List<SocialChallengeSystem.SocialMessage> in_socialMessages)
	{
		List<SocialChallengeSystem.SocialMessage> highPriority = new List<SocialChallengeSystem.SocialMessage>();
		List<SocialChallengeSystem.SocialMessage> invitePriority = new List<SocialChallengeSystem.SocialMessage>();
		List<SocialChallengeSystem.SocialMessage> updatePriority = new List<SocialChallengeSystem.SocialMessage>();
		for (int i = 0; i < in_socialMessages.Count; i++)
		{
			SocialChallengeSystem.SocialMessage socialMessage = in_socialMessages[i];
			switch (socialMessage.m_msgType)
			{
			case SocialChallengeSystem.SocialMessage.MessageType.INVITE:
			case SocialChallengeSystem.SocialMessage.MessageType.INVITE_ACCEPTED:
			case SocialChallengeSystem.SocialMessage.MessageType.INVITE_DECLINED:
				invitePriority.Add(socialMessage);
				break;
			case SocialChallengeSystem.SocialMessage.MessageType.TEAM_AT_CAPACITY:
			case SocialChallengeSystem.SocialMessage.MessageType.CHALLENGE_ENDED:
				highPriority.Add(socialMessage);
				break;
			default:
				// ERROR messages are only logged and are left out of the result, so they are never
				// digested or deleted here.
				if (socialMessage.m_msgType == SocialChallengeSystem.SocialMessage.MessageType.ERROR)
				{
					LogUtils.ErrorLog(string.Format("{0}::PrioritiseSocialMessages - ERROR MSG", base.GetType()));
				}
				else if (socialMessage.m_msgType == SocialChallengeSystem.SocialMessage.MessageType.UPDATE)
				{
					updatePriority.Add(socialMessage);
				}
				break;
			}
		}
		// OrderBy is a stable sort, so messages with equal timestamps keep their inbox order.
		highPriority = highPriority.OrderBy((SocialChallengeSystem.SocialMessage msg) => msg.m_timeStamp).ToList<SocialChallengeSystem.SocialMessage>();
		invitePriority = invitePriority.OrderBy((SocialChallengeSystem.SocialMessage msg) => msg.m_timeStamp).ToList<SocialChallengeSystem.SocialMessage>();
		updatePriority = updatePriority.OrderBy((SocialChallengeSystem.SocialMessage msg) => msg.m_timeStamp).ToList<SocialChallengeSystem.SocialMessage>();
		List<SocialChallengeSystem.SocialMessage> result = new List<SocialChallengeSystem.SocialMessage>();
		result.AddRange(highPriority);
		result.AddRange(invitePriority);
		result.AddRange(updatePriority);
		return result;
	}
	
	private void OnGameEvent(string in_eventName)
	{
		// The state changes only when the event name matches and the team total for the current
		// level has reached its target; this handler does not save.
		if (in_eventName.Equals("SocialCeremonyComplete") && this.GetCurrentAccumulativeScore() >= this.GetCurrentTargetScore())
		{
			this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.REWARDS_WAITING;
		}
	}
	
	/// <summary>
	/// Builds one tutorial level name per level of the challenge; three levels give
	/// SC_Tutorial_Level1, SC_Tutorial_Level2 and SC_Tutorial_Level3.
	/// </summary>
	private List<string> SelectSocialChallengeTutorialLevels()
	{
		int numberOfLevels = SocialChallengeEconomyMetadata.GetNumberOfLevels(this.m_saveData.PublicData.m_challengeId);
		List<string> levels = new List<string>(numberOfLevels);
		for (int i = 0; i < numberOfLevels; i++)
		{
			levels.Add("SC_Tutorial_Level" + (i + 1));
		}
		return levels;
	}
	
	private void SetChallengeLevelTimeLimit()
	{
		// The deadline is counted from the current server time, so each call starts a full new
		// time limit.
		this.m_saveData.PublicData.m_levelEndTime = AppSingleton<ServerTime>.GetInstance().GetServerDateTime().AddHours((double)SocialChallengeEconomyMetadata.GetSocialChallengeTimeLimit(this.m_saveData.PublicData.m_challengeId));
		int[] treasureHuntNotifIntervals = GeneralEconomyMetadata.GetTreasureHuntNotifIntervals();
		for (int i = 0; i < treasureHuntNotifIntervals.Length; i++)
		{
			// Schedules a warning for each interval only while it is still in the future; for
			// example, with a 24-hour limit, intervals of 1 and 48 hours set a warning at 23 hours
			// from now and skip the 48-hour one.
			if (System.DateTime.Compare(this.m_saveData.PublicData.m_levelEndTime, AppSingleton<ServerTime>.GetInstance().GetServerDateTime().AddHours((double)treasureHuntNotifIntervals[i])) > 0)
			{
				AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(this.m_saveData.PublicData.m_levelEndTime.Subtract(new System.TimeSpan(treasureHuntNotifIntervals[i], 0, 0)), LocalNotificationSystem.NotificationTypes.SOCIAL_CHALLENGE_TIME_WARNING, default(System.Collections.Generic.KeyValuePair<string, string>), string.Empty, true);
			}
		}
	}
	
	/// <summary>
	/// Sets every team member's DisplayScore to zero before the next level or a reset.
	/// </summary>
	private void ResetDisplayScores()
	{
		foreach (SocialChallengeParticipant participant in this.m_saveData.PublicData.TeamMembers.Values)
		{
			participant.DisplayScore = 0;
		}
	}
	
	/// <summary>
	/// Closes the local challenge: takes one SOCIAL_CURRENCY, sets the state to INACTIVE, raises
	/// ChallengeEnded, tells the team and pending invitees, and saves. The broadcast uses the team
	/// still stored in PublicData.
	/// </summary>
	public void ChallengeEnded()
	{
		AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.SOCIAL_CURRENCY, 1);
		this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.INACTIVE;
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("ChallengeEnded");
		SocialChallengeSystem.SocialMessage endedMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.CHALLENGE_ENDED, MessageCenter.GetLocalUserNameOrFallback(), this.m_saveData.PublicData, 0L);
		string endedJson = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(endedMessage, false);
		this.SendMsgToAllIDs(endedJson, SocialChallengeSystem.SocialMessage.MessageType.CHALLENGE_ENDED, MessageCenter.SendPriority.BLOCKING, null);
		this.Save();
	}
	
	public void CreateNewChallenge()
	{
		// The old data is cleared before the reference is swapped, so anything still holding the
		// old object sees it emptied.
		this.m_saveData.PublicData.ClearData();
		this.m_saveData.PublicData = SocialChallengeSaveData.CreateNewPublicSaveData();
		// Until the tutorial step has been completed, a new challenge uses the tutorial levels;
		// that path does not increase the challenge count, while the normal path does.
		if (!AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("SocialChallengeTutorialOnShown1"))
		{
			this.m_saveData.ZeroLevelOneScores();
			this.LoadTutotialLevel();
		}
		else
		{
			this.m_saveData.PrivateData.m_challengeCount++;
			this.SetChallengeLevelTimeLimit();
			this.Save();
			this.OnChallengeStateUpdated();
		}
	}
	
	/// <summary>
	/// Runs every step in CommandType in order; for example, {CALCULATE_WIN_SCORES,
	/// BEGIN_SCORE_CEREMONY} fills the scores before the ceremony screen opens.
	/// </summary>
	public void ExecuteCommand(SocialChallengeSystem.Command in_command)
	{
		for (int i = 0; i < in_command.CommandType.Length; i++)
		{
			switch (in_command.CommandType[i])
			{
			case SocialChallengeSystem.Command.Type.ZERO_SCORES:
				this.m_saveData.ZeroLevelOneScores();
				break;
			case SocialChallengeSystem.Command.Type.CALCULATE_WIN_SCORES:
				this.CalculateWinningScore();
				break;
			case SocialChallengeSystem.Command.Type.BEGIN_SCORE_CEREMONY:
			{
				// The ceremony needs the scene controller; if it is not present, the step is
				// logged and skipped while the other steps still run.
				UISocialChallengeController controller = SceneSingleton<UISocialChallengeController>.GetInstance();
				if (controller != null)
				{
					controller.ChangeState(UISocialChallengeController.ScreenState.CEREMONY);
				}
				else
				{
					LogUtils.ErrorLog(string.Format("{0}::ExecuteCommand - Cannot find UISocialChallengeController instance", base.GetType()));
				}
				break;
			}
			}
		}
	}
	
	/// <summary>
	/// Removes an ID from both pending and sent lists at the same index to keep the parallel lists
	/// aligned; returns true only if the ID was present, and false when there is no record.
	/// </summary>
	public bool RemoveFromInviteList(string in_hatchID)
	{
		if (this.m_saveData != null)
		{
			int inviteIndex = this.m_saveData.PublicData.m_invitesPending.IndexOf(in_hatchID);
			if (inviteIndex != -1)
			{
				this.m_saveData.PublicData.m_invitesPending.RemoveAt(inviteIndex);
				this.m_saveData.PublicData.m_invitesSent.RemoveAt(inviteIndex);
			}
			return inviteIndex != -1;
		}
		return false;
	}
	
	/// <summary>
	/// Records the result of a social challenge level; other level types are ignored.
	/// </summary>
	public void OnLevelComplete(LevelsListSystem.LevelInfo in_levelInfo)
	{
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
		{
			SocialChallengeParticipant localParticipant = this.m_saveData.GetLocalParticipant();
			localParticipant.IsInLevel = false;
			int score = SceneSingleton<LevelScoreSystem>.GetInstance().Score;
			// Readiness uses this run's score plus the others' stored scores, not the local best.
			int teamScore = score + this.GetTeamScoreWithoutLocalPlayer(in_levelInfo.LevelIndex);
			// The total must be strictly above the target; with a target of 1000, a local 400 and
			// others 600 give 1000, which leaves WAITING_FOR_TEAM.
			bool is_ready = teamScore > this.m_saveData.PublicData.m_scoreTargets[in_levelInfo.LevelIndex];
			int levelPlayedXpReward = SocialChallengeEconomyMetadata.GetLevelPlayedXpReward(in_levelInfo.IslandName, in_levelInfo.LevelIndex);
			AppSingleton<PlayerXP>.GetInstance().AwardSocialXP(levelPlayedXpReward);
			// Keeps only the local best for the level, so a worse replay does not lower the team
			// total.
			if (score > localParticipant.LevelScores[in_levelInfo.LevelIndex])
			{
				localParticipant.LevelScores[in_levelInfo.LevelIndex] = score;
			}
			this.m_saveData.PublicData.m_state = ((!is_ready) ? SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM : SocialChallengeSystem.ChallengeState.REWARDS_WAITING);
			// Private per-level data is reset before saving, so the next attempt starts clean.
			this.m_saveData.PrivateData.ResetLevelData();
			this.Save();
			this.SendUpdateMessage();
			AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SocialChallengeLevelComplete");
		}
	}
	
	/// <summary>
	/// A failed run still gives the played XP but records no score, and waits for the team.
	/// </summary>
	public void OnLevelFailed(LevelsListSystem.LevelInfo in_levelInfo)
	{
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
		{
			this.m_saveData.GetLocalParticipant().IsInLevel = false;
			int levelPlayedXpReward = SocialChallengeEconomyMetadata.GetLevelPlayedXpReward(in_levelInfo.IslandName, in_levelInfo.LevelIndex);
			AppSingleton<PlayerXP>.GetInstance().AwardSocialXP(levelPlayedXpReward);
			this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM;
			this.Save();
			this.SendUpdateMessage();
		}
	}
	
	/// <summary>
	/// Leaving a level gives no XP and is ignored when the team is empty.
	/// </summary>
	public void OnLevelLeft(LevelsListSystem.LevelInfo in_levelInfo)
	{
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL && this.m_saveData.PublicData.TeamCount > 0)
		{
			this.m_saveData.GetLocalParticipant().IsInLevel = false;
			this.m_saveData.PublicData.m_state = SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM;
			this.Save();
			this.SendUpdateMessage();
		}
	}
	
	/// <summary>
	/// Gives the completion XP, moves to the next level, and decides whether the challenge
	/// continues or is finished.
	/// </summary>
	public void OnRewardsCollected(LevelsListSystem.LevelInfo in_levelInfo)
	{
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
		{
			SocialChallengeSystem.ChallengeState state = SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;
			int levelCompletedXpReward = SocialChallengeEconomyMetadata.GetLevelCompletedXpReward(in_levelInfo.IslandName, in_levelInfo.LevelIndex);
			AppSingleton<PlayerXP>.GetInstance().AwardSocialXP(levelCompletedXpReward);
			this.m_saveData.PublicData.FindNextLevel();
			// For example, with three levels, collecting on index 1 starts level 2 with a fresh
			// deadline and zeroed display scores; collecting on index 2 marks the challenge
			// COMPLETE and clears the time warnings.
			if (in_levelInfo.LevelIndex < SocialChallengeEconomyMetadata.GetNumberOfLevels(this.m_saveData.PublicData.m_challengeId) - 1)
			{
				state = SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;
				this.SetChallengeLevelTimeLimit();
				this.ResetDisplayScores();
			}
			else if (in_levelInfo.LevelIndex >= SocialChallengeEconomyMetadata.GetNumberOfLevels(this.m_saveData.PublicData.m_challengeId) - 1)
			{
				state = SocialChallengeSystem.ChallengeState.COMPLETE;
				AppSingleton<NotificationSystem>.GetInstance().ClearNotificationsOfType(LocalNotificationSystem.NotificationTypes.SOCIAL_CHALLENGE_TIME_WARNING);
			}
			this.m_saveData.PublicData.m_state = state;
			this.Save();
			this.SendUpdateMessage();
		}
	}
	
	/// <summary>
	/// Starts the local player's current level if the index is within the level list, and otherwise
	/// does nothing.
	/// </summary>
	public void PlaySocialChallenge()
	{
		SocialChallengeParticipant localParticipant = this.m_saveData.GetLocalParticipant();
		if (localParticipant.CurrentLevelIndex < this.m_saveData.PublicData.m_levelsList.Count)
		{
			// The in-level flag is set and broadcast before loading, so teammates see the player
			// as playing, and the ENDING check in Update waits for the run to finish.
			localParticipant.IsInLevel = true;
			this.SendUpdateMessage();
			AppSingleton<SceneLoadSystem>.GetInstance().LoadLevel(this.m_saveData.PublicData.m_levelsList[localParticipant.CurrentLevelIndex]);
			this.Save();
		}
	}
	
	/// <summary>
	/// Joins from a displayed invite. An active challenge blocks it with a message box and keeps
	/// the invite; otherwise the invite message is deleted whether or not the join succeeds.
	/// </summary>
	public void OnAccept(SocialChallengeSystem.SocialMessage in_socialMessage, string in_messageID)
	{
		if (this.IsChallengeActive())
		{
			AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("CHALLENGE_ACTIVE_TEXT"), AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), delegate
			{
			}, true);
		}
		else
		{
			if (this.AcceptInvite(in_socialMessage.m_senderID, in_socialMessage.m_saveData))
			{
				// One SOCIAL_CURRENCY is added only after a successful join, and the social screen
				// is opened.
				AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1, false, false, false);
				SceneSingleton<UIMediaCenterController>.GetInstance().DismissAllPanels();
				SceneSingleton<UIMapHudController>.GetInstance().OnSocialClick();
			}
			AppSingleton<MessageCenter>.GetInstance().DeleteMessage(in_messageID);
		}
	}
	
	public void OnDecline(string in_messageID)
	{
		AppSingleton<MessageCenter>.GetInstance().DeleteMessage(in_messageID);
	}
	
	public SocialChallengeSystem.ChallengeState GetChallengeState()
	{
		return this.m_saveData.PublicData.m_state;
	}
	
	public bool IsVideoPlayAvailable()
	{
		return this.m_saveData.PrivateData.m_videoAvailable;
	}
	
	public bool IsChallengeActive()
	{
		return this.m_saveData.PublicData.m_state != SocialChallengeSystem.ChallengeState.INACTIVE;
	}
	
	public bool IsChallengeComplete()
	{
		return this.m_saveData.PublicData.m_state == SocialChallengeSystem.ChallengeState.COMPLETE;
	}
	
	public bool AreRewardsWaiting()
	{
		return this.m_saveData.PublicData.m_state == SocialChallengeSystem.ChallengeState.REWARDS_WAITING;
	}
	
	/// <summary>
	/// True in every state except WAITING_TO_PLAY, including INACTIVE and COMPLETE.
	/// </summary>
	public bool HasLevelBeenPlayed()
	{
		return this.m_saveData.PublicData.m_state != SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY;
	}
	
	public string GetChallengeId()
	{
		return this.m_saveData.PublicData.m_challengeId;
	}
	
	/// <summary>
	/// Requires both an active challenge and the local in-level flag.
	/// </summary>
	public bool IsPlayingChallenge()
	{
		return this.IsChallengeActive() && this.m_saveData.GetLocalParticipant().IsInLevel;
	}
	
	/// <summary>
	/// Negative once the server time is past the level deadline; Update uses the sign to enter
	/// GRACE_PERIOD.
	/// </summary>
	public TimeSpan GetRemainingTimeSpan()
	{
		return this.m_saveData.PublicData.m_levelEndTime - AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
	}
	
	/// <summary>
	/// A stored score of zero counts as not played.
	/// </summary>
	public bool IsCurrentLevelPlayed()
	{
		return this.m_saveData.GetLocalParticipant().LevelScores[this.GetCurrentLevelIndex()] > 0;
	}
	
	/// <summary>
	/// Sums one level's scores over all team members, fake accounts included; the index must be
	/// within each member's LevelScores.
	/// </summary>
	public int GetAccumulativeScore(int in_levelIndex)
	{
		int total = 0;
		foreach (string memberID in this.m_saveData.PublicData.TeamMembers.Keys)
		{
			SocialChallengeParticipant socialChallengeParticipant = this.m_saveData.PublicData.TeamMembers[memberID];
			total += socialChallengeParticipant.LevelScores[in_levelIndex];
		}
		return total;
	}
	
	/// <summary>
	/// Uses the local player's current level, so after FindNextLevel it reports the next level's
	/// total.
	/// </summary>
	public int GetCurrentAccumulativeScore()
	{
		return this.GetAccumulativeScore(this.m_saveData.GetLocalParticipant().CurrentLevelIndex);
	}
	
	/// <summary>
	/// Members are matched by HatchID, so only the local entry is left out of the total.
	/// </summary>
	public int GetTeamScoreWithoutLocalPlayer(int in_levelIndex)
	{
		SocialChallengeParticipant localParticipant = this.m_saveData.GetLocalParticipant();
		int total = 0;
		foreach (string memberID in this.m_saveData.PublicData.TeamMembers.Keys)
		{
			SocialChallengeParticipant socialChallengeParticipant = this.m_saveData.PublicData.TeamMembers[memberID];
			if (socialChallengeParticipant.HatchID != localParticipant.HatchID)
			{
				total += socialChallengeParticipant.LevelScores[in_levelIndex];
			}
		}
		return total;
	}
	
	/// <summary>
	/// The target for the local player's current level, compared with the team total by
	/// CalculateWinningScore and OnGameEvent.
	/// </summary>
	public int GetCurrentTargetScore()
	{
		SocialChallengeParticipant localParticipant = this.m_saveData.GetLocalParticipant();
		return this.m_saveData.PublicData.m_scoreTargets[localParticipant.CurrentLevelIndex];
	}
	
	public int GetCurrentLevelIndex()
	{
		return this.m_saveData.GetLocalParticipant().CurrentLevelIndex;
	}
	
	public int GetCurrentChallengeLevelCount()
	{
		return this.m_saveData.PublicData.m_levelsList.Count;
	}
	
	public bool IsLocalUserOwner()
	{
		return this.m_saveData.GetLocalParticipant().IsOwner;
	}
	
	public void SetLocalParticipantNotInChallenge()
	{
		if (this.IsChallengeActive() && this.m_saveData != null)
		{
			this.m_saveData.GetLocalParticipant().IsInLevel = false;
			this.Save();
		}
	}
	
	/// <summary>
	/// Returns a copy of the member IDs, so callers can change the list without changing the team.
	/// </summary>
	public List<string> GetParticipantsList()
	{
		return new List<string>(this.m_saveData.PublicData.TeamMembers.Keys);
	}
	
	/// <summary>
	/// Returns the IDs of members flagged as fake accounts, in team order.
	/// </summary>
	public List<string> GetFakeParticipants()
	{
		List<string> participantsList = this.GetParticipantsList();
		List<string> fakeIDs = new List<string>();
		for (int i = 0; i < participantsList.Count; i++)
		{
			string participantID = participantsList[i];
			SocialChallengeParticipant participant = this.GetParticipant(participantID);
			if (participant.IsFakeAccount)
			{
				fakeIDs.Add(participantID);
			}
		}
		return fakeIDs;
	}
	
	/// <summary>
	/// A read-only wrapper over the live list, so later invites and removals show up through it.
	/// </summary>
	public IList<string> GetReadOnlyPendingInvitesList()
	{
		return this.m_saveData.PublicData.m_invitesPending.AsReadOnly();
	}
	
	public SocialChallengeParticipant GetParticipant(string in_hatchID)
	{
		return this.m_saveData.GetParticipant(in_hatchID);
	}
	
	/// <summary>
	/// Builds an invite card for an inbox message; messages that do not parse, lack save data, or
	/// are not INVITE return null.
	/// </summary>
	public GameObject LoadMessageUIElement(JSONMessage in_message)
	{
		if (this.m_invitePrefab == null)
		{
			this.m_invitePrefab = AssetBundleLoaderSystem.LoadResource<GameObject>("Messaging/OneButtonMessage", ".prefab");
		}
		Maybe<SocialChallengeSystem.SocialMessage> parsedMessage = JsonUtils.ParseJsonFileFromBuffer<SocialChallengeSystem.SocialMessage>(in_message.MsgContents);
		GameObject messageElement = null;
		if (!parsedMessage.HasValue())
		{
			return messageElement;
		}
		SocialChallengeSystem.SocialMessage socialMessage = parsedMessage.GetValue();
		if (socialMessage != null && socialMessage.m_saveData != null && socialMessage.m_msgType == SocialChallengeSystem.SocialMessage.MessageType.INVITE)
		{
			messageElement = UnityEngine.Object.Instantiate<GameObject>(this.m_invitePrefab);
			OneButtonMessageController oneButtonMessageController = OneButtonMessageController.AddAsComponent(messageElement);
			oneButtonMessageController.Init(in_message.MsgSenderID, in_message.SenderName, "Join my social challenge", "Join");
			// The button callback keeps the parsed message and the inbox message ID, so accepting
			// joins from that snapshot and deletes that exact message.
			oneButtonMessageController.SetUpButton("HUDRoomCardDone", delegate
			{
				this.OnAccept(socialMessage, in_message.MsgID);
			});
		}
		return messageElement;
	}
	
	/// <summary>
	/// Returns null when the body does not parse; otherwise it fills the ID, time and sender from
	/// the envelope, so a sender ID written in the body is replaced by the transport's.
	/// </summary>
	private SocialChallengeSystem.SocialMessage ParseJsonMessageToSocialMessage(JSONMessage in_jsonMsg)
	{
		Maybe<SocialChallengeSystem.SocialMessage> parsed = JsonUtils.ParseJsonFileFromBuffer<SocialChallengeSystem.SocialMessage>(in_jsonMsg.MsgContents);
		if (!parsed.HasValue() || parsed.GetValue() == null)
		{
			return null;
		}
		parsed.GetValue().m_msgID = in_jsonMsg.MsgID;
		parsed.GetValue().m_timeStamp = in_jsonMsg.TimeStamp;
		parsed.GetValue().m_senderID = in_jsonMsg.MsgSenderID;
		parsed.GetValue().m_senderName = in_jsonMsg.SenderName;
		return parsed.GetValue();
	}
	
	/// <summary>
	/// Keeps only SOCIAL messages that parse, in inbox order.
	/// </summary>
	private List<SocialChallengeSystem.SocialMessage> ParseJsonMessageToSocialMessage(List<JSONMessage> in_jsonMsgs)
	{
		List<SocialChallengeSystem.SocialMessage> result = new List<SocialChallengeSystem.SocialMessage>();
		for (int i = 0; i < in_jsonMsgs.Count; i++)
		{
			if (in_jsonMsgs[i].MsgType == JSONMessage.MessageType.SOCIAL)
			{
				SocialChallengeSystem.SocialMessage socialMessage = this.ParseJsonMessageToSocialMessage(in_jsonMsgs[i]);
				if (socialMessage != null)
				{
					result.Add(socialMessage);
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// An empty or null change list is ignored; otherwise the whole inbox is processed again, not
	/// just the new messages.
	/// </summary>
	private void OnMessagesChanged(List<JSONMessage> in_newMessages)
	{
		if (in_newMessages != null && in_newMessages.Count > 0)
		{
			this.ProcessMessageBacklog();
		}
	}
	
	public List<JSONMessage> GetDisplayableMessages()
	{
		return new List<JSONMessage>();
	}
	
	/// <summary>
	/// Returns the original inbox messages whose SOCIAL body parses as INVITE, in their inbox
	/// order.
	/// </summary>
	public List<JSONMessage> FilterDisplayableMessages(List<JSONMessage> in_messages)
	{
		List<JSONMessage> socialJsonMessages = in_messages.FindAll((JSONMessage element) => element.MsgType == JSONMessage.MessageType.SOCIAL);
		List<JSONMessage> result = new List<JSONMessage>();
		for (int i = 0; i < socialJsonMessages.Count; i++)
		{
			SocialChallengeSystem.SocialMessage socialMessage = this.ParseJsonMessageToSocialMessage(socialJsonMessages[i]);
			if (socialMessage != null && socialMessage.m_msgType == SocialChallengeSystem.SocialMessage.MessageType.INVITE)
			{
				result.Add(socialJsonMessages[i]);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Applies one incoming message to the local record and returns whether it can be deleted.
	/// Messages without a body or save data are reported as consumed so they are cleared out.
	/// </summary>
	private bool DigestMessage(SocialChallengeSystem.SocialMessage in_socialMessage)
	{
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		SocialChallengeSystem.SocialMessage socialMessage = in_socialMessage;
		if (socialMessage == null || socialMessage.m_saveData == null)
		{
			return true;
		}
		// Same challenge means the local player is in the local team and both records have the
		// same owner ID; the unique challenge ID is not compared here.
		bool isSameChallenge = this.m_saveData.PublicData.TeamMembers.ContainsKey(accountId.GetValue()) && this.m_saveData.PublicData.GetOwnerID().Equals(socialMessage.m_saveData.GetOwnerID());
		switch (socialMessage.m_msgType)
		{
		case SocialChallengeSystem.SocialMessage.MessageType.ERROR:
			break;
		case SocialChallengeSystem.SocialMessage.MessageType.INVITE:
		{
			// Each processing of an invite schedules expiry notifications at the configured hour
			// offsets from device local time, tagged with the challenge ID so a reply can clear
			// them.
			int[] inviteNotifIntervals = GeneralEconomyMetadata.GetInviteNotifIntervals();
			string senderName = "Guest";
			LocalUserSystem localUserSystem = AppSingleton<LocalUserSystem>.GetInstance();
			if (localUserSystem != null)
			{
				FriendsManager friendsManager = localUserSystem.GetFriendsManager();
				if (friendsManager != null)
				{
					Maybe<FriendsManager.Friend> friend = friendsManager.GetFriend(socialMessage.m_senderID);
					if (friend.HasValue())
					{
						senderName = friend.GetValue().FacebookData.m_name;
					}
				}
			}
			for (int i = 0; i < inviteNotifIntervals.Length; i++)
			{
				AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(System.DateTime.Now.AddHours((double)inviteNotifIntervals[i]), LocalNotificationSystem.NotificationTypes.INVITE_EXPIRING, new System.Collections.Generic.KeyValuePair<string, string>("player", senderName), in_socialMessage.m_saveData.m_uniqueChallengeID, false);
			}
			// The only branch that keeps its message in the inbox.
			return false;
		}
		case SocialChallengeSystem.SocialMessage.MessageType.INVITE_ACCEPTED:
			// A joiner is added only while the team has fewer than five members and the snapshot
			// has score targets, which set how many level slots the new participant gets.
			if (isSameChallenge && this.m_saveData.PublicData.TeamMembers.Count < 5 && socialMessage.m_saveData.m_scoreTargets != null)
			{
				this.RemoveFromInviteList(socialMessage.m_senderID);
				this.m_saveData.PublicData.AddNewTeamMember(new SocialChallengeParticipant(socialMessage.m_senderID, socialMessage.m_senderName, socialMessage.m_saveData.m_scoreTargets.Length, 1, false, false));
				// Notifications are cleared and the screen is told only while the social challenge
				// screen exists.
				if (SceneSingleton<UISocialChallengeController>.GetInstance() != null)
				{
					AppSingleton<NotificationSystem>.GetInstance().ClearLocalNotificationsWithID(socialMessage.m_saveData.m_uniqueChallengeID);
					SceneSingleton<UISocialChallengeController>.GetInstance().OnInviteAccepted(socialMessage.m_senderID);
				}
			}
			break;
		case SocialChallengeSystem.SocialMessage.MessageType.INVITE_DECLINED:
			// Only a decline from a still-pending invitee counts; the notifications are cleared
			// and the invitee is removed from both parallel lists.
			if (isSameChallenge && this.m_saveData.PublicData.m_invitesPending.Contains(socialMessage.m_senderID))
			{
				AppSingleton<NotificationSystem>.GetInstance().ClearLocalNotificationsWithID(socialMessage.m_saveData.m_uniqueChallengeID);
				this.RemoveFromInviteList(socialMessage.m_senderID);
			}
			break;
		case SocialChallengeSystem.SocialMessage.MessageType.TEAM_AT_CAPACITY:
			if (isSameChallenge)
			{
				AppSingleton<NotificationSystem>.GetInstance().ClearLocalNotificationsWithID(socialMessage.m_saveData.m_uniqueChallengeID);
				// Clears only the pending list, not m_invitesSent.
				this.m_saveData.PublicData.m_invitesPending.Clear();
			}
			break;
		case SocialChallengeSystem.SocialMessage.MessageType.UPDATE:
			if (isSameChallenge && socialMessage.m_senderID != null && socialMessage.m_saveData.TeamMembers != null)
			{
				SocialChallengeParticipant senderParticipant;
				// Only the sender's own entry is copied from their snapshot, so an update cannot
				// overwrite other members' data.
				if (socialMessage.m_saveData.TeamMembers.TryGetValue(socialMessage.m_senderID, out senderParticipant) && senderParticipant != null)
				{
					this.m_saveData.PublicData.UpdateTeamMember(socialMessage.m_senderID, senderParticipant);
				}
			}
			break;
		case SocialChallengeSystem.SocialMessage.MessageType.CHALLENGE_ENDED:
			// An end message for a challenge this player is not on has its notifications and
			// messages removed; one for the current challenge is simply deleted.
			if (!isSameChallenge)
			{
				AppSingleton<NotificationSystem>.GetInstance().ClearLocalNotificationsWithID(socialMessage.m_saveData.m_uniqueChallengeID);
				this.PurgeMessagesForSocialChallenge(socialMessage.m_saveData.GetOwnerID(), socialMessage.m_saveData.m_uniqueChallengeID);
			}
			break;
		}
		return true;
	}
	
	/// <summary>
	/// Broadcasts the local public data as UPDATE after stamping the local member's last-played
	/// time in server Unix time.
	/// </summary>
	private void SendUpdateMessage()
	{
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// Indexing with the local account ID requires the local player to be in TeamMembers.
		this.m_saveData.PublicData.TeamMembers[accountId.GetValue()].LastPlayedEpoch = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
		SocialChallengeSystem.SocialMessage updateMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.UPDATE, MessageCenter.GetLocalUserNameOrFallback(), this.m_saveData.PublicData, 0L);
		string updateJson = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(updateMessage, false);
		this.SendMsgToAllIDs(updateJson, SocialChallengeSystem.SocialMessage.MessageType.UPDATE, MessageCenter.SendPriority.BLOCKING, delegate(MessageCenter.SendStatus status, JSONMessage sentMsg)
		{
		});
	}
	
	/// <summary>
	/// Adds the invitee to the parallel lists as not yet sent, then sends INVITE with IMMEDIATE
	/// priority so a failed send shows an error box.
	/// </summary>
	public void SendInvite(string in_inviteeHatchID, MessageCenter.MessageSentDelegate in_responseDelegate)
	{
		this.m_saveData.PublicData.m_invitesPending.Add(in_inviteeHatchID);
		this.m_saveData.PublicData.m_invitesSent.Add(false);
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		SocialChallengeSystem.SocialMessage inviteMessage = new SocialChallengeSystem.SocialMessage(SocialChallengeSystem.SocialMessage.MessageType.INVITE, MessageCenter.GetLocalUserNameOrFallback(), this.m_saveData.PublicData, 0L);
		inviteMessage.m_senderID = accountId.GetValue();
		string inviteJson = JsonUtils.SerialiseDataToJson<SocialChallengeSystem.SocialMessage>(inviteMessage, false);
		this.SendMsgToAllIDs(inviteJson, SocialChallengeSystem.SocialMessage.MessageType.INVITE, MessageCenter.SendPriority.IMMEDIATE, in_responseDelegate);
		this.Save();
	}
	
	/// <summary>
	/// Sends one body to every real team member except the local player, then to pending invitees,
	/// using the given priority and callbacks.
	/// </summary>
	private void SendMsgToAllIDs(string in_msg, SocialChallengeSystem.SocialMessage.MessageType in_messageType, MessageCenter.SendPriority in_sendPriority, MessageCenter.MessageSentDelegate in_responseDelegate = null)
	{
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		string msgContents = in_msg;
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// Starts as an empty delegate so the callbacks can be combined; IMMEDIATE sends add the
		// error handler, and any caller delegate is added after it.
		MessageCenter.MessageSentDelegate messageSentDelegate = delegate(MessageCenter.SendStatus status, JSONMessage sentMsg)
		{
		};
		if (in_sendPriority == MessageCenter.SendPriority.IMMEDIATE)
		{
			messageSentDelegate += this.SentImmediateResponse;
		}
		if (in_responseDelegate != null)
		{
			messageSentDelegate += in_responseDelegate;
		}
		foreach (SocialChallengeParticipant participant in this.m_saveData.PublicData.TeamMembers.Values)
		{
			string hatchID = participant.HatchID;
			if (hatchID != accountId.GetValue() && !participant.IsFakeAccount)
			{
				messageCenter.SendNetworkMessage(hatchID, MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, msgContents, in_sendPriority, messageSentDelegate);
			}
		}
		// For INVITE, invitees already marked sent are skipped and new ones are marked, so
		// inviting a second friend does not re-invite the first; other message types go to every
		// pending invitee.
		for (int i = 0; i < this.m_saveData.PublicData.m_invitesPending.Count; i++)
		{
			string inviteeID = this.m_saveData.PublicData.m_invitesPending[i];
			bool inviteSent = this.m_saveData.PublicData.m_invitesSent[i];
			if (inviteSent && in_messageType == SocialChallengeSystem.SocialMessage.MessageType.INVITE)
			{
				continue;
			}
			if (inviteeID != accountId.GetValue() && !inviteeID.Contains(k_fakeName))
			{
				if (in_messageType == SocialChallengeSystem.SocialMessage.MessageType.INVITE)
				{
					this.m_saveData.PublicData.m_invitesSent[i] = true;
				}
				messageCenter.SendNetworkMessage(inviteeID, MessageCenter.GetLocalUserNameOrFallback(), JSONMessage.MessageType.SOCIAL, in_msg, in_sendPriority, messageSentDelegate);
			}
		}
	}
	
	/// <summary>
	/// Shows an access error on a failed send unless a box with the same text is already open, so a
	/// broadcast with many failures shows one box.
	/// </summary>
	private void SentImmediateResponse(MessageCenter.SendStatus in_sendStatus, JSONMessage in_sentMessage)
	{
		if (in_sendStatus == MessageCenter.SendStatus.FAILED)
		{
			MessageBoxSystem messageBox = AppSingleton<MessageBoxSystem>.GetInstance();
			string localisedText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("HATCH_ACCESS_ERROR_TEXT");
			if (!messageBox.IsBoxActive(localisedText))
			{
				messageBox.RequestOneButtonMessageBox(localisedText, AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), delegate
				{
				}, true);
			}
		}
	}
	
	public string GetStorageKey()
	{
		return k_milenorStorageKey;
	}
	
	public void Pull(System.Action in_completeDelegate)
	{
		// Digesting messages saves the challenge, so they are listened to once the challenge's own data is in.
		System.Action listen = delegate
		{
			MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
			if (messageCenter != null)
			{
				// Removing the handler before adding it keeps it attached once even if Pull runs
				// more than once.
				messageCenter.OnMessagesChanged -= this.OnMessagesChanged;
				messageCenter.OnMessagesChanged += this.OnMessagesChanged;
			}
		};
		AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(k_milenorStorageKey, delegate(string in_data)
		{
			this.OnPullSuccess(in_data);
			listen();
			in_completeDelegate();
		}, delegate
		{
			// A failed pull resets to an empty record and saves it before listening starts.
			this.Reset();
			listen();
			in_completeDelegate();
		});
	}
	
	public void OnResolvedPublic(string in_data)
	{
	}
	
	/// <summary>
	/// Empty resolved data is ignored and the current record is kept.
	/// </summary>
	public void OnResolvedPrivate(string in_data)
	{
		if (!string.IsNullOrEmpty(in_data))
		{
			this.OnPullSuccess(in_data);
		}
	}
	
	public void OnPushedPublic()
	{
	}
	
	public void OnPushedPrivate()
	{
	}
	
	/// <summary>
	/// A parse failure resets and saves an empty record instead of keeping a half-loaded one. When
	/// the pulled challenge is active, the level island is rebuilt from its ID and level list.
	/// </summary>
	public void OnPullSuccess(string in_data)
	{
		Maybe<SocialChallengeSaveData> parsed = JsonUtils.ParseJsonFileFromBuffer<SocialChallengeSaveData>(in_data);
		if (parsed.HasValue())
		{
			this.m_saveData = parsed.GetValue();
			if (this.IsChallengeActive())
			{
				AppSingleton<LevelsListSystem>.GetInstance().UpdateSocialChallengeIsland(this.m_saveData.PublicData.m_challengeId, this.m_saveData.PublicData.m_levelsList);
			}
			this.OnChallengeStateUpdated();
		}
		else
		{
			LogUtils.WarningLog(base.GetType() + "::OnPullSuccess - cannot parse data");
			this.Reset();
		}
	}
	
	/// <summary>
	/// Serialises the whole record, private part included, and hands it to online storage under the
	/// same key used by Pull.
	/// </summary>
	public void Save()
	{
		string data = JsonUtils.SerialiseDataToJson<SocialChallengeSaveData>(this.m_saveData, false);
		AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_milenorStorageKey, data);
	}
	
	public string SolveConflictPublic(string in_localValue, string in_remoteValue)
	{
		return string.Empty;
	}
	
	/// <summary>
	/// Keeps whichever side is non-empty; otherwise the record with the higher challenge count
	/// wins, and ties go to local. For example, local count 4 beats remote 3.
	/// </summary>
	public string SolveConflictPrivate(string in_localValue, string in_remoteValue)
	{
		LogUtils.WarningLog(string.Format("{0}::OnPushConflict - Push conflict", base.GetType()));
		if (string.IsNullOrEmpty(in_localValue))
		{
			return in_remoteValue;
		}
		if (string.IsNullOrEmpty(in_remoteValue))
		{
			return in_localValue;
		}
		Maybe<SocialChallengeSaveData> localData = JsonUtils.ParseJsonFileFromBuffer<SocialChallengeSaveData>(in_localValue);
		Maybe<SocialChallengeSaveData> remoteData = JsonUtils.ParseJsonFileFromBuffer<SocialChallengeSaveData>(in_remoteValue);
		SocialChallengeSaveData socialChallengeSaveData = null;
		if (localData.GetValue().PrivateData.m_challengeCount >= remoteData.GetValue().PrivateData.m_challengeCount)
		{
			socialChallengeSaveData = localData.GetValue();
		}
		else
		{
			socialChallengeSaveData = remoteData.GetValue();
		}
		// For the same challenge, the team and pending invites come from the side with more
		// members, ties going to local; with local 2 and remote 3, the remote team is copied into
		// the chosen record.
		if (localData.GetValue().PublicData.m_uniqueChallengeID == remoteData.GetValue().PublicData.m_uniqueChallengeID)
		{
			if (localData.GetValue().PublicData.TeamCount >= remoteData.GetValue().PublicData.TeamCount)
			{
				socialChallengeSaveData.PublicData.TeamMembers = localData.GetValue().PublicData.TeamMembers;
				socialChallengeSaveData.PublicData.m_invitesPending = localData.GetValue().PublicData.m_invitesPending;
			}
			else
			{
				socialChallengeSaveData.PublicData.TeamMembers = remoteData.GetValue().PublicData.TeamMembers;
				socialChallengeSaveData.PublicData.m_invitesPending = remoteData.GetValue().PublicData.m_invitesPending;
			}
		}
		return JsonUtils.SerialiseDataToJson<SocialChallengeSaveData>(socialChallengeSaveData, false);
	}
	
	/// <summary>
	/// Creates a record if there is none, zeroes the display scores before clearing all data, then
	/// saves the empty record.
	/// </summary>
	public void Reset()
	{
		if (this.m_saveData == null)
		{
			this.m_saveData = new SocialChallengeSaveData();
		}
		this.ResetDisplayScores();
		this.m_saveData.ClearAllData();
		this.Save();
	}
	
	/// <summary>
	/// Returns the stored text unchanged for any pair of versions.
	/// </summary>
	public string ConvertVersion(int in_from, int in_to, string in_toConvert)
	{
		return in_toConvert;
	}
	
	/// <summary>
	/// Looks up the level info for the local player's current level name; the index must be within
	/// the level list.
	/// </summary>
	public LevelsListSystem.LevelInfo GetCurrentLevelInfo()
	{
		return AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(this.m_saveData.PublicData.m_levelsList[this.GetCurrentLevelIndex()]);
	}
	
	public void RecordGiftSent(string in_hatchID)
	{
		this.m_saveData.PrivateData.RecordGiftSent(in_hatchID);
	}
	
	public bool HasGiftBeenSent(string in_hatchID)
	{
		return this.m_saveData.PrivateData.HasGiftBeenSent(in_hatchID);
	}
	
	public void SetVideoPlayAvailable(bool in_videoAvailable)
	{
		this.m_saveData.PrivateData.SetVideoPlayAvailable(in_videoAvailable);
	}
	
	public void RemoveParticipant(string in_hatchID)
	{
		this.m_saveData.PublicData.RemoveTeamMember(in_hatchID);
	}
	
	/// <summary>
	/// Returns READY when the base application already has the current level; otherwise it asks the
	/// download gate for the lower-case level name and returns the gate's state, with in_onReady
	/// passed to the gate.
	/// </summary>
	public AssetDownloadGatingDialog.State CheckContentGating(System.Action in_onReady)
	{
		AssetDownloadGatingDialog.State result = AssetDownloadGatingDialog.State.READY;
		if (!LevelsListSystem.BaseApplicationContainsLevel(this.GetCurrentLevelInfo().LevelName))
		{
			result = AppSingleton<AssetDownloadGatingDialog>.GetInstance().TryToGateForKeys(new string[]{ this.GetCurrentLevelInfo().LevelName.ToLower() }, delegate
			{
			}, in_onReady);
		}
		return result;
	}
	
	/// <summary>
	/// Replaces the stored entry for the participant's HatchID with the given object.
	/// </summary>
	public void DebugUpdate(SocialChallengeParticipant in_participant)
	{
		this.m_saveData.PublicData.UpdateTeamMember(in_participant.HatchID, in_participant);
	}
}
