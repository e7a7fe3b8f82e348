/*
 * Covers the timed chest. TimedRewardSystem counts chests that become ready as the clock runs,
 * caps them, pays a random prize and restarts the clock, while the panel switches between timer
 * and ready text. The tests move time by writing the last ready time into MiscellaneousStorage and
 * ticking once, rather than waiting. TimedChestTests repeats the flow on the Map scene, pressing
 * the panel as a player would.
 */
using System;
using UnityEngine;
using Xunit;

public class TimedRewardTests : MetaTest
{
    /// <summary>
    /// Each entry names a node and its components. The leading spaces mark children of
    /// TimedChestPanel, which Child relies on to find them.
    /// </summary>
    private static readonly string[] k_panel =
    {
        "TimedChestPanel UITimedRewardPanelController PunchAnimator", " Chest_Main Image UISpriteSetter", " Chest_Secondary Image UISpriteSetter",
        " TimerText TextMeshProUGUI", " AvailableText TextMeshProUGUI", " GodRay PunchAnimator",
    };

    public TimedRewardTests()
    {
        InventoryEconomyMetadata.Load();
        TimedRewardsEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("TaggedResourceLoadSystem", typeof(TaggedResourceLoadSystem));
        Create("LocalisationSystem", typeof(LocalisationSystem)).GetComponent<LocalisationSystem>().LoadLocalisedText();
        Create("MiscellaneousStorage", typeof(MiscellaneousStorage));
        // Every chest image gets the same atlas and sprite key for its sprite setter.
        foreach (UISpriteSetter chest in SceneTree.Build(k_panel, null).GetComponentsInChildren<UISpriteSetter>())
        {
            chest.m_atlasFilePath = "SharedUI/SharedUI";
            chest.m_spriteKey = "BoxGoldenSmall";
        }
    }

    private static MiscellaneousStorage Storage()
    {
        return AppSingleton<MiscellaneousStorage>.GetInstance();
    }

    private static GameObject Child(string in_name)
    {
        return GameObject.Find("TimedChestPanel").transform.Find(in_name).gameObject;
    }

    /// <summary>
    /// The system is created only after the panel and storage exist. One tick runs before it is
    /// returned, so it has updated once.
    /// </summary>
    private static TimedRewardSystem StartSystem()
    {
        Create("TimedRewardSystem", typeof(TimedRewardSystem));
        EngineLoop.Tick(0.02f);
        return SceneSingleton<TimedRewardSystem>.GetInstance();
    }

    [Fact]
    public void AChestIsReadyAfterItsRechargeTimePaysOutAndTheClockRunsOn()
    {
        TimedRewardSystem system = StartSystem();
        Assert.False(system.TryGetReward().HasValue());
        Assert.True(Child("TimerText").activeSelf);
        Assert.False(Child("AvailableText").activeSelf);

        // A recharge's time (four hours) has gone by since the clock started.
        Storage().SetLastChestReadyTime(DateTime.UtcNow.AddSeconds(-14401));
        // One tick lets the system see the time. 14401 seconds is one 14400-second recharge plus a
        // second, so exactly one chest is pending.
        EngineLoop.Tick(0.02f);
        Assert.Equal(1, Storage().GetPendingTimedRewardChests());
        Assert.True(Child("AvailableText").activeSelf);
        Assert.False(Child("TimerText").activeSelf);
        Payout payout = system.TryGetReward().GetValue();
        // The prize is either 5 to 10 premium currency or a single Aim Line, whichever the random
        // roll picks.
        Assert.True(payout.Type == InventoryItemType.PREMIUM_CURRENCY ? payout.Quantity >= 5 && payout.Quantity <= 10
            : payout.Type == InventoryItemType.POWERUP_AIMLINE && payout.Quantity == 1);

        // Collecting takes the pending chest, and the timer text returns on the next tick.
        system.OnCollect();
        Assert.Equal(0, Storage().GetPendingTimedRewardChests());
        Assert.False(system.TryGetReward().HasValue());
        EngineLoop.Tick(0.02f);
        Assert.True(Child("TimerText").activeSelf);
    }

    [Fact]
    public void ChestsStopAtTheMaximumAndOnlyCollectingFromFullRestartsTheClock()
    {
        TimedRewardSystem system = StartSystem();
        // Three recharges' time plus a second has passed, yet only 2 chests are counted: the count
        // stops at that maximum.
        Storage().SetLastChestReadyTime(DateTime.UtcNow.AddSeconds(-3 * 14400 - 1));
        EngineLoop.Tick(0.02f);
        Assert.Equal(2, Storage().GetPendingTimedRewardChests());
        Assert.True(Child("Chest_Secondary").activeSelf);

        // With the ready time pushed to 100 seconds ago, collecting from a full count resets it to
        // about now, as the under-50-seconds check shows.
        Storage().SetLastChestReadyTime(DateTime.UtcNow.AddSeconds(-100));
        system.OnCollect();
        Assert.True((DateTime.UtcNow - Storage().GetLastChestReadyTime().GetValue()).TotalSeconds < 50);

        // Collecting the last chest, no longer from full, leaves the 100-second-old ready time as
        // it is, so the check reads at least 100.
        Storage().SetLastChestReadyTime(DateTime.UtcNow.AddSeconds(-100));
        system.OnCollect();
        Assert.Equal(0, Storage().GetPendingTimedRewardChests());
        Assert.True((DateTime.UtcNow - Storage().GetLastChestReadyTime().GetValue()).TotalSeconds >= 100);
    }
}

/// <summary>The Map's timed chest as the start builds it: pressed early it punches; once its time has passed it is saved ready and opens, and its prize is counted once.</summary>
public class TimedChestTests : MapSceneTest
{
    [Fact]
    public void TheChestPunchesWhenPressedEarlyAndOpensOnceItsTimeHasPassed()
    {
        Transform chest = GameObject.Find("TimedChestPanel").transform;
        // Pressed while nothing is pending, the panel's punch scales it past 1.05 within three
        // frames, and no chest is added.
        Press("TimedChestPanel");
        EngineLoop.RunFrames(3);
        Assert.True(chest.localScale.x > 1.05f);
        Assert.Equal(0, AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests());

        // The player comes back four hours after the chest's clock started.
        AppSingleton<MiscellaneousStorage>.GetInstance().SetLastChestReadyTime(DateTime.UtcNow.AddSeconds(-14401));
        EngineLoop.RunFrames(2);
        // Two frames let the Map's panel pick up the ready chest: the god ray grows and the ready
        // text replaces the timer.
        Assert.Equal(1, AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests());
        Assert.True(chest.Find("GodRay").localScale.x > 1.0f);
        Assert.Equal("Free chest!", chest.Find("AvailableText").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(chest.Find("TimerText").gameObject.activeSelf);

        EngineLoop.RunFrames(30);
        // With this seed the chest's prize is one Aim Line, counted once: the power-up's award ceremony adds it.
        UnityEngine.Random.seed = 2;
        // The Aim Line count is read before the press, so the final check measures only this prize
        // and expects exactly one more.
        int aimLines = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.POWERUP_AIMLINE);
        Press("TimedChestPanel");
        Assert.Equal(0, AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests());
        // Up to 300 frames are allowed for the prize popup to close, and the timer shows again
        // once it has.
        Assert.True(EngineLoop.RunUntil(() => !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying(), 300));
        Assert.True(chest.Find("TimerText").gameObject.activeSelf);
        // The 90 frames give the award ceremony time to add the Aim Line before the count is read.
        EngineLoop.RunFrames(90);
        Assert.Equal(aimLines + 1, AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.POWERUP_AIMLINE));
    }
}
