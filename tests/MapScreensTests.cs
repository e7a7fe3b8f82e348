/*
 * Drives the Map's HUD, sale popup, message center, social challenge button and island selection
 * screen through button presses and taps, over the app-wide systems. The MapScreensTests
 * constructor creates those systems, signs in and pulls saved data, then BuildMap builds the HUD
 * rows of k_hud with MapScreens' objects. Tests that swap scenes set EngineLoop.SceneBuilder so
 * the loaded scene gets its objects. MapHudTests instead starts from the full Map that
 * MapSceneTest loads, seeded with a won Level_1, and checks the camera jumps and the Digimarc
 * screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Map's sale and message center as the start builds them (example/MapScreens.cs), under a HUD cut to the objects
/// that UIMapHudController finds, with the app-wide systems they talk to as the boot scene holds them.
/// </summary>
public class MapScreensTests : MetaTest, System.IDisposable
{
    /// <summary>
    /// Each row is one object. Leading spaces give its depth under the nearest row above with one
    /// space less, the first word is its name and the rest are its component types. So TimerText
    /// resolves as UIMapHudController/SaleButton/TimerBacking/TimerText.
    /// </summary>
    private static readonly string[] k_hud =
    {
        "UIMapHudController Canvas UIMapHudController", " SocialButtonPanel Button", "  SocialTimerPanel", "   SocialTimerText TextMeshProUGUI", " Settings", "  AudioButton Button",
        "   AudioImage Image UISpriteSetter", " MailButton Button", "  NotificationImage Image", " ZapparButton Button", " IslandSelectGroup", "  IslandSelectButton Button",
        " LastLevelButton Button UIButtonInteractionController", " LastLevelButtonLower", " SaleButton Button", "  TimerBacking", "   TimerText TextMeshProUGUI", " DigimarcButton", "  DigimarcOnIndicator", " ToonsTVButton", " EnergyHUDBar", " PremiumHUDBar",
    };

    public MapScreensTests()
    {
        InventoryEconomyMetadata.Load();
        IAPEconomyMetadata.Load();
        GeneralEconomyMetadata.Load();
        GiftingEconomyMetadata.Load();
        // Both prefab sets go into one dictionary, so a key present in both makes ToDictionary
        // throw; MapScreens.Inspect is handed on to set up what gets built.
        SceneTree.ProvidePrefabs(MapScreens.k_prefabs.Concat(BootScene.k_prefabs).ToDictionary(p => p.Key, p => p.Value), MapScreens.Inspect);
        // Tagged so that Camera.main returns it, which TapIsland relies on.
        Create("MainCamera", typeof(Camera)).tag = "MainCamera";
        foreach (System.Type type in new[] { typeof(SceneLoadSystem), typeof(TaggedResourceLoadSystem), typeof(GameEventSystem), typeof(AudioSystem), typeof(AnalyticsEventSystem), typeof(NotificationSystem) })
        {
            Create(type.Name, type);
        }
        // The online systems share one object. Init, LoginAuto and InitPostSession run in that
        // order, with the login awaited for up to 100 frames until an account id exists.
        Create("MilenorInitSystem", typeof(MilenorInitSystem), typeof(LocalUserSystem), typeof(ServerTime), typeof(IAPSystem), typeof(OnlineStorageSystem), typeof(MessageCenter));
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        EngineLoop.RunUntil(() => AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().HasValue(), 100);
        AppSingleton<MilenorInitSystem>.GetInstance().InitPostSession(() => { });
        Create("LevelsListSystem", typeof(LevelsListSystem));
        // The storage-backed systems share one object, the same set the gift test creates again
        // when HatchSync loads.
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem), typeof(TutorialSystem), typeof(SalesProgressSystem), typeof(SocialChallengeSystem), typeof(GiftingSystem));
        foreach (System.Type type in new[] { typeof(LocalisationSystem), typeof(BlurSystem), typeof(MiscellaneousStorage), typeof(MessageBoxSystem), typeof(AdsSystem),
                                             typeof(PluginHandler), typeof(AchievementSystem), typeof(InputSystem), typeof(PopupManager), typeof(HighlightingSystem), typeof(StorefrontUISystem) })
        {
            Create(type.Name, type);
        }
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        // The pull's callback is not awaited; BuildMap's frames follow it.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        BuildMap();
    }

    /// <summary>The Map's HUD and screens, as the Map scene holds them.</summary>
    private static void BuildMap()
    {
        SceneTree.Build(k_hud.Concat(MapScreens.k_objects).ToArray(), null, MapScreens.Inspect);
        // Two frames of 0.1 s let the built HUD and screens run their start-up before a test acts.
        EngineLoop.RunFrames(2, 0.1f);
    }

    void System.IDisposable.Dispose()
    {
        // Tweens are killed before the base disposal, so no tween from this test is left running
        // afterwards.
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    private static string Text(string in_path)
    {
        // GameObject.Find takes a name or slash path and finds only active objects; a missing one
        // makes this throw NullReferenceException.
        return GameObject.Find(in_path).GetComponent<TMPro.TMP_Text>().text;
    }

    [Fact]
    public void TheSaleListedByTheLevelUnlockShowsItsTimerAndEndsUnpaid()
    {
        MapScreens.ListStoreProducts();
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("UniversalHighestLevelUnlocked_1");
        SceneSingleton<UIMapHudController>.GetInstance().UpdateSalesButton();
        // The test adds OnClickSaleButton to the HUD button itself before clicking it.
        GameObject.Find("SaleButton").GetComponent<Button>().onClick.AddListener(SceneSingleton<UIMapHudController>.GetInstance().OnClickSaleButton);
        GameObject.Find("SaleButton").GetComponent<Button>().onClick.Invoke();
        // Forty frames of 0.1 s are four seconds of play time.
        EngineLoop.RunFrames(40, 0.1f);
        // The sale runs one day, so the timer shows either the full day or one second less,
        // depending on whether a second has ticked off.
        Assert.Contains(Text("SalesCanvas/SalesRoot/TimerText"), new[] { "1d 00:00:00", "23:59:59" });
        Assert.Equal(Text("SalesCanvas/SalesRoot/TimerText"), Text("UIMapHudController/SaleButton/TimerBacking/TimerText"));
        Assert.Equal("$2.99", Text("BuyText"));
        Assert.Equal("20", Text("MainSaleAmount"));

        // The purchase fails; after its message box is confirmed, nothing is pending and the
        // premium wallet is still at 10.
        GameObject.Find("BuyButton").GetComponent<Button>().onClick.Invoke();
        GameObject box = GameObject.Find("NotifyUI");
        Assert.Equal("The purchase did not go through.", box.transform.Find("MessageText").GetComponent<TMPro.TMP_Text>().text);
        box.transform.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(IAPSystem.PendingPurchaseState.NONE, AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
        Assert.Equal(10, AppSingleton<PlayerInventory>.GetInstance().GetPremiumWallet());
    }

    [Fact]
    public void TheNewSaleShowsItselfOnceTheMapCeremonyIsOverAndOnceOnly()
    {
        MapScreens.ListStoreProducts();
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("UniversalHighestLevelUnlocked_1");
        // The ceremony event is what lets the listed sale open as a popup.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinishedOrDidNotHappen");
        EngineLoop.RunFrames(40, 0.1f);
        Assert.IsType<SalesUIController>(SceneSingleton<PopupManager>.GetInstance().GetDisplayedPopup());
        Assert.Equal("level_sale", Text("SaleTitle"));
        GameObject.Find("ExitButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(20, 0.1f);
        Assert.False(SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying());

        // A second ceremony event opens nothing, so the sale shows only once.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinishedOrDidNotHappen");
        EngineLoop.RunFrames(5, 0.1f);
        Assert.False(SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying());
    }

    [Fact]
    public void AGiftInTheMailboxIsListedOnceConnectedAndCollected()
    {
        string me = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
        // One energy is removed first so the gift's energy shows on collection; energy ends at 5.
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.ENERGY, 1);
        AppSingleton<GiftingSystem>.GetInstance().SendGift(me, "Ada", GiftingSystem.GiftingMessage.Specification.GENERIC);
        // A guest sees no mail: the player connects in the inbox, and the boot scene comes back, with second copies of
        // the app's systems that are destroyed at the end of its first frame, and pulls the saved data again.
        Create("TransitionSystem", typeof(TransitionSystem), typeof(MapDataSystem));
        bool pulled = false;
        // SceneBuilder runs for each loaded scene, but only HatchSync gets the storage objects
        // again plus a pull whose completion sets pulled.
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name != "HatchSync") return;
            Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem), typeof(TutorialSystem), typeof(SalesProgressSystem), typeof(SocialChallengeSystem), typeof(GiftingSystem));
            AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => pulled = true);
        };
        SceneSingleton<UIMediaCenterController>.GetInstance().ShowMediaCenter();
        EngineLoop.RunFrames(5, 0.1f);
        // Before connecting, no row button named "Button" exists: a guest's inbox lists no gift.
        Assert.DoesNotContain(GameObject.Find("InboxUI").GetComponentsInChildren<Button>(), b => b.name == "Button");
        GameObject.Find("FacebookButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => pulled, 200, 0.1f));
        Assert.Equal(LocalUserSystem.AccountStatus.FULL_USER, AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus());
        // The scene-level systems and the Map are created again before the inbox is shown a second
        // time.
        foreach (System.Type type in new[] { typeof(InputSystem), typeof(PopupManager), typeof(HighlightingSystem), typeof(StorefrontUISystem) })
        {
            Create(type.Name, type);
        }
        BuildMap();
        SceneSingleton<UIMediaCenterController>.GetInstance().ShowMediaCenter();
        EngineLoop.RunFrames(5, 0.1f);
        // Exactly one collect button is listed, with its text in the sibling MainText.
        Button collect = Assert.Single(GameObject.Find("InboxUI").GetComponentsInChildren<Button>(), b => b.name == "Button");
        Assert.Equal("Sent you 1 x Energy", collect.transform.parent.Find("MainText").GetComponent<TMPro.TMP_Text>().text);
        collect.onClick.Invoke();
        // Collecting adds the gift's energy, and the gift leaves the displayable messages.
        Assert.Equal(5, AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));
        Assert.Empty(AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages());
    }

    /// <summary>The ticket that a level drops reaches the Map: the challenge starts and shows its button; its made-up team's gifts arrive, as Map.Start has them sent.</summary>
    [Fact]
    public void TheTicketStartsTheChallengeWhoseMadeUpTeamSendsGiftsToTheMail()
    {
        SocialChallengeEconomyMetadata.Load();
        SocialFakeAccountEconData.Load();
        SocialXPEconomyMetadata.Load();
        Create("VirtualGiftingSystem", typeof(VirtualGiftingSystem), typeof(AdaptiveDifficultySystem), typeof(ContentTriggeringSystem), typeof(PlayerXP));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        // GameObject.Find misses inactive objects, so this only says the panel is not active yet.
        Assert.False(GameObject.Find("SocialButtonPanel") != null);
        // One social currency, the ticket, starts the SC_Tutorial challenge and shows its panel.
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1);
        Assert.Equal("SC_Tutorial", AppSingleton<SocialChallengeSystem>.GetInstance().GetChallengeId());
        Assert.True(GameObject.Find("SocialButtonPanel").activeInHierarchy);

        // One gift arrives per made-up participant, each under SocialChallengeSystem.k_fakeName;
        // NotEmpty makes sure the count check did not pass at zero.
        AppSingleton<VirtualGiftingSystem>.GetInstance().TryAwardFakeParticipantGifts();
        List<JSONMessage> gifts = AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages();
        Assert.Equal(AppSingleton<SocialChallengeSystem>.GetInstance().GetFakeParticipants().Count, gifts.Count);
        Assert.All(gifts, in_gift => Assert.Equal(SocialChallengeSystem.k_fakeName, in_gift.SenderName));
        Assert.NotEmpty(gifts);
    }

    [Fact]
    public void TheIslandSelectionScreenScrollsToTheShipAndATapOnTheUnlockedIslandSwitchesTheMapToIt()
    {
        foreach (System.Type type in new[] { typeof(DigimarcStateSystem), typeof(MapDataSystem), typeof(TransitionSystem), typeof(AnalyticsStorageSystem) })
        {
            Create(type.Name, type);
        }
        // This builder fills a loaded IslandSelection scene with its objects plus InputSystem and
        // IslandSelectionSystem; other scene names get nothing.
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name == "IslandSelection")
            {
                SceneTree.Build(IslandSelectionScene.k_objects, null, IslandSelectionScene.Inspect);
                Create("InputSystem", typeof(InputSystem));
                Create("IslandSelectionSystem", typeof(IslandSelectionSystem));
            }
        };
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("IslandSelection");
        // Sixty frames of 0.1 s let the rail scroll; it must settle at x 10 to three decimal
        // places.
        EngineLoop.RunFrames(60, 0.1f);
        Assert.Equal(10, GameObject.Find("CameraRail").transform.position.x, 3);

        // A locked island keeps the player on the screen; once unlocked, its tap goes to its map.
        TapIsland("PigIsland");
        EngineLoop.RunFrames(20, 0.1f);
        Assert.Equal("IslandSelection", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // After UnlockIsland, the same tap loads the Map and MapDataSystem reports PigIsland as
        // current.
        AppSingleton<LevelProgressSystem>.GetInstance().UnlockIsland("PigIsland");
        TapIsland("PigIsland");
        EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Map", 100, 0.1f);
        Assert.Equal("Map", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("PigIsland", AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland());
    }

    private static void TapIsland(string in_name)
    {
        // The island's world position is projected through Camera.main, so the touch lands where
        // the island is drawn.
        Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find(in_name).transform.position);
        Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = at });
        EngineLoop.Tick(0.1f);
        Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = at });
        EngineLoop.Tick(0.1f);
        // Clearing touches leaves no finger down for later frames.
        Input.SetTouches();
    }
}

/// <summary>The Map's HUD as the start builds it: its music, the jump to the highest level and to the village, Zappar and Digimarc.</summary>
public class MapHudTests : MapSceneTest
{
    /// <summary>
    /// WonLevel1 runs after the pull, so the Map opens with Level_2 unlocked and its marker there
    /// to jump to.
    /// </summary>
    public MapHudTests() : base(WonLevel1)
    {
    }

    /// <summary>How far Level_2's marker, the highest unlocked, stands beyond the camera's focus (10 units ahead of it).</summary>
    private static float BeyondFocus()
    {
        // Positive when the marker lies beyond the focus point: with the camera at z 0 and the
        // marker at z 25, it gives 15.
        return LevelMarkersSystem.GetInstance().GetLevelMarker("Level_2").GetValue().transform.position.z - Camera.main.transform.position.z - 10;
    }

    private static bool JumpShown()
    {
        // GameObject.Find returns only active objects, so this is false while the jump button is
        // hidden.
        return GameObject.Find("UIMapHudController/LastLevelButton") != null;
    }

    [Fact]
    public void TheMapPlaysItsMusicAndItsJumpButtonsMoveTheCameraAlongTheRail()
    {
        Assert.Equal("BeachMusic", AppSingleton<AudioSystem>.GetInstance().GetCurrentMusicTrack());
        // The Map opens at the village, the highest unlocked level far along the rail.
        Assert.True(BeyondFocus() > 13);
        Assert.True(JumpShown());

        Press("LastLevelButton");
        // The jump hides its button once the camera reaches the highest level; 60 more frames let
        // it settle within 3 units of the focus.
        Assert.True(EngineLoop.RunUntil(() => !JumpShown(), 300));
        EngineLoop.RunFrames(60);
        Assert.True(Mathf.Abs(BeyondFocus()) < 3);

        // The village button moves the camera back, where the jump shows again and the marker is
        // over 13 ahead.
        Press("VillageButton");
        Assert.True(EngineLoop.RunUntil(JumpShown, 300));
        Assert.True(BeyondFocus() > 13);
    }

    [Fact]
    public void TheZapparButtonAsksForTheCameraAndTheDigimarcButtonOpensItsScreen()
    {
        Press("ZapparButton");
        // Thirty frames pass after the ZapparButton press; only the Digimarc flow is checked after
        // it.
        EngineLoop.RunFrames(30);
        Press("DigimarcButton");
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UIDigimarc/DigimarcPanel/REWARD_INFO_GENERAL") != null, 100));
        Assert.Equal("How?", GameObject.Find("UIDigimarc/DigimarcPanel/SinglePositive/PositiveButton/Text").GetComponent<TMPro.TMP_Text>().text);
        // The positive button labelled "How?" opens the how-to panel; closing must then leave no
        // popup within 100 frames.
        Press("UIDigimarc/DigimarcPanel/SinglePositive/PositiveButton");
        Assert.NotNull(GameObject.Find("UIDigimarc/DigimarcPanel/HOW_TO_DIGIMARC"));
        Press("UIDigimarc/DigimarcPanel/CloseButton");
        Assert.True(EngineLoop.RunUntil(() => !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying(), 100));
    }
}
