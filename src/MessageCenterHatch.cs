/*
 * Connects the message center to the Rcs service mailbox. Outgoing messages are sent as JSON
 * strings. Server messages are parsed back into JSONMessage objects, with the server's ID,
 * timestamp and sender ID copied onto them. Messages are erased by ID. OnMessagesChanged is raised
 * for received messages and after successful erases. Init creates the mailbox, and it is rebuilt,
 * with the old one disposed, when the user or service manager changes; every other member uses it,
 * so Init must come first.
 */
using UnityEngine;
using Rcs;

using System;
using System.Collections.Generic;
using System.Linq;

public class MessageCenterHatch : IMessageCenter
{
    public event Action<List<JSONMessage>> OnMessagesChanged = (List<JSONMessage> in_newMessages) => {};

    private ServiceMailbox m_serviceMailbox;
    private ServiceManager m_serviceManager;

    public void Init(ServiceManager in_serviceManager)
    {
        InitServiceMailbox(in_serviceManager);
    }

    /// <summary>
    /// Disposes any previous mailbox, fetches a new one, hooks the receive callback and starts
    /// monitoring.
    /// </summary>
    private void InitServiceMailbox(ServiceManager in_serviceManager)
    {
        if (m_serviceMailbox != null)
        {
            m_serviceMailbox.Dispose();
        }
        m_serviceMailbox = in_serviceManager.GetServiceMailbox();
        m_serviceMailbox.SetMessagesReceivedCallback(OnMessagesReceived);
        SetAutoSyncMsgs(true);
        // Stored last because OnLocalUserChanged rebuilds from this field. A user change before
        // Init is skipped.
        m_serviceManager = in_serviceManager;
    }

