/*
 * Tests PopupManager's queue with real popups and with Probe popups that log each call made on
 * them. The constructor creates the systems the manager uses and then the manager itself. Dispose
 * releases held keys and kills tweens before the base cleanup. Push queues a popup by priority, to
 * be shown on a later tick, while PushImmediate stacks a popup on the displayed one at once.
 * PressBack holds Escape for one tick. The logs pin the exact order of show, focus, unfocus and
 * dismiss calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The Map scene's popup manager: its queue, priorities, stacking and the back button.</summary>
public class PopupQueueTests : MetaTest, System.IDisposable
{
    /// <summary>A popup that records what the manager tells it.</summary>
    private class Probe : IPopup
    {
        public readonly string m_name;
        public readonly List<string> m_log;
        /// <summary>
        /// AllowShow, AllowDismissal and HandleBackButtonPress return these three flags, so a test
        /// sets a Probe's answers in its initialiser.
        /// </summary>
        public bool m_allowShow = true;
        public bool m_allowDismissal = true;
        public bool m_handlesBack;

        public Probe(string in_name, List<string> in_log)
        {
            m_name = in_name;
            m_log = in_log;
        }

        public void OnShow() { m_log.Add(m_name + " shown"); }
        public void OnGainFocus() { m_log.Add(m_name + " focus"); }
        public void OnLoseFocus() { m_log.Add(m_name + " unfocus"); }
        public bool AllowDismissal() { return m_allowDismissal; }
        public bool AllowShow() { return m_allowShow; }
        public void OnDismiss() { m_log.Add(m_name + " dismissed"); }
        public bool HandleBackButtonPress() { return m_handlesBack; }
    }

    /// <summary>
    /// Shared by every Probe in a test, so the log interleaves their calls in the order they
    /// happen.
    /// </summary>
    private readonly List<string> m_log = new List<string>();
    private readonly PopupManager m_popups;

    public PopupQueueTests()
    {
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("BlurSystem", typeof(BlurSystem));
        Create("MiscellaneousStorage", typeof(MiscellaneousStorage));
        Create("InputSystem", typeof(InputSystem));
        m_popups = Create("PopupManager", typeof(PopupManager)).GetComponent<PopupManager>();
    }

    void System.IDisposable.Dispose()
    {
        // Releases any keys a failing test left down before the base cleanup runs.
        Input.SetKeysDown();
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    private static void PressBack()
    {
        // Escape is held for exactly one 0.1 s tick and then released, so the manager sees a
        // single press.
        Input.SetKeysDown(KeyCode.Escape);
        EngineLoop.Tick(0.1f);
        Input.SetKeysDown();
    }

    [Fact]
    public void QueuedPopupsShowOneAtATimeByPriorityAndTheBackButtonClosesTheTopOne()
    {
        SceneTree.Build(new[] { "CreditsScreenManager CreditsScreenManager" }, null);
        SceneTree.Build(new[] { "UIRateTheAppController UIRateTheAppController", " Canvas BlurImageController",
                                "  Blur RawImage", "  Panel" }, null);
        CreditsScreenManager credits = SceneSingleton<CreditsScreenManager>.GetInstance();
        UIRateTheAppController rateApp = SceneSingleton<UIRateTheAppController>.GetInstance();

        // Credits are pushed first, yet the rate-app popup is displayed first, and the credits
        // object stays inactive until that popup closes.
        m_popups.Push(credits, PopupManager.Priority.LOW);
        rateApp.Activate(null, null);
        EngineLoop.RunFrames(2, 0.1f);

        Assert.Same(rateApp, m_popups.GetDisplayedPopup());
        Assert.False(credits.gameObject.activeSelf);

        rateApp.OnClosePressed();
        EngineLoop.RunFrames(2, 0.1f);
        Assert.Same(credits, m_popups.GetDisplayedPopup());
        Assert.True(credits.gameObject.activeSelf);

        // Back closes the credits, deactivating their object and leaving nothing displayed.
        PressBack();
        Assert.False(m_popups.IsPopupDisplaying());
        Assert.False(credits.gameObject.activeSelf);
    }

    [Fact]
    public void PendingPopupsGoInPriorityOrderOnceEachAndSkipThoseThatRefuseToShow()
    {
        Probe low = new Probe("low", m_log);
        Probe top = new Probe("top", m_log);
        Probe shy = new Probe("shy", m_log) { m_allowShow = false };
        // low is pushed twice, at LOWEST and then at HIGHEST, and shy at HIGHEST refuses to show;
        // the log shows top displayed first, low shown only once and shy never shown.
        m_popups.Push(low, PopupManager.Priority.LOWEST);
        m_popups.Push(shy, PopupManager.Priority.HIGHEST);
        m_popups.Push(top, PopupManager.Priority.HIGH);
        m_popups.Push(low, PopupManager.Priority.HIGHEST);

        EngineLoop.Tick(0.1f);
        Assert.Same(top, m_popups.GetDisplayedPopup());
        m_popups.DismissPopup(top);
        EngineLoop.Tick(0.1f);
        // top is pushed again while low is displayed, and it shows again once low is dismissed.
        m_popups.Push(top, PopupManager.Priority.HIGH);
        m_popups.DismissPopup(low);
        EngineLoop.Tick(0.1f);
        m_popups.DismissPopup(top);
        EngineLoop.Tick(0.1f);

        Assert.Equal(new[] { "top shown", "top focus", "top unfocus", "top dismissed", "low shown", "low focus",
                             "low unfocus", "low dismissed", "top shown", "top focus", "top unfocus", "top dismissed" }, m_log);
        Assert.False(m_popups.IsPopupDisplaying());
    }

    [Fact]
    public void AnImmediatePopupStacksOnTopTakesFocusAndLeavesTheQueue()
    {
        Probe card = new Probe("card", m_log);
        Probe energy = new Probe("energy", m_log);
        m_popups.Push(card, PopupManager.Priority.HIGH);
        m_popups.Push(energy, PopupManager.Priority.LOW);
        EngineLoop.Tick(0.1f);

        // energy, already queued, is stacked on card at once: card loses focus, energy shows, and
        // after energy's dismissal card regains focus without being shown again, while energy is
        // not shown a second time from the queue.
        m_popups.PushImmediate(energy);
        Assert.Same(energy, m_popups.GetDisplayedPopup());
        m_popups.DismissPopup(energy);
        Assert.Same(card, m_popups.GetDisplayedPopup());
        m_popups.DismissPopup(card);
        EngineLoop.RunFrames(2, 0.1f);

        Assert.Equal(new[] { "card shown", "card focus", "card unfocus", "energy shown", "energy focus",
                             "energy unfocus", "energy dismissed", "card focus", "card unfocus", "card dismissed" }, m_log);
        Assert.False(m_popups.IsPopupDisplaying());
    }

    [Fact]
    public void TheBackButtonLeavesAPopupThatHandlesItOrRefusesDismissal()
    {
        Probe handles = new Probe("handles", m_log) { m_handlesBack = true };
        Probe stays = new Probe("stays", m_log) { m_allowDismissal = false };
        m_popups.Push(handles, PopupManager.Priority.MEDIUM);
        EngineLoop.Tick(0.1f);
        // handles returns true from its back handler, so the press leaves it displayed.
        PressBack();
        Assert.Same(handles, m_popups.GetDisplayedPopup());

        m_popups.PushImmediate(stays);
        // stays refuses dismissal, so back leaves it on top.
        PressBack();
        Assert.Same(stays, m_popups.GetDisplayedPopup());

        // A popup that refuses to show is not stacked, even when pushed immediately.
        m_popups.PushImmediate(new Probe("refused", m_log) { m_allowShow = false });
        Assert.Same(stays, m_popups.GetDisplayedPopup());
    }
}
