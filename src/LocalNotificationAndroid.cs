using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device side of local notifications. No notification service runs here, so scheduled
/// notifications are kept in a list and logged; one whose fire time has passed counts as received.
/// </summary>
public class LocalNotificationAndroid : INotificationDevice
{
    private struct ScheduledNotification
    {
        public DateTime m_fireDateUtc;
        public LocalNotificationSystem.NotificationTypes m_type;
    }

    private List<ScheduledNotification> m_scheduled = new List<ScheduledNotification>();

    public void SendPendingNotification(DateTime in_dateTime, string in_titleString, string in_bodyString, LocalNotificationSystem.NotificationTypes in_type)
    {
        ScheduledNotification notification = new ScheduledNotification();
        notification.m_fireDateUtc = in_dateTime.ToUniversalTime();
        notification.m_type = in_type;
        m_scheduled.Add(notification);

        Debug.Log(string.Format("LocalNotificationAndroid: {0} at {1:u}: {2} - {3}", in_type, notification.m_fireDateUtc, in_titleString, in_bodyString));
    }

    /// <summary>
    /// Hands back each notification whose fire time has passed once, then forgets it.
    /// </summary>
    public string[] GetReceivedNotificationTypes()
    {
        DateTime now = DateTime.UtcNow;
        List<string> received = new List<string>();
        for (int i = m_scheduled.Count - 1; i >= 0; --i)
        {
            if (m_scheduled[i].m_fireDateUtc <= now)
            {
                received.Add(m_scheduled[i].m_type.ToString());
                m_scheduled.RemoveAt(i);
            }
        }

        return received.ToArray();
    }

    public void CancelAllNotifications()
    {
        m_scheduled.Clear();
    }

    public void OnRelease()
    {
        m_scheduled.Clear();
    }
}
