//A gifting/multiplayer social message
public class JSONMessage
{
	#region Constants
	public enum MessageType
	{
		GENERIC = 0,
		SOCIAL = 1,
		GIFTING = 2
	}
	#endregion
	#region Data
	/// <summary>
	/// Sent in the serialised message together with the other public fields below.
	/// </summary>
	public MessageType MsgType = default(MessageType);

	public long TimeStamp = 0;

	public string MsgContents = "EMPTY";
	public string RecipientID = "RecipientID";
	public string MsgID = "MsgID";
	public string InternalMsgID = string.Empty;
	public string MsgSenderID = "SenderID";
	public string SenderName = string.Empty;

	static uint s_messageCount = 0;
	#endregion
	/// <summary>
	/// Keeps every field default; it neither reads server time nor advances the message counter.
	/// </summary>
	public JSONMessage()
	{

	}

	//Constructor (In)
	public JSONMessage( string in_recipientID,
						string in_senderName, 
						MessageType in_msgType, 
						string in_msgContents,
						bool in_isInternalMessage = false)
	{
		RecipientID = in_recipientID;
		SenderName = in_senderName;
		MsgType = in_msgType;
		MsgContents = in_msgContents;
		TimeStamp = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
		// Combines the timestamp, the type name and a counter shared by all instances; for example
		// stamp 1000, GIFTING and count 3 give "1000GIFTING3". The counter makes IDs with the same
		// second and type unique within one run.
		InternalMsgID = TimeStamp + in_msgType.ToString() + s_messageCount++;
		
		// Otherwise MsgID and MsgSenderID keep their placeholder defaults.
		if(in_isInternalMessage)
		{
			//This is a temporary fix for messages between recipient id and self
			MsgID = InternalMsgID;
			MsgSenderID = in_recipientID;
		}
	}

	#region Message Parsing
	//Parse message to send
	public string ParseMessageToJSONString()
	{
		return JsonUtils.SerialiseDataToJson(this);
	}
	//Parse message from received message
	static public Maybe<JSONMessage> ParseFromBuffer(string in_strBuffer)
	{
		// The result comes back as a Maybe, so callers must check it for a value before use.
		return JsonUtils.ParseJsonFileFromBuffer<JSONMessage>(in_strBuffer);
	}
	#endregion
}
