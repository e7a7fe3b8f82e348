/*
 * Simulates the mailbox in memory. Each send queues a pair of recipient ID and JSON and succeeds
 * at once. A sync, run every 5 s from UpdateMessageSync while auto sync is on, drains that queue,
 * stores messages for the local account in an inbox and raises OnMessagesChanged. GetMessages and
 * DeleteMessage work on that inbox, and user or service-manager changes are ignored.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

public class MessageCenterMock : IMessageCenter
{
    public event Action<List<JSONMessage>> OnMessagesChanged = (List<JSONMessage> in_newMessages) => {};
    private List<JSONMessage> m_serverInbox = new List<JSONMessage>();
    private Queue<KeyValuePair<string, string>> m_newMessages = new Queue<KeyValuePair<string, string>>();

    private bool m_autoSyncActive = false;

    private const int k_waitTime = 5; //seconds
    private float m_currWaitTime = 0;

    /// <summary>
    /// Drains only the count present on entry. Each parsed message takes MsgSenderID from the pair
    /// key. Only messages for the local account enter the inbox, but every parsed message is
    /// reported.
    /// </summary>
    private void OnMessagesReceived(ref Queue<KeyValuePair<string, string>> in_serverMessages)
    {
        List<JSONMessage> newMessages = new List<JSONMessage>();
        Maybe<string> localAccountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
        int count = in_serverMessages.Count;
        for (int i = 0; i < count; i++)
        {
            KeyValuePair<string, string> serverMessagesItem = in_serverMessages.Dequeue();
            Maybe<JSONMessage> parsedMessage = JSONMessage.ParseFromBuffer(serverMessagesItem.Value);
            if (!parsedMessage.HasValue())
            {
                continue;
            }
            JSONMessage msg = parsedMessage.GetValue();
            msg.MsgSenderID = serverMessagesItem.Key;
            if (msg.RecipientID == localAccountId.GetValue())
            {
                m_serverInbox.Add(msg);
            }
            newMessages.Add(msg);
        }

        newMessages = newMessages.OrderBy(element=>{return element.TimeStamp;}).ToList();
        if (newMessages.Count > 0)
        {
            OnMessagesChanged(newMessages);
        }
    }

    /// <summary>
    /// The countdown starts at 5 when enabled and decreases until it is below zero; then it syncs
    /// and resets to 5. At 60 fps that is one sync about every 5 s plus a frame.
    /// </summary>
    public void UpdateMessageSync()
    {
        if (m_autoSyncActive)
        {
            if (m_currWaitTime < 0)
            {
                SyncMessages();
                m_currWaitTime = k_waitTime;
            }
            else
            {
                m_currWaitTime -= Time.getDeltaTime(Time.Channel.APP);
            }
        }
    }

    public void Init(Rcs.ServiceManager in_serviceManager)
    {
        SetAutoSyncMsgs(true);
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
        // No implementation for Mock
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        // No implementation for Mock
    }

    public void SendNetworkMessage(string in_recipientID, string in_senderName, JSONMessage.MessageType in_msgType, string in_contents, MessageCenter.MessageSentDelegate in_immediateResponseDelegate)
    {
        // Unlike the Hatch center, the message is built with the constructor flag true.
        JSONMessage newMsg = new JSONMessage(in_recipientID, in_senderName, in_msgType, in_contents, true);
        string newMsgJSON = newMsg.ParseMessageToJSONString();

        m_newMessages.Enqueue(new KeyValuePair<string, string>(in_recipientID, newMsgJSON));

        // Success is reported at once, but the message appears in the inbox only after the next
        // sync.
        if (in_immediateResponseDelegate != null)
        {
            in_immediateResponseDelegate(MessageCenter.SendStatus.SUCCESS, newMsg);
        }
    }

    public void SetAutoSyncMsgs(bool in_autoSyncActive)
    {
        m_autoSyncActive = in_autoSyncActive;
        if (m_autoSyncActive)
        {
            m_currWaitTime = k_waitTime;
        }
    }

    public void SyncMessages()
    {
        OnMessagesReceived (ref m_newMessages);
    }

    public List<JSONMessage> GetMessages()
    {
        Maybe<string> localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();

        // Filtered by the current account, so inbox entries for another account are hidden but
        // kept.
        return m_serverInbox.FindAll(element => {return element.RecipientID == localID.GetValue();});
    }

    /// <summary>
    /// An unknown ID fails with ErrorInvalidParameters, which MessageCenter does not queue for
    /// retry. The change event fires only when a success delegate was given.
    /// </summary>
    public void DeleteMessage(string in_messageID, Rcs.ServiceMailbox.EraseSuccessCallback in_successDelegate, Rcs.ServiceMailbox.EraseErrorCallback in_failureDelegate)
    {
        bool isSuccess = false;
        JSONMessage msgToDelete = m_serverInbox.Find(element => {return element.MsgID == in_messageID;});
        if (msgToDelete != null)
        {
            isSuccess = m_serverInbox.Remove(msgToDelete);
        }

        if (isSuccess)
        {
            if (in_successDelegate != null)
            {
                in_successDelegate();
                OnMessagesChanged(new List<JSONMessage>(0));
            }
        }
        else if (in_failureDelegate != null)
        {
            in_failureDelegate(Rcs.Mailbox.ErrorCode.ErrorInvalidParameters);
        }
    }
}
