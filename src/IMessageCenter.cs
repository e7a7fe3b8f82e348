/*
 * Message-center contract on Rcs. It syncs messages automatically or on demand, lists them,
 * deletes one by ID with erase callbacks, and sends a typed message to a hatch ID with an
 * immediate-response callback. It also follows local-user and service-manager changes.
 */
using Rcs;
using System.Collections.Generic;
using System;

public interface IMessageCenter
{
	/// <summary>
	/// Raised with the current List&lt;JSONMessage&gt;. Since an event holds a reference to each
	/// handler, subscribers should remove theirs with -=.
	/// </summary>
	event Action<List<JSONMessage>> OnMessagesChanged;

	void Init( Rcs.ServiceManager in_serviceManager );

	void OnLocalUserChanged( string in_accountId, LocalUserSystem.AccountStatus in_status );
	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );

	void SetAutoSyncMsgs( bool in_isAutoSync );
	void SyncMessages();
	List<JSONMessage> GetMessages();

	void DeleteMessage( string in_messagdeID, ServiceMailbox.EraseSuccessCallback in_successDelegate, ServiceMailbox.EraseErrorCallback in_failureDelegate );

	void SendNetworkMessage( string in_hatchID, string in_senderName, JSONMessage.MessageType in_msgType, string in_msgContents,
							 MessageCenter.MessageSentDelegate in_immediateResponseCallback );
	void UpdateMessageSync();
}
