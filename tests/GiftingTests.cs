/*
 * Each test starts one or two sessions. StartSession resets the engine, points GAME_DATA_DIR at a
 * folder, creates the boot systems, initialises, waits for the automatic login and runs the
 * post-session init. The tests then send, filter and delete gifting messages through GiftingSystem
 * and MessageCenter, and check the Rcs mailbox file in the data folders. The second folder is
 * created beside the base one and removed along with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Gifts go GiftingSystem -> MessageCenter -> the Rcs mailbox. The session stand-in signs in one local account per
/// data folder, so a second account is a second data folder; the mailbox file carried from the sender's folder to
/// the recipient's stands for the server the two devices share.
/// </summary>
public class GiftingTests : MetaTest, IDisposable
{
    private readonly string m_otherDir;

    public GiftingTests()
    {
        InventoryEconomyMetadata.Load();
        // The second folder is a sibling of the base folder, named with an "-other" suffix.
        m_otherDir = m_dataDir + "-other";
        Directory.CreateDirectory(m_otherDir);
    }

    /// <summary>
    /// The base Dispose resets the engine and deletes the base folder. The second folder is deleted
    /// afterwards, and an IOException on delete is ignored.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose();
        try { Directory.Delete(m_otherDir, true); } catch (IOException) { }
    }

    /// <summary>Starts a session on the account of in_dataDir as MilenorSyncSystem does (init, sign in, init after sign-in) in the boot scene, with the message center among the online systems.</summary>
    private static string StartSession(string in_dataDir)
    {
        // The reset comes first so that no system from the previous session survives into this
        // one.
        EngineLoop.Reset();
        // The folder is set before the scene loads and the systems are created, so this session's
        // account belongs to it.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", in_dataDir);
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("HatchSync");
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("AudioSystem", typeof(AudioSystem));
        Create("AnalyticsEventSystem", typeof(AnalyticsEventSystem));
        Create("NotificationSystem", typeof(NotificationSystem));
        Create("MilenorInitSystem", typeof(MilenorInitSystem), typeof(LocalUserSystem), typeof(ServerTime),
            typeof(OnlineStorageSystem), typeof(MessageCenter));
        Create("GiftingSystem", typeof(GiftingSystem));
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        bool loggedIn = false;
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => loggedIn = true, null, null);
        // The post-session init runs only after the login callback has fired within the polling
        // limit.
        EngineLoop.RunUntil(() => loggedIn, 100);
        Assert.True(loggedIn);
        AppSingleton<MilenorInitSystem>.GetInstance().InitPostSession(() => { });
        return AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
    }

    private static GiftingSystem.GiftingMessage Parse(JSONMessage in_message)
    {
        // The message contents are parsed as JSON into a GiftingMessage.
        return JsonUtils.ParseJsonFileFromBuffer<GiftingSystem.GiftingMessage>(in_message.MsgContents).GetValue();
    }

    [Fact]
    public void AGiftSentByOneAccountArrivesForTheOtherAndCanBeErased()
    {
        // The other account's session is started first and then this one, so the gift below is
        // sent from this account.
        string other = StartSession(m_otherDir);
        string me = StartSession(m_dataDir);
        Assert.NotEqual(me, other);

        // The status starts as FAILED, so the SUCCESS assert proves the callback ran before
        // SendGift returned.
        MessageCenter.SendStatus status = MessageCenter.SendStatus.FAILED;
        AppSingleton<GiftingSystem>.GetInstance().SendGift(other, "Me", GiftingSystem.GiftingMessage.Specification.SPECIFIC,
            new Payout(InventoryItemType.KEYS, 2), (in_status, in_message) => status = in_status);
        Assert.Equal(MessageCenter.SendStatus.SUCCESS, status);
        // The sender's own displayable list stays empty.
        Assert.Empty(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());

        // The copy overwrites any mailbox already in the recipient's folder.
        File.Copy(Path.Combine(m_dataDir, "Rcs", "mailbox.json"), Path.Combine(m_otherDir, "Rcs", "mailbox.json"), true);
        StartSession(m_otherDir);
        List<JSONMessage> changed = new List<JSONMessage>();
        // The handler is subscribed after the new session starts and before frames run, so it sees
        // the delivery. Single requires exactly one message to be reported.
        AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged += changed.AddRange;
        EngineLoop.RunFrames(2, 0.02f);
        Assert.Single(changed);

        List<JSONMessage> gifts = AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages();
        JSONMessage gift = Assert.Single(gifts);
        Assert.Equal(me, gift.MsgSenderID);
        Assert.Equal("Me", gift.SenderName);
        Assert.Equal(GiftingSystem.GiftingMessage.Kind.GIFT, Parse(gift).m_kind);
        Assert.Equal(InventoryItemType.KEYS, Parse(gift).GetPayout().GetValue().Type);
        Assert.Equal(2, Parse(gift).GetPayout().GetValue().Quantity);

        AppSingleton<MessageCenter>.GetInstance().DeleteMessage(gift.MsgID);
        Assert.Empty(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
    }

    [Fact]
    public void RequestsToOneselfStayLocalAndOnlyFreshParsedGiftsShow()
    {
        string me = StartSession(m_dataDir);
        AppSingleton<GiftingSystem>.GetInstance().SendRequest(me, GiftingSystem.GiftingMessage.Specification.GENERIC);
        JSONMessage request = Assert.Single(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
        Assert.Equal(GiftingSystem.GiftingMessage.Kind.REQUEST, Parse(request).m_kind);
        Assert.False(Parse(request).GetPayout().HasValue());
        // A request to oneself writes no mailbox file.
        Assert.False(File.Exists(Path.Combine(m_dataDir, "Rcs", "mailbox.json")));

        JSONMessage old = new JSONMessage(me, "Old", JSONMessage.MessageType.GIFTING, request.MsgContents);
        // 8 days is 8 × 86,400 = 691,200 seconds, moving the copy back past the freshness window.
        old.TimeStamp -= 8 * 24 * 60 * 60;
        JSONMessage garbled = new JSONMessage(me, "Bad", JSONMessage.MessageType.GIFTING, "not json");
        JSONMessage social = new JSONMessage(me, "Social", JSONMessage.MessageType.SOCIAL, request.MsgContents);
        // The old, unparsable and SOCIAL-typed messages are dropped. Only the fresh, parsed
        // gifting request is kept.
        List<JSONMessage> shown = AppSingleton<GiftingSystem>.GetInstance().FilterDisplayableMessages(new List<JSONMessage> { old, garbled, social, request });
        Assert.Equal(new[] { request }, shown);

        AppSingleton<MessageCenter>.GetInstance().DeleteMessage(request.MsgID);
        Assert.Empty(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
    }

    [Fact]
    public void ARequestToOneselfDeletedStaysDeletedNextSession()
    {
        string me = StartSession(m_dataDir);
        // Pulling before the request is sent means the deletion below happens in a synced mailbox.
        AppSingleton<MessageCenter>.GetInstance().Pull(() => { });
        AppSingleton<GiftingSystem>.GetInstance().SendRequest(me, GiftingSystem.GiftingMessage.Specification.GENERIC);
        JSONMessage request = Assert.Single(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
        AppSingleton<MessageCenter>.GetInstance().DeleteMessage(request.MsgID);

        StartSession(m_dataDir);
        // After a new session on the same folder, the pull does not bring the deleted request
        // back.
        AppSingleton<MessageCenter>.GetInstance().Pull(() => { });
        Assert.Empty(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
    }

    [Fact]
    public void AnEnergyRequestToAFriendWaitsOutTheDaysCooldown()
    {
        GeneralEconomyMetadata.Load();
        StartSession(m_dataDir);
        Create("FriendsStorageSystem", typeof(FriendsStorageSystem));
        FriendsStorageSystem friends = AppSingleton<FriendsStorageSystem>.GetInstance();
        friends.AddNewEnergyRequestTimer("friend");
        // The wait is the friend's timer end minus the current server time.
        long wait = friends.GetTimerEndTime("friend") - AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
        // The allowed range is 86,398 to 86,400 seconds, which leaves up to 2 s between setting
        // the timer and reading the clock.
        Assert.InRange(wait, 24 * 3600 - 2, 24 * 3600);
    }
}