    /// <summary>
    /// Rebuilds the mailbox from the stored manager. The account ID and status are not used.
    /// </summary>
    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
        if (m_serviceManager == null)
        {
            return;
        }
        InitServiceMailbox(m_serviceManager);
    }

    public void OnServiceManagerChanged(ServiceManager in_serviceManager)
    {
        InitServiceMailbox(in_serviceManager);
    }

    /// <summary>
    /// The message is built with the constructor flag false. On success the caller receives the
    /// locally built message, which carries no server ID.
    /// </summary>
    public void SendNetworkMessage(string in_recipientID, string in_senderName, JSONMessage.MessageType in_msgType, string in_contents, MessageCenter.MessageSentDelegate in_immediateResponseDelegate)
    {
        JSONMessage newMsg = new JSONMessage(in_recipientID, in_senderName, in_msgType, in_contents, false);
        string newMsgJSON = newMsg.ParseMessageToJSONString();

        m_serviceMailbox.Send(newMsg.RecipientID, newMsgJSON,
            () =>
            {
                if (in_immediateResponseDelegate != null)
                {
                    in_immediateResponseDelegate(MessageCenter.SendStatus.SUCCESS, newMsg);
                }
            },
            (Rcs.Mailbox.ErrorCode in_errorCode ) =>
            {
                // The error is logged before the caller is notified of the failure.
                OnError("SendNetworkMessage", in_errorCode);
                if (in_immediateResponseDelegate != null)
                {
                    in_immediateResponseDelegate(MessageCenter.SendStatus.FAILED, newMsg);
                }
            }
        );
    }

    /// <summary>
    /// Maps the known error codes to readable text. Any other code is logged with its value.
    /// </summary>
    private void OnError(string in_functionName, Rcs.Mailbox.ErrorCode in_errorCode)
    {
        string errorMessage;
        switch (in_errorCode)
        {
            case Rcs.Mailbox.ErrorCode.ErrorInvalidParameters:
                errorMessage = string.Format("{0} - Invalid Parameters", in_functionName);
                break;
            case Rcs.Mailbox.ErrorCode.ErrorNotPermitted:
                errorMessage = string.Format("{0} - Not permitted", in_functionName);
                break;
            case Rcs.Mailbox.ErrorCode.ErrorServiceNotAvailable:
                errorMessage = string.Format("{0} - Service not available", in_functionName);
                break;
            case Rcs.Mailbox.ErrorCode.ErrorUnspecified:
                errorMessage = string.Format("{0} - Unspecified error occured", in_functionName);
                break;
            default:
                errorMessage = string.Format("Unknown error occured: {0}", in_errorCode);
                break;
        }
        string logMessage = string.Format("{0}::OnError - {1}", GetType(), errorMessage);
        LogUtils.ErrorLog(logMessage);
    }

    /// <summary>
    /// Listener which notifies listeners that new messages have 
    /// been recieved
    /// </summary>
    /// <param name="in_messages">Messages that need to be parsed</param>
    private void OnMessagesReceived(Rcs.Messages in_messages)
    {
        List<JSONMessage> decodedMessages = new List<JSONMessage>();
        for (int i = 0; i < in_messages.Count; i++)
        {
            Maybe<JSONMessage> parsedMessage = JSONMessage.ParseFromBuffer (in_messages [i].GetContent ());

            if (!parsedMessage.HasValue ())
            {
                // Could not parse message, moving on
                continue;
            }

            // Garner meta data information about the message
            Rcs.Message m = in_messages [i];
            JSONMessage msg = parsedMessage.GetValue ();
            msg.MsgID = m.GetId ();
            msg.TimeStamp = m.GetTimestamp ();
            msg.MsgSenderID = m.GetSenderId();

            decodedMessages.Add(msg);
        }

        decodedMessages = decodedMessages.OrderBy(element => {return element.TimeStamp; }).ToList ();

        if (decodedMessages.Count > 0)
        {
            OnMessagesChanged (decodedMessages);
        }
    }

    public void SetAutoSyncMsgs(bool in_isAutoSync)
    {
        if (in_isAutoSync)
        {
            m_serviceMailbox.StartMonitoring();
        }
        else
        {
            m_serviceMailbox.StopMonitoring();
        }
    }

    public void SyncMessages()
    {
        m_serviceMailbox.Sync();
    }

    /// <summary>
    /// Parses like OnMessagesReceived but logs each message that fails to parse. No sorting is done
    /// here; MessageCenter sorts the merged list.
    /// </summary>
    public List<JSONMessage> GetMessages()
    {
        List<JSONMessage> outgoingMessages = new List<JSONMessage>();

        Rcs.Messages serverMessages = m_serviceMailbox.GetMessages();
        for (int i = 0; i < serverMessages.Count; i++)
        {
            Maybe<JSONMessage> parsedMessage = JSONMessage.ParseFromBuffer(serverMessages[i].GetContent());
            if (!parsedMessage.HasValue())
            {
                LogUtils.ErrorLog(string.Format("{0}::GetMessages - Could not parse message: {1}", GetType(), serverMessages[i].GetContent()));
            }
            else
            {
                Rcs.Message m = serverMessages[i];
                JSONMessage msg = parsedMessage.GetValue ();
                msg.MsgID = m.GetId ();
                msg.TimeStamp = m.GetTimestamp ();
                msg.MsgSenderID = m.GetSenderId();

                outgoingMessages.Add(msg);
            }
        }
        return outgoingMessages;
    }

    /// <summary>
    /// Wraps the caller's callbacks. A success also raises an empty-list change event, and a
    /// failure is logged after the caller's handler runs.
    /// </summary>
    public void DeleteMessage(string in_messageID, Rcs.ServiceMailbox.EraseSuccessCallback in_successDelegate, Rcs.ServiceMailbox.EraseErrorCallback in_failureDelegate)
    {

        Rcs.ServiceMailbox.EraseSuccessCallback successCallback = () =>
        { 
            in_successDelegate();
            OnMessagesChanged(new List<JSONMessage>(0));
        };
        Rcs.ServiceMailbox.EraseErrorCallback failCallback = (Rcs.Mailbox.ErrorCode errorCode) => 
        { 
            in_failureDelegate(errorCode);
            OnError("DeleteMessage", errorCode);
        };

        string msgID = in_messageID;
        m_serviceMailbox.Erase(msgID, successCallback, failCallback);
    }

    /// <summary>
    /// Nothing to pump; the mailbox's monitoring drives updates.
    /// </summary>
    public void UpdateMessageSync() {}

    private void OnDestroy()
    {
        SetAutoSyncMsgs(false);
    }
}
