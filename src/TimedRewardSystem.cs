/*
 * Counts timed reward chests that refill one at a time, up to a maximum, from a stored last-ready
 * time and a stored pending count. Every frame it works out how many chests have been earned,
 * updates storage when the count rises and refreshes the panel's contents and timer. Collecting a
 * chest lowers the count and reschedules the local notifications for the chests still to come.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TimedRewardSystem : SceneSingleton<TimedRewardSystem> {

	private double m_secondsPerRecharge;
	private int m_maxPayouts;
	private UITimedRewardPanelController m_uiController;

	private const string k_payoutNotificationID = "Payout_Notification";
	private const string k_panelName = "TimedChestPanel";

	public override void OnAwake()
	{
		m_secondsPerRecharge = TimedRewardsEconomyMetadata.GetRewardRechargeTimeSeconds();
		m_maxPayouts = TimedRewardsEconomyMetadata.GetMaxConcurrentRewards();
	}

	private void Start()
	{
		var panelObj = GameObject.Find(k_panelName);
		m_uiController = panelObj.GetComponent<UITimedRewardPanelController>();

        // With no stored time, the clock starts now, so the first chest needs a full recharge.
        if (!AppSingleton<MiscellaneousStorage>.GetInstance().GetLastChestReadyTime().HasValue())
		{
            AppSingleton<MiscellaneousStorage>.GetInstance().SetLastChestReadyTime(DateTime.UtcNow);
		}

		ScheduleReadyNotifications();
		UpdateRewardTimes();
	}

	private void Update()
	{
		UpdateRewardTimes();
	}

	private void ScheduleReadyNotifications()
	{
        Maybe<DateTime> _lastCollectTime = AppSingleton<MiscellaneousStorage>.GetInstance().GetLastChestReadyTime();
        DateTime lastCollectTime = _lastCollectTime.GetValue();
        NotificationSystem notificationSystem = AppSingleton<NotificationSystem>.GetInstance();

		// Removing earlier notifications with the same ID first keeps repeated calls from stacking
		// duplicates.
		notificationSystem.ClearLocalNotificationsWithID(k_payoutNotificationID);

		var type = LocalNotificationSystem.NotificationTypes.TIMED_REWARD_PENDING;

		int pendingChests = AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests();
		for (int i = pendingChests; i < m_maxPayouts; ++i)
		{
			// Only a schedule starting from zero pending chests uses the pending type for its
			// first notice; every other notice uses the full type.
			if(i>0)
			{
				type = LocalNotificationSystem.NotificationTypes.TIMED_REWARDS_FULL;
			}
			// Example: with 1 pending chest, max 3 and a 3600s recharge, notifications fire at
			// last + 3600s and last + 7200s.
			notificationSystem.CreateLocalNotification(lastCollectTime.AddSeconds(m_secondsPerRecharge * (i - pendingChests + 1)), type, default(KeyValuePair<string, string>), k_payoutNotificationID, true);
		}
	}

	private void UpdateRewardTimes()
	{
        int pendingChests = AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests();

        Maybe<DateTime> lastCollectTimeMaybe = AppSingleton<MiscellaneousStorage>.GetInstance().GetLastChestReadyTime();
        double elapsedSeconds = (DateTime.UtcNow - lastCollectTimeMaybe.GetValue()).TotalSeconds;

		// Example: 3600 s recharge, 1 pending and 7300 s elapsed gives 2 + 1 = 3, clamped to the
		// maximum; a rise plays the animation and restarts the clock at now, dropping the leftover
		// 100 s.
		int numEarned = (int)(elapsedSeconds / m_secondsPerRecharge) + pendingChests;
		numEarned = Mathf.Clamp( numEarned, 0, m_maxPayouts );
		if (numEarned != pendingChests)
		{
			if (numEarned > pendingChests)
			{
				// pending update, play animation
				m_uiController.PlayReadyAnimation();

                AppSingleton<MiscellaneousStorage>.GetInstance().SetLastChestReadyTime(DateTime.UtcNow);
			}

            AppSingleton<MiscellaneousStorage>.GetInstance().SetPendingTimedRewardChests(numEarned);
		}

        // Uses the time read before any reset in this call, so in a frame where a chest is earned
        // the value can be negative.
        double nextRewardSeconds = m_secondsPerRecharge - (DateTime.UtcNow - lastCollectTimeMaybe.GetValue()).TotalSeconds;
		m_uiController.UpdateContents( numEarned );
		m_uiController.UpdateTimer( nextRewardSeconds, numEarned );
	}

	public void OnCollect()
	{
        int currentNum = AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests();
        // if rewards were full, reset time.  Otherwise, keep recharge going
        if (currentNum == m_maxPayouts)
        {
            AppSingleton<MiscellaneousStorage>.GetInstance().SetLastChestReadyTime(DateTime.UtcNow);
        }

        AppSingleton<MiscellaneousStorage>.GetInstance().SetPendingTimedRewardChests(--currentNum);
		ScheduleReadyNotifications();

	}

	/// <summary>
	/// returns the timed reward payout if a chest is pending
	/// </summary>
	/// <returns></returns>
	public Maybe<Payout> TryGetReward()
	{
        if (AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests() > 0)
            return Maybe<Payout>.Some(TimedRewardsEconomyMetadata.GetTimedRewardPayout());

        return Maybe<Payout>.None();
	}

	/// <summary>
	/// Calls to this method are removed by the compiler unless the DEBUG symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public void Debug_RushReward()
	{
        DateTime overHalfwayThere = DateTime.UtcNow;
		// Backdates the last-ready time so the next chest is 10 seconds away.
		overHalfwayThere = overHalfwayThere.AddSeconds(-m_secondsPerRecharge+10);

        AppSingleton<MiscellaneousStorage>.GetInstance().SetLastChestReadyTime(overHalfwayThere);
		UpdateRewardTimes();
	}

}
