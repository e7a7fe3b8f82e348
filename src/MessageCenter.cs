/*
 * Routes in-game mail for the local user. Messages addressed to the user's own account are kept in
 * a local list. Messages to anyone else go either straight to the backing IMessageCenter or into a
 * persisted outgoing queue that Update sends one at a time. Deletes that fail on the server are
 * queued and retried on a timer from Update. Self messages, pending deletes and queued outgoing
 * messages are saved together as one SaveData record in private online storage. Init must run
 * first, because it creates the backing center that every other member uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessageCenter : AppSingleton<MessageCenter>, IOnlineStorage, IMilenorSystem
{
    /// <summary>
    /// Shape of the persisted record. Save writes all three arrays, and OnPullSuccess reads them
    /// back, treating a null array as empty.
    /// </summary>
    public class SaveData
    {
        public JSONMessage[] SelfMessages;	// Any messages sent locally to yourself, these are saved in cloud so the message is not lost
        public string[] DeleteList;			// List of messages which couldn't be deleted locally but need to be removed in the cloud
        /// <summary>
        /// Only the JSONMessage of each queued entry is stored. Completion delegates are not saved,
        /// so entries restored by a pull report to a no-op delegate.
        /// </summary>
        public JSONMessage[] OutgoingMessages;
    }

    public delegate void MessageSentDelegate(SendStatus in_sendStatus, JSONMessage in_message);

    /// <summary>
    /// Pairs a message waiting in the blocking queue with the delegate called after each send
    /// attempt for it.
    /// </summary>
    public class QueuedMessage
    {
        private JSONMessage m_message;
        private MessageSentDelegate m_completeAction = (SendStatus, Message) => {};

        public QueuedMessage() {}

        public QueuedMessage(JSONMessage in_message, MessageSentDelegate in_completeAction = null)
        {
            m_message = in_message;
            // A null delegate is replaced with a no-op, so SendQueuedMessages can call
            // CompleteAction without checking.
            if (in_completeAction == null)
            {
                m_completeAction = (SendStatus, Message) => {};
            }
            else
            {
                m_completeAction = in_completeAction;
            }
        }

        public JSONMessage Message
        {
            get { return m_message; }
            set { m_message = value; }
        }
        public MessageSentDelegate CompleteAction
        {
            get { return m_completeAction; }
            set { m_completeAction = value; }
        }
    }

    /// <summary>
    /// IMMEDIATE hands the message to the backing center at once, with no retry or persistence.
    /// BLOCKING saves it in the outgoing queue and sends the queue in order, retrying after
    /// failures.
    /// </summary>
    public enum SendPriority
    {
        BLOCKING,
        IMMEDIATE,
    }

    public enum SendStatus
    {
        SUCCESS,
        FAILED
    }

    private IMessageCenter m_messageCenter;
    private const string k_milenorStorageKey = "MessageCenter";

    // This is a list of message IDs that we could not delete from the server because of issues with "Not Permitted"
    // Therefore we save these values locally and then periodically try to delete them & remove the entry from our list if it goes through	
    private const float k_deleteWaitTime = 10.0f;
    /// <summary>
    /// Countdown to the next retry of pending deletes. Update counts it down only while it is zero
    /// or above and the queue is not empty, and retries once it drops below zero. Setting it to 0
    /// therefore retries on the next frame.
    /// </summary>
    private float m_currDeleteWaitTime = 0.0f;
    /// <summary>
    /// IDs whose server delete failed. GetMessages also uses this queue to hide those messages.
    /// </summary>
    private readonly Queue<string> m_msgsToDelete = new Queue<string>();
    /// <summary>
    /// Allows only one retry request to be outstanding at a time.
    /// </summary>
    private bool m_deleteInFlight = false;

    private readonly Queue<QueuedMessage> m_outgoingMessages = new Queue<QueuedMessage>();
    /// <summary>
    /// Starts at -1, so Update sends nothing until a blocking send or a pull sets it. It follows
    /// the same countdown rule as m_currDeleteWaitTime.
    /// </summary>
    private float m_queueWaitTime = -1.0f;
    private bool m_sendInFlight = false;
    private const float k_sendWaitTime = 10.0f;
    /// <summary>
    /// k_immediateSendTime is the delay before the first attempt after queuing. k_sendWaitTime is
    /// the delay after a failed attempt.
    /// </summary>
    private const float k_immediateSendTime = 1.0f;

    private readonly List<JSONMessage> m_selfMessages = new List<JSONMessage>();

    public event Action<List<JSONMessage>> OnMessagesChanged = (List<JSONMessage> in_newMessages) => {}; 

    /// <summary>
    /// Pumps the backing center and runs both countdowns. For example, with m_queueWaitTime at 1.0
    /// and 0.016 s frames, the queue is sent after about 63 frames. Once a countdown fires it stays
    /// below zero, so it only restarts when another method sets it again.
    /// </summary>
    private void Update()
    {
        // Nothing runs before Init or after OnRelease, while the backing center is null.
        if (m_messageCenter != null)
        {
            m_messageCenter.UpdateMessageSync();
            if (m_currDeleteWaitTime >= 0.0f && m_msgsToDelete.Count > 0)
            {
                m_currDeleteWaitTime -= Time.getDeltaTime(Time.Channel.APP);
                if (m_currDeleteWaitTime < 0.0f)
                {
                    DeleteCachedMsgs();
                }
            }

            if (m_queueWaitTime >= 0.0f && m_outgoingMessages.Count > 0)
            {
                m_queueWaitTime -= Time.getDeltaTime(Time.Channel.APP);
                if (m_queueWaitTime < 0.0f)
                {
                    SendQueuedMessages();
                }
            }
        }
    }

    /// <summary>
    /// Forwards change notifications to subscribers. An empty list is used when messages were
    /// removed rather than added.
    /// </summary>
    private void HandleMessagesChanged(List<JSONMessage> in_newMessages)
    {
        OnMessagesChanged.Invoke(in_newMessages);
    }

    /// <summary>
    /// Only creates the Hatch center and completes at once. The Hatch center gets its mailbox in
    /// InitPostSession, so sends, syncs and deletes must wait until that has run.
    /// </summary>
    public void Init(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        m_messageCenter = new MessageCenterHatch();
        in_completeDelegate.Invoke();
    }

    public void InitPostSession(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        m_messageCenter.Init(in_serviceManager);
        // Subscribed here and unsubscribed in OnRelease, so backing-center events reach
        // OnMessagesChanged listeners.
        m_messageCenter.OnMessagesChanged += HandleMessagesChanged;
        SetAutoSyncMsgs(true);
        in_completeDelegate.Invoke();
    }

    /// <summary>
    /// Lets the backing center rebind for the new user, then requests a sync so that user's mailbox
    /// is fetched.
    /// </summary>
    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
        m_messageCenter.OnLocalUserChanged(in_accountId, in_status);
        SyncMessages();
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_messageCenter.OnServiceManagerChanged(in_serviceManager);
    }

    public void SetAutoSyncMsgs(bool in_autoSyncActive)
    {
        m_messageCenter.SetAutoSyncMsgs(in_autoSyncActive);
    }

    public void SyncMessages()
    {
        m_messageCenter.SyncMessages();
    }

    /// <summary>
    /// The recipient is compared with the local account ID first. A self message is built with the
    /// constructor flag set to true, stored, saved and announced at once. The priority and response
    /// delegate are ignored for self messages.
    /// </summary>
    public void SendNetworkMessage(string in_recipientID, string in_senderName, JSONMessage.MessageType in_msgType, string in_msg,
        SendPriority in_sendPriority = SendPriority.IMMEDIATE, MessageSentDelegate in_responseDelegate = null)
    {
        Maybe<string> localAccountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
        if (in_recipientID.Equals(localAccountId.GetValue()))
        {
            JSONMessage localMessage = new JSONMessage(in_recipientID, in_senderName, in_msgType, in_msg, true);
            m_selfMessages.Add(localMessage);
            Save();
            HandleMessagesChanged(new List<JSONMessage>(){localMessage});
        }
        else
        {
            switch (in_sendPriority)
            {
                case SendPriority.IMMEDIATE:
                {
                    // No queueing here. A failure reaches the caller only through
                    // in_responseDelegate.
                    m_messageCenter.SendNetworkMessage(in_recipientID, in_senderName, in_msgType, in_msg, in_responseDelegate);
                    break;
                }
                case SendPriority.BLOCKING:
                {
                    JSONMessage blockingMessage = new JSONMessage(in_recipientID, in_senderName, in_msgType, in_msg, false);
                    // The message is saved before the timer is set, so it survives a restart.
                    // Setting 1.0 restarts the countdown even if a 10 s retry wait was running.
                    m_outgoingMessages.Enqueue(new QueuedMessage(blockingMessage, in_responseDelegate));
                    Save();
                    m_queueWaitTime = k_immediateSendTime;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Merges server messages with self messages and hides any ID waiting in the delete queue. It
    /// then sorts by timestamp, oldest first. Both backing centers return a new list, so the
    /// AddRange does not touch their stored data.
    /// </summary>
    public List<JSONMessage> GetMessages()
    {
        List<JSONMessage> outgoingMessages = m_messageCenter.GetMessages();
        outgoingMessages.AddRange(m_selfMessages);
        outgoingMessages = outgoingMessages.FindAll(element => {return !m_msgsToDelete.Contains(element.MsgID); });

        // OrderBy is a stable sort, so entries with equal timestamps keep the server-then-self
        // order.
        outgoingMessages = outgoingMessages.OrderBy(element => {return element.TimeStamp; }).ToList();

        return outgoingMessages;
    }

    /// <summary>
    /// A self message is removed locally. Any other ID goes to the backing center: success resets
    /// the retry countdown, and failure goes to OnDeleteFailed.
    /// </summary>
    public void DeleteMessage(string in_messageID)
    {
        if (m_selfMessages.Find(element => {return element.MsgID == in_messageID;}) != null)
        {
            JSONMessage matchedMsg = m_selfMessages.Find(item => {return item.MsgID == in_messageID;});
            if (m_selfMessages.Remove(matchedMsg))
            {
                Save();
                HandleMessagesChanged(new List<JSONMessage>(0));
            }
            else
            {
                // ErrorUnspecified is retryable, so OnDeleteFailed queues the ID for a later
                // server delete.
                OnDeleteFailed(in_messageID, Rcs.Mailbox.ErrorCode.ErrorUnspecified);
            }
        }
        else
        {
            m_messageCenter.DeleteMessage(in_messageID, () =>
            {
                // Zero makes Update retry any queued deletes on the next frame, since the server
                // is answering again.
                m_currDeleteWaitTime = 0.0f;
            },
            (Rcs.Mailbox.ErrorCode errorCode) =>
            {
                OnDeleteFailed(in_messageID, errorCode);
            });
        }
    }

    /// <summary>
    /// Logs the failure and queues the ID unless it is already queued or the error is
    /// ErrorInvalidParameters. It then restarts the 10 s countdown and raises a change so listeners
    /// re-read GetMessages and the queued ID is hidden.
    /// </summary>
    private void OnDeleteFailed(string in_msgID, Rcs.Mailbox.ErrorCode in_errorCode)
    {
        LogUtils.ErrorLog(string.Format("{0}::DeleteMessage - Could not delete message with ID: {1} - Error Code: {2}", GetType(), in_msgID, in_errorCode));
        // ErrorInvalidParameters is not retried. The Mock center reports that code for an ID it
        // does not hold.
        if (in_errorCode != Rcs.Mailbox.ErrorCode.ErrorInvalidParameters && !m_msgsToDelete.Contains(in_msgID))
        {
            m_msgsToDelete.Enqueue(in_msgID);
            Save();
        }

        m_currDeleteWaitTime = k_deleteWaitTime;

        HandleMessagesChanged(new List<JSONMessage>(0));
    }

    /// <summary>
    /// Retries the head of the delete queue. The ID is peeked, not dequeued, so after a failure it
    /// stays first and the IDs behind it wait. After a success it is dequeued and saved, and the
    /// next ID is tried at once.
    /// </summary>
    private void DeleteCachedMsgs()
    {
        if (m_msgsToDelete.Count <= 0 || m_deleteInFlight)
        {
            return;
        }

        string msgID = m_msgsToDelete.Peek();
        m_deleteInFlight = true;
        m_messageCenter.DeleteMessage( msgID, () => 
            {
                m_deleteInFlight = false;
                m_msgsToDelete.Dequeue();
                Save();

                if (m_msgsToDelete.Count > 0){
                    DeleteCachedMsgs();
                }
            },
            (Rcs.Mailbox.ErrorCode errorCode) =>
            { 
                m_deleteInFlight = false;
                m_currDeleteWaitTime = k_deleteWaitTime;
            });
    }

    /// <summary>
    /// Sends the head of the outgoing queue, using the same one-at-a-time pattern as
    /// DeleteCachedMsgs. A message that keeps failing is retried every 10 s and holds back every
    /// message behind it.
    /// </summary>
    private void SendQueuedMessages()
    {
        if (m_outgoingMessages.Count <= 0 || m_sendInFlight)
        {
            return;
        }

        QueuedMessage message = m_outgoingMessages.Peek();
        m_sendInFlight = true;
        m_messageCenter.SendNetworkMessage(message.Message.RecipientID, message.Message.SenderName, message.Message.MsgType, message.Message.MsgContents, 
            (SendStatus returnCode, JSONMessage msg) =>
            {
                m_sendInFlight = false;
                // The delegate runs on both outcomes, so a caller whose message fails hears again
                // after each retry.
                message.CompleteAction(returnCode, msg);
                switch (returnCode)
                {
                    case SendStatus.SUCCESS:
                    {
                        m_outgoingMessages.Dequeue();
                        Save();

                        if (m_outgoingMessages.Count > 0)
                        {
                            SendQueuedMessages();
                        }
                        break;
                    }
                    case SendStatus.FAILED:
                    {
                        m_queueWaitTime = k_sendWaitTime;
                        break;
                    }
                }
            });
    }

    public void ClearAllMessages()
    {
        // Uses the filtered list, so IDs already pending deletion are not requested again. Reset
        // then wipes the local state, and the pending list is restored afterwards.
        List<JSONMessage> messages = GetMessages();		
        // A delete whose failure is reported before this loop ends is already in m_msgsToDelete,
        // and the copy taken below keeps it.
        for (int i = 0; i < messages.Count; i++)
        {
            DeleteMessage(messages[i].MsgID);
        }
        string[] pendingDeletes = m_msgsToDelete.ToArray();
        // Reset also drops any unsent blocking messages and saves the emptied state.
        Reset();
        for (int i = 0; i < pendingDeletes.Length; i++)
        {
            m_msgsToDelete.Enqueue(pendingDeletes[i]);
        }
        Save();
    }

    /// <summary>
    /// Cleans up class when it leaves memory
    /// </summary>
    public override void OnRelease()
    {
        // Stops monitoring and detaches before clearing the field, so Update goes idle. The
        // backing center is not disposed here.
        if (m_messageCenter != null)
        {
            SetAutoSyncMsgs(false);
            m_messageCenter.OnMessagesChanged -= HandleMessagesChanged;
            m_messageCenter = null;
        }
    }

    public static string GetLocalUserNameOrFallback()
    {
        // "A friend" is returned when the local user has no nickname.
        return AppSingleton<LocalUserSystem>.GetInstance().GetNickname().GetValueOrDefault("A friend");
    }

    #region Milenor API
    public string GetStorageKey()
    {
        return k_milenorStorageKey;
    }

    /// <summary>
    /// Both outcomes call the completion delegate. Found data is loaded, and a missing key resets
    /// to an empty state that is then saved.
    /// </summary>
    public void Pull(Action in_completeDelegate)
    {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(k_milenorStorageKey,
            (string in_data) =>
            {
                OnPullSuccess(in_data);
                in_completeDelegate();
            },
            () =>
            {
                OnPullKeyDoesntExist();
                in_completeDelegate();
            });
    }

    public void OnResolvedPublic(string in_data) {}
    public void OnResolvedPrivate(string in_data)
    {
        // Null or empty resolved data leaves the current state as it is.
        if (!string.IsNullOrEmpty(in_data))
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic() { }
    public void OnPushedPrivate() { }

    /// <summary>
    /// Replaces the current state, so pulling twice (the boot scene again after signing in) queues
    /// nothing twice.
    /// </summary>
    public void OnPullSuccess(string in_data)
    {
        Maybe<SaveData> remoteData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_data);
        // All three collections are cleared first, so the pulled record replaces local state
        // rather than adding to it.
        m_selfMessages.Clear();
        m_msgsToDelete.Clear();
        m_outgoingMessages.Clear();

        if (remoteData.GetValue().DeleteList != null)
        {
            for (int i = 0; i < remoteData.GetValue().DeleteList.Length; i++)
            {
                m_msgsToDelete.Enqueue(remoteData.GetValue().DeleteList[i]);
            }
        }

        if (remoteData.GetValue().OutgoingMessages != null)
        {
            for (int i = 0; i < remoteData.GetValue().OutgoingMessages.Length; i++)
            {
                // Restored entries get the no-op completion delegate.
                m_outgoingMessages.Enqueue(new QueuedMessage(remoteData.GetValue().OutgoingMessages[i]));
            }
            // Set whenever the array exists, even if it is empty. Update ignores the timer while
            // the queue is empty.
            m_queueWaitTime = k_immediateSendTime;
        }

        if (remoteData.GetValue().SelfMessages != null)
        {
            m_selfMessages.AddRange(remoteData.GetValue().SelfMessages);
        }
    }

    private void OnPullKeyDoesntExist()
    {
        Reset();
    }

    /// <summary>
    /// Rewrites the whole record on every change. Only the message of each queued entry is written.
    /// </summary>
    public void Save()
    {
        SaveData saveData = new SaveData();
        saveData.SelfMessages = m_selfMessages.ToArray();
        saveData.DeleteList = m_msgsToDelete.ToArray();
        QueuedMessage[] outgoingData = m_outgoingMessages.ToArray();
        saveData.OutgoingMessages = new JSONMessage[outgoingData.Length];
        for (int i = 0; i < outgoingData.Length; i++)
        {
            saveData.OutgoingMessages[i] = outgoingData[i].Message;
        }

        string dataStr = JsonUtils.SerialiseDataToJson(saveData);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(GetStorageKey(), dataStr);
    }

    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        // Public conflicts resolve to an empty string. This class only saves through SavePrivate.
        return string.Empty;
    }

    /// <summary>
    /// If only one side parses, that side wins. If neither parses, an empty SaveData is written. If
    /// both parse, each list is the union with remote entries first, de-duplicated: remote
    /// DeleteList [a,b] and local [b,c] give [a,b,c]. Messages are de-duplicated by InternalMsgID,
    /// keeping the remote copy.
    /// </summary>
    public string SolveConflictPrivate(string in_local, string in_remote)
    {
        Maybe<SaveData> localData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_local);
        Maybe<SaveData> remoteData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_remote);

        if (!localData.HasValue() && remoteData.HasValue())
        {
            return in_remote;
        }

        if (localData.HasValue() && !remoteData.HasValue())
        {
            return in_local;
        }

        // Just return something! Doesn't matter what, ideally neither value should be invalid
        if (!localData.HasValue() && !remoteData.HasValue())
        {
            return JsonUtils.SerialiseDataToJson(new SaveData());
        }

        // Now has to be in the case where both values have data in it to be resolved

        SaveData saveData = new SaveData();
        List<JSONMessage> selfMsgs = new List<JSONMessage>();
        if (remoteData.GetValue().SelfMessages != null)
        {
            selfMsgs.AddRange(remoteData.GetValue().SelfMessages);
        }
        if (localData.GetValue().SelfMessages != null)
        {
            selfMsgs.AddRange(localData.GetValue().SelfMessages);
        }
        saveData.SelfMessages = GetDistinctJSONMsgs(selfMsgs.ToArray());

        List<string> deleteList = new List<string>();
        if (remoteData.GetValue().DeleteList != null)
        {
            deleteList.AddRange(remoteData.GetValue().DeleteList);
        }
        if (localData.GetValue().DeleteList != null)
        {
            deleteList.AddRange (localData.GetValue ().DeleteList);
        }
        saveData.DeleteList = deleteList.Distinct().ToArray();

        List<JSONMessage> outgoingData = new List<JSONMessage>();
        if (remoteData.GetValue().OutgoingMessages != null)
        {
            outgoingData.AddRange(remoteData.GetValue().OutgoingMessages);
        }
        if (localData.GetValue().OutgoingMessages != null)
        {
            outgoingData.AddRange(localData.GetValue().OutgoingMessages);
        }
        saveData.OutgoingMessages = GetDistinctJSONMsgs(outgoingData.ToArray());

        return JsonUtils.SerialiseDataToJson(saveData);
    }

    /// <summary>
    /// Keeps the first message for each InternalMsgID, in input order. Each item is checked against
    /// the kept list, so the cost grows with the square of the count.
    /// </summary>
    private JSONMessage[] GetDistinctJSONMsgs(JSONMessage[] in_data)
    {
        List<JSONMessage> retData = new List<JSONMessage>();
        if (in_data != null)
        {
            for (int i = 0; i < in_data.Length; i++)
            {
                if (retData.Find(element => {return element.InternalMsgID.Equals(in_data[i].InternalMsgID); }) == null)
                {
                    retData.Add(in_data[i]);
                }
            }
        }
        return retData.ToArray();
    }

    /// <summary>
    /// Empties all three collections and persists the empty record.
    /// </summary>
    public void Reset()
    {
        m_selfMessages.Clear();
        m_msgsToDelete.Clear();
        m_outgoingMessages.Clear();
        Save();
    }

    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // The data is passed through unchanged for every version pair.
        return in_toConvert;
    }
    #endregion
}
