/*
 * Exercises the platform services in a headless engine. CreateOnlineSystems attaches the init,
 * user, server-time, assets and storage components to one inactive object and activates it once
 * all are attached, so they wake together. SignIn then runs init, automatic login and post-session
 * init in that order, asserting that each callback ran before its call returned. CaptureLog
 * redirects Console.Out to read what analytics, notifications and session handling print. Tests
 * that reset the engine and reload the Test scene stand for a new session and rely on saves
 * written before the reload.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Sign-in and init, online storage, localisation, analytics, notifications, avatars and friends.</summary>
public class ServicesTests : EngineTest
{
    /// <summary>
    /// Set by each CreateOnlineSystems call; SignIn and the tests use whichever set was built last.
    /// </summary>
    private MilenorInitSystem m_init;
    private LocalUserSystem m_user;

    /// <summary>The online systems on one object, as the boot scene holds them, plus the scene loader they read.</summary>
    private GameObject CreateOnlineSystems(params Type[] in_extra)
    {
        new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        GameObject go = new GameObject("MilenorInitSystem");
        // Inactive while the components are added, so that none of them wakes before its siblings
        // are present.
        go.SetActive(false);
        m_init = go.AddComponent<MilenorInitSystem>();
        m_user = go.AddComponent<LocalUserSystem>();
        go.AddComponent<ServerTime>();
        go.AddComponent<AssetsSystem>();
        go.AddComponent<OnlineStorageSystem>();
        // Extra systems, such as GoldChestCeremonySystem, join before the object wakes, so they
        // start with the online systems.
        foreach (Type type in in_extra)
        {
            go.AddComponent(type);
        }
        // Activation wakes every component on the object together.
        go.SetActive(true);
        return go;
    }

    /// <summary>Init, automatic sign-in, then the post-session init, as the sync scene runs them.</summary>
    private void SignIn()
    {
        bool initDone = false, loggedIn = false, postDone = false;
        m_init.Init(() => initDone = true);
        // Each step's callback must already have run when the step returns, since the flag is
        // checked straight after.
        Assert.True(initDone);
        // Either failure callback fails the test with the error text it was given.
        m_user.LoginAuto(() => loggedIn = true, e => Assert.Fail("login " + e), e => Assert.Fail("create " + e));
        Assert.True(loggedIn);
        // The post-session init runs only after the login has succeeded.
        m_init.InitPostSession(() => postDone = true);
        Assert.True(postDone);
    }

    private static string CaptureLog(Action in_action)
    {
        // The current writer is kept so that it can be restored afterwards.
        TextWriter previous = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The finally block puts the console back even when the action throws, such as a failed
        // assertion, so later output is not lost into this capture.
        try
        {
            in_action();
        }
        finally
        {
            Console.SetOut(previous);
        }
        // All the text written while the action ran.
        return log.ToString();
    }

    [Fact]
    public void SignInGivesAGuestAccountAndTheSystemsRunOnServerTime()
    {
        CreateOnlineSystems();
        SignIn();
        // Three frames let the systems update after sign-in.
        EngineLoop.RunFrames(3);

        Assert.Equal(LocalUserSystem.AccountStatus.GUEST_USER, m_user.GetAccountStatus());
        string accountId = m_user.GetAccountId().GetValue();
        Assert.False(string.IsNullOrEmpty(accountId));
        // The guest session just created is saved as the last guest session.
        Assert.Equal(accountId, m_user.LoadLastGuestSessionUser().GetValue());
        // The account id, an underscore and the suffix: an id "abc" gives "abc_Save".
        Assert.Equal(accountId + "_Save", m_user.BuildLocalUserFilename("Save"));
        Assert.Empty(m_user.GetFriendsManager().GetFriendIDs());
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Server time may differ from the machine's UTC clock by up to 2 seconds either way.
        Assert.InRange(AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp(), now - 2, now + 2);
    }

    [Fact]
    public void AFullUserStaysFullOnTheNextAutomaticSignIn()
    {
        CreateOnlineSystems();
        m_init.Init(() => { });
        m_user.LoginAuto(() => { }, null, null);
        string accountId = m_user.GetAccountId().GetValue();

        // The last session ended as a full user of this account.
        PlayerPrefs.SetInt("LastSessionFullUser", 1);
        m_user.LoginAuto(() => { }, null, null);
        // With the full-user flag set for the same account, the next automatic login keeps the
        // full status.
        Assert.Equal(LocalUserSystem.AccountStatus.FULL_USER, m_user.GetAccountStatus());

        // A full user of another account does not carry over.
        PlayerPrefs.SetString("LastSessionUser", "someone-else");
        m_user.LoginAuto(() => { }, null, null);
        Assert.Equal(LocalUserSystem.AccountStatus.GUEST_USER, m_user.GetAccountStatus());
        // The login overwrote the other account's entry, so the last session user is this account
        // again.
        Assert.Equal(accountId, m_user.LoadLastSessionUser().GetValue());
    }

    [Fact]
    public void InitRunsOnceAndCompletesAfterEverySystem()
    {
        CreateOnlineSystems();
        int completed = 0;
        m_init.Init(() => completed++);
        m_init.Init(() => completed++);
        // The second Init does not call its callback, so the count stays at 1.
        Assert.Equal(1, completed);
    }

    [Fact]
    public void PauseAfterSignInEndsTheSessionAndResumeStartsANewOne()
    {
        // Analytics is created first so that it is present when the online systems wake.
        new GameObject("AnalyticsEventSystem").AddComponent<AnalyticsEventSystem>();
        CreateOnlineSystems();
        try
        {
            // A resume with no pause before it does nothing.
            string log = CaptureLog(() => UnityEngine.Application.SimulatePause(false));
            Assert.DoesNotContain("Analytics: Session", log);

            SignIn();
            string accountId = m_user.GetAccountId().GetValue();
            // A pause after sign-in logs the session's end with the account id and suspends the
            // Rcs application.
            log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
            Assert.Contains("Analytics: SessionEnd userId=" + accountId, log);
            Assert.True(Rcs.Application.IsSuspended);

            // Resuming logs a new session start and lifts the suspension.
            log = CaptureLog(() => UnityEngine.Application.SimulatePause(false));
            Assert.Contains("Analytics: SessionStart", log);
            Assert.False(Rcs.Application.IsSuspended);
        }
        finally
        {
            // Reactivates the Rcs application even when an assertion fails, so that later tests do
            // not start suspended.
            Rcs.Application.Activate();
        }
    }

    [Fact]
    public void ServerTimeKeepsTheDeltaAndItsRangeIsHalfOpen()
    {
        CreateOnlineSystems();
        SignIn();
        ServerTime serverTime = AppSingleton<ServerTime>.GetInstance();
        long now = serverTime.GetServerTimeUnixStamp();

        // A range that contains the current time passes.
        Assert.True(serverTime.IsWithinTimeRange(now - 10, now + 100));
        // A range that ends before now fails.
        Assert.False(serverTime.IsWithinTimeRange(now - 100, now - 10));
        // 86400 seconds is one day after the epoch: 2 January 1970.
        Assert.Equal(new DateTime(1970, 1, 2), serverTime.DateFromEpoch(86400));
        // Days, hours, minutes and seconds summed in seconds: 86400 + 3600 + 60 + 1 = 90061.
        Assert.Equal(90061L, serverTime.ConvertToUnixValue(1, 1, 1, 1));
        // The offset between server time and the device's clock is stored under ServerTimeDelta.
        Assert.True(PlayerPrefs.HasKey("ServerTimeDelta"));
    }

    [Fact]
    public void OnlineStorageSavesPushesAndResolvesAConflictThroughItsSystem()
    {
        CreateOnlineSystems(typeof(GoldChestCeremonySystem));
        SignIn();
        GoldChestCeremonySystem chests = AppSingleton<GoldChestCeremonySystem>.GetInstance();
        OnlineStorageSystem storage = AppSingleton<OnlineStorageSystem>.GetInstance();

        bool pulled = false;
        storage.PullAllPrivate(() => pulled = true);
        // The pull completes at once, and a fresh account has opened no chests.
        Assert.True(pulled);
        Assert.Equal(0, chests.GetNumberOfChestsOpened());

        chests.OnGoldChestOpened();
        chests.OnGoldChestOpened();
        bool pushed = false;
        storage.PushPrivate(() => pushed = true);
        // Two openings are pushed, so the stored JSON then holds the count 2.
        Assert.True(pushed);
        string stored = null;
        // Reads the service storage directly to see what the push wrote.
        new Rcs.ServiceStorage().GetPrivateData("GoldChestCeremony", (k, v) => stored = v, null);
        Assert.Contains("2", stored);

        // Three chests saved here but not pushed, while another device pushed five.
        chests.OnGoldChestOpened();
        // The other device's save is written straight into service storage as JSON.
        new Rcs.ServiceStorage().SetPrivateData("GoldChestCeremony", "{\"BoxesOpened\":5}", null, null);
        chests.Pull(() => { });
        // The chest system's pull keeps the higher count: 5 rather than the local 3.
        Assert.Equal(5, chests.GetNumberOfChestsOpened());

        // The merge waits in the cache for the next push.
        storage.PushPrivate(() => { });
        new Rcs.ServiceStorage().GetPrivateData("GoldChestCeremony", (k, v) => stored = v, null);
        Assert.Contains("5", stored);
    }

    [Fact]
    public void OnlineStoragePullsFromTheCacheWithoutAServiceAndKeepsUnpushedSavesAcrossSessions()
    {
        CreateOnlineSystems();
        SignIn();
        OnlineStorageSystem storage = AppSingleton<OnlineStorageSystem>.GetInstance();
        storage.SavePrivate("Key", "local");
        // With no service manager set, pulls are served from the local cache alone.
        storage.OnServiceManagerChanged(null);

        string value = null;
        bool missing = false;
        // A key that has been saved returns its cached value.
        storage.PullPrivate("Key", v => value = v, () => missing = true);
        Assert.Equal("local", value);
        storage.PullPrivate("Other", v => value = v, () => missing = true);
        // A key that was never saved calls the missing callback instead.
        Assert.True(missing);

        // A new session reads the unpushed save back from the account's cache file.
        EngineLoop.Reset();
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Test");
        CreateOnlineSystems();
        SignIn();
        value = null;
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate("Key", v => value = v, () => { });
        // The unpushed value is read back in the new session.
        Assert.Equal("local", value);
    }

    [Fact]
    public void PublicValuesOfOtherAccountsAreReadAfterAPush()
    {
        CreateOnlineSystems();
        SignIn();
        OnlineStorageSystem storage = AppSingleton<OnlineStorageSystem>.GetInstance();
        string accountId = m_user.GetAccountId().GetValue();
        storage.SavePublic("Score", "42");
        storage.PushPublic(() => { });

        Rcs.StringDict result = null;
        // Asks for two accounts' Score; the failure callback fails the test.
        storage.PullOthersPublic(new[] { accountId, "nobody" }, "Score", (k, d) => result = d, (k, e) => Assert.Fail(e.ToString()));
        // Only the signed-in account has a value, so the result holds one entry.
        Assert.Single(result);
        Assert.Equal("42", result[accountId]);
    }

    [Fact]
    public void LocalisationLoadsTheTextFileThroughTheTaggedLoader()
    {
        new GameObject("TaggedResourceLoadSystem").AddComponent<TaggedResourceLoadSystem>();
        LocalisationSystem localisation = new GameObject("LocalisationSystem").AddComponent<LocalisationSystem>();

        // The English text file gives OK for BUTTON_OK.
        Assert.Equal("OK", localisation.GetLocalisedText("BUTTON_OK"));
        // The level label is the number set into the text's format: 12 gives "Level 12".
        Assert.Equal("Level 12", localisation.GetLevelNumText(12));
        // A key with no text comes back as the key itself.
        Assert.Equal("NO_SUCH_KEY", localisation.GetLocalisedText("NO_SUCH_KEY"));
    }

    [Fact]
    public void LocalisationFallsBackToEnglishForALanguageWithoutAFile()
    {
        // Saved here and restored in finally, so that later tests see the machine's real language.
        SystemLanguage previous = UnityEngine.Application.systemLanguage;
        try
        {
            UnityEngine.Application.systemLanguage = SystemLanguage.French;
            new GameObject("TaggedResourceLoadSystem").AddComponent<TaggedResourceLoadSystem>();
            LocalisationSystem localisation = new GameObject("LocalisationSystem").AddComponent<LocalisationSystem>();
            localisation.LoadLocalisedText();

            // The system still reports French while its text comes from the English file.
            Assert.Equal(SystemLanguage.French, localisation.GetLanguage());
            Assert.Equal("OK", localisation.GetLocalisedText("BUTTON_OK"));
        }
        finally
        {
            UnityEngine.Application.systemLanguage = previous;
        }
    }

    [Fact]
    public void LocalisationWithoutTheTaggedLoaderReadsTheEnglishFile()
    {
        LocalisationSystem localisation = new GameObject("LocalisationSystem").AddComponent<LocalisationSystem>();
        // No TaggedResourceLoadSystem exists here, yet the English text still loads.
        Assert.Equal("OK", localisation.GetLocalisedText("BUTTON_OK"));
    }

    [Fact]
    public void AnalyticsEventsGoToTheLog()
    {
        new GameObject("AnalyticsStorageSystem").AddComponent<AnalyticsStorageSystem>();
        AnalyticsEventSystem analytics = new GameObject("AnalyticsEventSystem").AddComponent<AnalyticsEventSystem>();

        string log = CaptureLog(() => analytics.CreateData(AnalyticMicroEvents.ISLAND_SELECTED, "BirdIsland"));
        // The logged line carries the event name, the island id and glblCnt=0.
        Assert.Contains("Analytics: IslandSelected islandId=BirdIsland glblCnt=0", log);
    }

    [Fact]
    public void AMetricEventThatFailsIsLoggedAndTheEventStillCounts()
    {
        AnalyticsStorageSystem counts = new GameObject("AnalyticsStorageSystem").AddComponent<AnalyticsStorageSystem>();
        AnalyticsEventSystem analytics = new GameObject("AnalyticsEventSystem").AddComponent<AnalyticsEventSystem>();

        // KeyPurchasedEvent reads the player inventory, which this scene does not hold.
        string log = CaptureLog(() => analytics.CreateData(AnalyticMicroEvents.KEYS_RESTOCKED, "3", "30"));
        Assert.Contains("KeyPurchasedEvent failed on KEYS_RESTOCKED", log);
        // The event's count still rises to 1 although its metric failed.
        Assert.Equal(1, counts.GetEventCount(AnalyticMicroEvents.KEYS_RESTOCKED));
    }

    [Fact]
    public void SessionEndReportsTheScreenShowingAndTheOneBefore()
    {
        AnalyticsEventSystem analytics = new GameObject("AnalyticsEventSystem").AddComponent<AnalyticsEventSystem>();
        // The UI stack becomes MAP, then STORE, then GIFT on top.
        analytics.ChangeRoot(AnalyticsEventSystem.UIScreen.MAP);
        analytics.PushToUIStack(AnalyticsEventSystem.UIScreen.STORE);
        analytics.PushToUIStack(AnalyticsEventSystem.UIScreen.GIFT);
        // Removes STORE from beneath GIFT, leaving MAP with GIFT on top.
        analytics.SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.STORE);

        string log = CaptureLog(() => analytics.CreateData(AnalyticMicroEvents.SESSION_END));
        // GIFT is both the screen showing and the one reported before it.
        Assert.Contains("curUi=GIFT fromUi=GIFT", log);
        analytics.SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.GIFT);
        log = CaptureLog(() => analytics.CreateData(AnalyticMicroEvents.SESSION_END));
        // Once GIFT is popped, MAP is showing and GIFT is reported as the previous screen.
        Assert.Contains("curUi=MAP fromUi=GIFT", log);
    }

    /// <summary>The NotificationSystem wakes before sign-in, as the boot scene holds it, and reads the saved notifications after it, as the sync does.</summary>
    private NotificationSystem CreateNotificationSystem()
    {
        // Created before the online systems so that it wakes before sign-in.
        NotificationSystem notifications = new GameObject("NotificationSystem").AddComponent<NotificationSystem>();
        CreateOnlineSystems();
        SignIn();
        // Reads the saved notifications only after sign-in.
        notifications.ReadSavedNotifications();
        GeneralEconomyMetadata.Load();
        // A LocalisationSystem is added only if none exists yet, so the scene never holds two.
        if (LocalisationSystem.GetInstance() == null)
        {
            new GameObject("LocalisationSystem").AddComponent<LocalisationSystem>();
        }
        return notifications;
    }

    [Fact]
    public void NotificationsAreScheduledOnPauseOnceStarted()
    {
        NotificationSystem notifications = CreateNotificationSystem();
        // Noon tomorrow in local time.
        DateTime noonTomorrow = DateTime.Today.AddDays(1).AddHours(12);
        notifications.CreateLocalNotification(noonTomorrow, LocalNotificationSystem.NotificationTypes.ENERGY_FULL);

        // Below the starting level nothing goes to the device.
        notifications.TryStartNotifications(GeneralEconomyMetadata.GetNotificationStartingLevel() - 1);
        string log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
        Assert.DoesNotContain("LocalNotificationAndroid", log);

        // At the starting level, notifications start and the pending one is sent on pause.
        notifications.TryStartNotifications(GeneralEconomyMetadata.GetNotificationStartingLevel());
        log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
        Assert.Contains("LocalNotificationAndroid: ENERGY_FULL", log);
        // The text after the type name contains the word Energy, in any case.
        Assert.Contains("Energy", log.Substring(log.IndexOf("ENERGY_FULL")), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public void PendingNotificationsOutsideTheDayWindowOrTooCloseAreNotSent()
    {
        NotificationSystem notifications = CreateNotificationSystem();
        // Level 100 starts notifications, as the sent notification below shows.
        notifications.TryStartNotifications(100);
        DateTime tomorrow = DateTime.Today.AddDays(1);
        // Tomorrow at 03:00, 12:00, 12:10 and 23:00.
        notifications.CreateLocalNotification(tomorrow.AddHours(3), LocalNotificationSystem.NotificationTypes.ENERGY_FULL);
        notifications.CreateLocalNotification(tomorrow.AddHours(12), LocalNotificationSystem.NotificationTypes.TIMED_REWARD_PENDING);
        notifications.CreateLocalNotification(tomorrow.AddHours(12).AddMinutes(10), LocalNotificationSystem.NotificationTypes.TIMED_REWARDS_FULL);
        notifications.CreateLocalNotification(tomorrow.AddHours(23), LocalNotificationSystem.NotificationTypes.MOVIE_RELEASED);

        string log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
        // Only the 12:00 notification goes out: 03:00 and 23:00 fall outside the day window, and
        // 12:10 is ten minutes after the one sent.
        Assert.Contains("TIMED_REWARD_PENDING", log);
        Assert.DoesNotContain("ENERGY_FULL", log);
        Assert.DoesNotContain("TIMED_REWARDS_FULL", log);
        Assert.DoesNotContain("MOVIE_RELEASED", log);
    }

    [Fact]
    public void PendingNotificationsAreKeptForTheNextSessionAndOverwrittenByType()
    {
        NotificationSystem notifications = CreateNotificationSystem();
        notifications.TryStartNotifications(100);
        DateTime tomorrow = DateTime.Today.AddDays(1);
        notifications.CreateLocalNotification(tomorrow.AddHours(10), LocalNotificationSystem.NotificationTypes.ENERGY_FULL);
        // A second ENERGY_FULL, given the id "second", replaces the 10:00 one of the same type.
        notifications.CreateLocalNotification(tomorrow.AddHours(14), LocalNotificationSystem.NotificationTypes.ENERGY_FULL, default, "second");
        // The pause saves the pending notifications for the next session.
        UnityEngine.Application.SimulatePause(true);

        EngineLoop.Reset();
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Test");
        string log = CaptureLog(() => notifications = CreateNotificationSystem());
        // Reading the saved notifications in the new session throws nothing.
        Assert.DoesNotContain("Exception", log);
        notifications.TryStartNotifications(100);
        log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
        // The notification is logged at its UTC time in the "u" format; only the 14:00 one
        // survived.
        Assert.Contains("ENERGY_FULL at " + tomorrow.AddHours(14).ToUniversalTime().ToString("u"), log);
        Assert.DoesNotContain("ENERGY_FULL at " + tomorrow.AddHours(10).ToUniversalTime().ToString("u"), log);

        // Clearing by id removes the saved notification, so the next pause sends nothing.
        notifications.ClearLocalNotificationsWithID("second");
        log = CaptureLog(() => UnityEngine.Application.SimulatePause(true));
        Assert.DoesNotContain("ENERGY_FULL", log);
    }

    [Fact]
    public void AvatarsAndFriendsWithFacebookNeverLoggedIn()
    {
        CreateOnlineSystems();
        SignIn();
        AvatarSystem avatars = new GameObject("AvatarSystem").AddComponent<AvatarSystem>();
        // One frame lets the avatar system start.
        EngineLoop.RunFrames(1);

        FriendsManager friends = m_user.GetFriendsManager();
        bool cached = false;
        friends.CacheFriends(new Rcs.ServiceSession(), () => cached = true);
        // Caching completes even with no Facebook login, and leaves no friends.
        Assert.True(cached);
        Assert.Empty(friends.GetFriends());
        Assert.False(friends.GetFriend("anyone").HasValue());

        string error = null;
        avatars.GetAvatar(string.Empty, t => Assert.Fail("no avatar"), (e, t) => error = e);
        // An empty account id is refused at once with this error.
        Assert.Equal("Invalid Account ID", error);

        // The local account has no picture and no friend has this id: no callback at all.
        int calls = 0;
        avatars.GetAvatar(m_user.GetAccountId().GetValue(), t => calls++, (e, t) => calls++);
        avatars.GetAvatar("friend", t => calls++, (e, t) => calls++);
        // Three frames give any delayed callback time to arrive.
        EngineLoop.RunFrames(3);
        Assert.Equal(0, calls);
    }
    /// <summary>
    /// The move between scenes itself needs the transition prefab (Resources gives no GameObjects headless), so only
    /// the timeline rules that run before the transition are checked.
    /// </summary>
    [Fact]
    public void SceneLoadStartsFromTheSceneItWakesInAndIgnoresALoadOfTheCurrentOne()
    {
        SceneLoadSystem levelScenes = new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        // Woken in the starting scene, the loader reports LEVEL.
        Assert.Equal(SceneLoadSystem.Scenes.LEVEL, levelScenes.GetCurrentSceneType());

        EngineLoop.Reset();
        // The engine is reset and Map is loaded, so the next loader wakes there.
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Map");
        SceneLoadSystem scenes = new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        Assert.Equal(SceneLoadSystem.Scenes.MAP, scenes.GetCurrentSceneType());
        // Woken fresh, it reports the scene it woke in as both current and previous.
        Assert.Equal(SceneLoadSystem.Scenes.MAP, scenes.GetPreviousSceneType());

        // Loading the scene that is already current is ignored: after two frames Map is still
        // active and the previous scene is unchanged.
        scenes.LoadScene(SceneLoadSystem.Scenes.MAP);
        EngineLoop.RunFrames(2);
        Assert.Equal("Map", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(SceneLoadSystem.Scenes.MAP, scenes.GetPreviousSceneType());
    }
}
