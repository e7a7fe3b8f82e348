using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gifts and gift requests between players, sent as GIFTING messages through the MessageCenter.
/// Collecting a gift adds its payout to the player inventory; answering a request sends a gift
/// back. Messages older than k_messageLifetimeSeconds are dropped.
/// </summary>
public class GiftingSystem : AppSingleton<GiftingSystem>
{
    private const long k_messageLifetimeSeconds = 7 * 24 * 60 * 60;
    private const string k_messagePrefabPath = "Messaging/OneButtonMessage";
    private const string k_buttonSpriteKey = "HUDRoomCardDone";

    /// <summary>
    /// The contents of a GIFTING message.
    /// </summary>
    public class GiftingMessage
    {
        /// <summary>
        /// GENERIC gifts carry a payout picked from the gifting economy data when sent; SPECIFIC
        /// ones carry the payout the sender chose.
        /// </summary>
        public enum Specification
        {
            GENERIC,
            SPECIFIC
        }

        public enum Kind
        {
            GIFT,
            REQUEST
        }

        public Kind m_kind;
        public Specification m_specification;
        /// <summary>
        /// Item type name as InventoryItemTypeUtils.Convert writes it; empty on a request for
        /// anything.
        /// </summary>
        public string m_itemType = string.Empty;
        public int m_amount;
        public string m_giftID = string.Empty;

        public Maybe<Payout> GetPayout()
        {
            if (string.IsNullOrEmpty(m_itemType))
            {
                return Maybe<Payout>.None();
            }

            return Maybe<Payout>.Some(new Payout(InventoryItemTypeUtils.Convert(m_itemType), m_amount));
        }
    }

    private GameObject m_messagePrefab = null;

