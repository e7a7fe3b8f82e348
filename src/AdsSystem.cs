using System;
using UnityEngine;

/// <summary>
/// Reward ads, interstitials, newsfeeds and cross promotions by placement. No ad network is
/// connected, so no placement ever has an ad ready: reward ads report failure, and the
/// newsfeeds and promotions never show.
/// </summary>
public class AdsSystem : AppSingleton<AdsSystem>
{
    public enum RewardAdPlacements
    {
        EXTRA_ENERGY,
        REVIVE,
        RETRY_CHALLENGE
    }

    public enum InterstitialAdPlacements
    {
        LEVEL_START_INTERSTITIAL
    }

    /// <summary>
    /// Index into k_newsfeedPlacements.
    /// </summary>
    public enum NewsfeedPlacements
    {
        XPROMO,
        CPL,
        PAUSE,
        EVENT
    }

    public enum CrossPromoPlacements
    {
        MAIN_MENU
    }

    public enum MiniEventStates
    {
        NONE,
        DO_NOT_DISPLAY,
        DISPLAY_CROSS_PROMO,
        DISPLAY_MINI_EVENTS
    }

    /// <summary>
    /// Placement names as new-content updates report them, in NewsfeedPlacements order.
    /// </summary>
    public static readonly string[] k_newsfeedPlacements = new string[] { "xpromo", "cpl", "pause", "event" };

    public delegate void NewContentHandlerUpdate(string in_placement, int in_newCount);

    /// <summary>
    /// Raised when a newsfeed placement has new items; with no ad network it is never raised.
    /// </summary>
    public event NewContentHandlerUpdate OnNewContentHandlerUpdate;

    private MiniEventStates m_miniEventState = MiniEventStates.NONE;
    private bool m_isNewsBlocked = false;

    public MiniEventStates MiniEventState
    {
        get { return m_miniEventState; }
        set { m_miniEventState = value; }
    }

    /// <summary>
    /// While blocked, no newsfeed is requested or shown.
    /// </summary>
    public void SetNewsBlock(bool in_block)
    {
        m_isNewsBlocked = in_block;
    }

    public bool IsRewardAdReady(RewardAdPlacements in_placement)
    {
        return false;
    }

    /// <summary>
    /// No reward ad has ever played, so no cooldown is running.
    /// </summary>
    public TimeSpan GetRemainingRewardCooldown(RewardAdPlacements in_placement)
    {
        return TimeSpan.Zero;
    }

    /// <summary>
    /// in_onFail runs at once, since no ad is ready; the payout is never granted.
    /// </summary>
    public void ShowRewardAd(RewardAdPlacements in_placement, Payout in_payout, Action in_onSuccess, Action in_onFail)
    {
        LogUtils.WarningLog("AdsSystem::ShowRewardAd - no ad ready for " + in_placement);
        if (in_onFail != null)
        {
            in_onFail();
        }
    }

    public bool IsInterstitialAdReady(InterstitialAdPlacements in_placement)
    {
        return false;
    }

    public void ShowInterstitialAd(InterstitialAdPlacements in_placement)
    {
        LogUtils.WarningLog("AdsSystem::ShowInterstitialAd - no ad ready for " + in_placement);
    }

    /// <summary>
    /// The rectangle is given as fractions of the screen; it is not kept, as nothing is shown.
    /// </summary>
    public void InitNews(NewsfeedPlacements in_placement, float in_x, float in_y, float in_width, float in_height)
    {
    }

    public bool IsNewsReady(NewsfeedPlacements in_placement)
    {
        return false;
    }

    public bool TryShowNews(NewsfeedPlacements in_placement)
    {
        return !m_isNewsBlocked && IsNewsReady(in_placement);
    }

    public void HideNews(NewsfeedPlacements in_placement)
    {
    }

    public bool IsCrossPromoReady(CrossPromoPlacements in_placement)
    {
        return false;
    }

    public Maybe<Sprite> RequestCrossPromoPlacement(CrossPromoPlacements in_placement)
    {
        return Maybe<Sprite>.None();
    }

    public void TrackPromoEvent(CrossPromoPlacements in_placement)
    {
    }

    public void HandlePromoClick(CrossPromoPlacements in_placement)
    {
    }
}
