// Stand-in for the Rcs SDK's mailbox (ServiceMailbox, Mailbox.ErrorCode, Message, Messages): a local mailbox in one
// file (Rcs/mailbox.json in the data folder) holding the messages sent to every account. The signed-in account sees,
// syncs and erases the messages addressed to it; while monitoring, each Application.Update syncs when the file has
// changed.
using System;
using System.Collections.Generic;
using System.IO;

namespace Rcs
{
    public static class Mailbox
    {
        public enum ErrorCode
        {
            ErrorInvalidParameters,
            ErrorNotPermitted,
            ErrorServiceNotAvailable,
            ErrorUnspecified
        }
    }

    public class Message
    {
        public string Id;
        public string RecipientId;
        public string SenderId;
        public string Content;
        public long Timestamp;

        public string GetId() { return Id; }
        public string GetSenderId() { return SenderId; }
        public string GetContent() { return Content; }
        /// <summary>Unix time in seconds at which the message was sent.</summary>
        public long GetTimestamp() { return Timestamp; }
    }

    public class Messages : List<Message>
    {
    }

    public class ServiceMailbox : IDisposable
    {
        public delegate void SendSuccessCallback();
        public delegate void SendErrorCallback(Mailbox.ErrorCode in_errorCode);
        public delegate void EraseSuccessCallback();
        public delegate void EraseErrorCallback(Mailbox.ErrorCode in_errorCode);
        public delegate void MessagesReceivedCallback(Messages in_messages);

        private const string k_mailboxFile = "mailbox.json";
        private readonly HashSet<string> m_seenIds = new HashSet<string>();
        private MessagesReceivedCallback m_receivedCallback;
        private bool m_monitoring;
        private DateTime m_lastFileTime = DateTime.MinValue;

        private static string FilePath { get { return Path.Combine(LocalFiles.DataDir, k_mailboxFile); } }

        public void SetMessagesReceivedCallback(MessagesReceivedCallback in_callback)
        {
            m_receivedCallback = in_callback;
        }

        public void StartMonitoring()
        {
            if (!m_monitoring)
            {
                m_monitoring = true;
                Application.Updated += OnApplicationUpdate;
            }
        }

        public void StopMonitoring()
        {
            if (m_monitoring)
            {
                m_monitoring = false;
                Application.Updated -= OnApplicationUpdate;
            }
        }

        private void OnApplicationUpdate()
        {
            DateTime fileTime = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : DateTime.MinValue;
            if (fileTime != m_lastFileTime)
            {
                m_lastFileTime = fileTime;
                Sync();
            }
        }

        /// <summary>The messages addressed to the signed-in account, oldest first.</summary>
        public Messages GetMessages()
        {
            Messages mine = new Messages();
            string accountId = ServiceSession.LocalAccountId;
            foreach (Message message in LocalFiles.Load<Messages>(k_mailboxFile))
            {
                if (message.RecipientId == accountId)
                {
                    mine.Add(message);
                }
            }
            mine.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));
            return mine;
        }

        /// <summary>Reports the messages that this mailbox has not reported before, if any.</summary>
        public void Sync()
        {
            Messages received = new Messages();
            foreach (Message message in GetMessages())
            {
                if (m_seenIds.Add(message.Id))
                {
                    received.Add(message);
                }
            }
            if (received.Count > 0 && m_receivedCallback != null)
            {
                m_receivedCallback(received);
            }
        }

        public void Send(string in_recipientId, string in_content, SendSuccessCallback in_successCallback, SendErrorCallback in_errorCallback)
        {
            if (string.IsNullOrEmpty(in_recipientId) || in_content == null)
            {
                if (in_errorCallback != null) in_errorCallback(Mailbox.ErrorCode.ErrorInvalidParameters);
                return;
            }

            Messages all = LocalFiles.Load<Messages>(k_mailboxFile);
            all.Add(new Message
            {
                Id = Guid.NewGuid().ToString("N"),
                RecipientId = in_recipientId,
                SenderId = ServiceSession.LocalAccountId,
                Content = in_content,
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            LocalFiles.Save(k_mailboxFile, all);
            if (in_successCallback != null) in_successCallback();
        }

        /// <summary>Erases one of the signed-in account's messages; an unknown id is invalid.</summary>
        public void Erase(string in_messageId, EraseSuccessCallback in_successCallback, EraseErrorCallback in_errorCallback)
        {
            Messages all = LocalFiles.Load<Messages>(k_mailboxFile);
            string accountId = ServiceSession.LocalAccountId;
            int removed = all.RemoveAll(m => m.Id == in_messageId && m.RecipientId == accountId);
            if (removed == 0)
            {
                if (in_errorCallback != null) in_errorCallback(Mailbox.ErrorCode.ErrorInvalidParameters);
                return;
            }

            LocalFiles.Save(k_mailboxFile, all);
            if (in_successCallback != null) in_successCallback();
        }

        public void Dispose()
        {
            StopMonitoring();
            m_receivedCallback = null;
        }
    }
}
