using System;
using System.Collections.Generic;

/// <summary>
/// Collects the game's local notification requests and hands them to the device when the app goes
/// to the background, after the player has unlocked enough levels. Coming back to the app cancels
/// what was handed over, so notifications only arrive while the game is not running.
/// </summary>
public class NotificationSystem : AppSingleton<NotificationSystem>
{
    private const string k_defaultID = "defaultID";
    private const string k_comeBackID = "ComeBack";

    /// <summary>
    /// Raised just before pending notifications go to the device, so systems can add the ones that
    /// depend on the state at that moment.
    /// </summary>
    public event Action OnPreNotificationSchedule = delegate { };

    private LocalNotificationSystem m_localNotificationSystem = new LocalNotificationSystem();
    private bool m_notificationsStarted = false;

    public override void OnAwake()
    {
        m_localNotificationSystem.Init();
    }

    /// <summary>
    /// Reads the notifications that the last session saved. They are kept for the signed-in account, so this runs
    /// once the user has signed in.
    /// </summary>
    public void ReadSavedNotifications()
    {
        m_localNotificationSystem.ReadNotificationData();
    }

    /// <summary>
    /// Notifications start once in_unlockedLevelCount reaches the starting level in the general
    /// economy data, and stay on for the rest of the session.
    /// </summary>
    public void TryStartNotifications(int in_unlockedLevelCount)
    {
        if (!m_notificationsStarted && in_unlockedLevelCount >= GeneralEconomyMetadata.GetNotificationStartingLevel())
        {
            m_notificationsStarted = true;
            m_localNotificationSystem.CancelAllNotifications();
        }
    }

    public void CreateLocalNotification(DateTime in_fireDate, LocalNotificationSystem.NotificationTypes in_type, KeyValuePair<string, string> in_injectionData = default(KeyValuePair<string, string>), string in_ID = k_defaultID, bool in_shouldOverwrite = true)
    {
        m_localNotificationSystem.CreatePendingNotification(in_fireDate, in_type, in_injectionData, in_ID, in_shouldOverwrite);
    }

    public void ClearLocalNotificationsWithID(string in_ID)
    {
        m_localNotificationSystem.RemovePendingNotificationsWithID(in_ID);
    }

    public void ClearNotificationsOfType(LocalNotificationSystem.NotificationTypes in_type)
    {
        m_localNotificationSystem.RemovePendingNotificationsOfType(in_type);
    }

    private void OnApplicationPause(bool in_paused)
    {
        if (in_paused)
        {
            ScheduleNotifications();
        }
        else
        {
            m_localNotificationSystem.CancelAllNotifications();
        }
    }

    private void OnApplicationQuit()
    {
        ScheduleNotifications();
    }

    /// <summary>
    /// Adds one come-back reminder per retention interval (in hours from now), then sends what is
    /// pending in fire order and saves it for the next session.
    /// </summary>
    private void ScheduleNotifications()
    {
        if (!m_notificationsStarted)
        {
            return;
        }

        OnPreNotificationSchedule();

        m_localNotificationSystem.RemovePendingNotificationsOfType(LocalNotificationSystem.NotificationTypes.COME_BACK);
        int[] retentionIntervals = GeneralEconomyMetadata.GetRetentionNotifIntervals();
        for (int i = 0; i < retentionIntervals.Length; ++i)
        {
            m_localNotificationSystem.CreatePendingNotification(DateTime.UtcNow.AddHours(retentionIntervals[i]), LocalNotificationSystem.NotificationTypes.COME_BACK, default(KeyValuePair<string, string>), k_comeBackID, false);
        }

        m_localNotificationSystem.SortPendingNotificationsByFireDate();
        m_localNotificationSystem.ScheduleNotifications();
        m_localNotificationSystem.SaveNotificationData();
    }
}