    /// <summary>
    /// With no payout given, one is picked from the gifting economy data.
    /// </summary>
    public void SendGift(string in_recipientID, string in_senderName, GiftingMessage.Specification in_specification, Payout in_payout = null, MessageCenter.MessageSentDelegate in_onSent = null)
    {
        Payout payout = (in_payout != null) ? in_payout : GiftingEconomyMetadata.ChooseGiftPayout();

        GiftingMessage gift = new GiftingMessage();
        gift.m_kind = GiftingMessage.Kind.GIFT;
        gift.m_specification = in_specification;
        gift.m_itemType = InventoryItemTypeUtils.Convert(payout.Type);
        gift.m_amount = payout.Quantity;
        gift.m_giftID = Guid.NewGuid().ToString("N");

        Send(in_recipientID, in_senderName, gift, in_onSent);

        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.GIFT_SENT, gift.m_itemType, gift.m_amount.ToString(), in_recipientID, gift.m_giftID);
    }

    /// <summary>
    /// Asks in_recipientID for a gift; a given payout is what the recipient will send back.
    /// </summary>
    public void SendRequest(string in_recipientID, GiftingMessage.Specification in_specification, Payout in_payout = null, MessageCenter.MessageSentDelegate in_onSent = null)
    {
        GiftingMessage request = new GiftingMessage();
        request.m_kind = GiftingMessage.Kind.REQUEST;
        request.m_specification = in_specification;
        if (in_payout != null)
        {
            request.m_itemType = InventoryItemTypeUtils.Convert(in_payout.Type);
            request.m_amount = in_payout.Quantity;
        }
        request.m_giftID = Guid.NewGuid().ToString("N");

        Send(in_recipientID, MessageCenter.GetLocalUserNameOrFallback(), request, in_onSent);
    }

    public List<JSONMessage> GetDisplayableMessages()
    {
        return FilterDisplayableMessages(AppSingleton<MessageCenter>.GetInstance().GetMessages());
    }

    /// <summary>
    /// Keeps the GIFTING messages that parse and have not expired.
    /// </summary>
    public List<JSONMessage> FilterDisplayableMessages(List<JSONMessage> in_messages)
    {
        return in_messages.FindAll(element => element.MsgType == JSONMessage.MessageType.GIFTING
            && !HasExpired(element)
            && ParseMessage(element).HasValue());
    }

    public void RemoveExpiredMessages()
    {
        List<JSONMessage> messages = AppSingleton<MessageCenter>.GetInstance().GetMessages();
        for (int i = 0; i < messages.Count; ++i)
        {
            if (messages[i].MsgType == JSONMessage.MessageType.GIFTING && HasExpired(messages[i]))
            {
                AppSingleton<MessageCenter>.GetInstance().DeleteMessage(messages[i].MsgID);
            }
        }
    }

    /// <summary>
    /// A mailbox row for in_message, or null when its contents do not parse.
    /// </summary>
    public GameObject LoadMessageUIElement(JSONMessage in_message)
    {
        Maybe<GiftingMessage> parsed = ParseMessage(in_message);
        if (!parsed.HasValue())
        {
            return null;
        }

        if (m_messagePrefab == null)
        {
            m_messagePrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_messagePrefabPath, ".prefab");
        }

        GiftingMessage giftingMessage = parsed.GetValue();
        GameObject element = UnityEngine.Object.Instantiate<GameObject>(m_messagePrefab);
        OneButtonMessageController controller = OneButtonMessageController.AddAsComponent(element);

        if (giftingMessage.m_kind == GiftingMessage.Kind.GIFT)
        {
            controller.Init(in_message.MsgSenderID, in_message.SenderName, string.Format("Sent you {0} x {1}", giftingMessage.m_amount, giftingMessage.m_itemType), "Collect");
            controller.SetUpButton(k_buttonSpriteKey, () => CollectGift(in_message, giftingMessage));
        }
        else
        {
            controller.Init(in_message.MsgSenderID, in_message.SenderName, "Asked you for a gift", "Send");
            controller.SetUpButton(k_buttonSpriteKey, () => AnswerRequest(in_message, giftingMessage));
        }

        return element;
    }

    private void CollectGift(JSONMessage in_message, GiftingMessage in_gift)
    {
        Maybe<Payout> payout = in_gift.GetPayout();
        if (payout.HasValue())
        {
            AppSingleton<PlayerInventory>.GetInstance().AddItem(payout.GetValue().Type, payout.GetValue().Quantity);
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.GIFT_RECEIVED, in_gift.m_itemType, in_gift.m_amount.ToString(), in_message.MsgSenderID, in_gift.m_giftID);
        }

        AppSingleton<MessageCenter>.GetInstance().DeleteMessage(in_message.MsgID);
    }

    private void AnswerRequest(JSONMessage in_message, GiftingMessage in_request)
    {
        SendGift(in_message.MsgSenderID, MessageCenter.GetLocalUserNameOrFallback(), in_request.m_specification, in_request.GetPayout().GetValueOrDefault(null));
        AppSingleton<MessageCenter>.GetInstance().DeleteMessage(in_message.MsgID);
    }

    private void Send(string in_recipientID, string in_senderName, GiftingMessage in_message, MessageCenter.MessageSentDelegate in_onSent)
    {
        AppSingleton<MessageCenter>.GetInstance().SendNetworkMessage(in_recipientID, in_senderName, JSONMessage.MessageType.GIFTING,
            JsonUtils.SerialiseDataToJson(in_message), MessageCenter.SendPriority.IMMEDIATE, in_onSent);
    }

    private bool HasExpired(JSONMessage in_message)
    {
        return AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() - in_message.TimeStamp > k_messageLifetimeSeconds;
    }

    private static Maybe<GiftingMessage> ParseMessage(JSONMessage in_message)
    {
        Maybe<GiftingMessage> parsed = JsonUtils.ParseJsonFileFromBuffer<GiftingMessage>(in_message.MsgContents);
        return (parsed.HasValue() && parsed.GetValue() != null) ? parsed : Maybe<GiftingMessage>.None();
    }
}
