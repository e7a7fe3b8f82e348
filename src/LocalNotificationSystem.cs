/*
 * Builds localised notifications into an in-memory pending list, saves that list to a JSON file
 * and hands a filtered, spaced-out subset to an Android notification device. Init must run first,
 * because it creates the device and fills the table of text keys for each type.
 * ReadNotificationData reloads the file, keeping future entries and counting the ones already
 * fired today. After sorting by fire date, ScheduleNotifications sends the entries that respect a
 * minimum gap, a daily cap and a local-time window. Entries of the same type normally replace each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class LocalNotificationSystem
{
	private INotificationDevice m_notificationDevice;

	private const float k_notificationTimeSegmentHours = 3.0f;
	private const string k_pendingNotificationsFileName = "PendingNotifications.json";
	private const int k_maxNumNotificationsPerDay = 6;

	public enum NotificationTypes
	{
		ENERGY_FULL,
        COME_BACK,
        SOCIAL_CHALLENGE_TIME_WARNING,
        INVITE_EXPIRING,
		MOVIE_RELEASED,
		TIMED_REWARD_PENDING,
		TIMED_REWARDS_FULL,
		AIMLINE_POWER_UP_READY,
		ICE_POWER_UP_READY,
		STICKY_POWER_UP_READY,
		WARP_POWER_UP_READY,
		SUPER_BOUNCE_POWER_UP_READY,
		TOTAL,
	};

	private struct NotificationTextKeys
	{
		public string m_titleKey;
		public string m_bodyKey;

		public NotificationTextKeys(string in_titleKey, string in_bodyKey)
		{
			m_titleKey = in_titleKey;
			m_bodyKey = in_bodyKey;
		}
	}

	private const string k_defaultID = "defaultID";

	/// <summary>
	/// Filled only by PopulateNotificationInfo; COME_BACK and TOTAL have no entry, and before Init
	/// every lookup fails.
	/// </summary>
	private Dictionary<NotificationTypes, NotificationTextKeys> m_notificationsInfo = new Dictionary<NotificationTypes, NotificationTextKeys>();

	private struct NotificationData
	{
		public string			m_name;
		public string			m_body;
		public DateTime			m_fireDate;
		public NotificationTypes	m_type;
		public string			m_ID;

		public NotificationData(string in_name, string in_body, NotificationTypes in_type, string in_ID, DateTime in_fireDate = new DateTime())
		{
			m_name = in_name;
			m_body = in_body;
			m_fireDate = in_fireDate;
			m_type = in_type;
			m_ID = in_ID;
		}
	}

	/// <summary>
	/// Entries waiting to be scheduled, kept in insertion order until
	/// SortPendingNotificationsByFireDate runs.
	/// </summary>
	private List<NotificationData> m_pendingLocalNotifications = new List<NotificationData>();
	/// <summary>
	/// These two seed ScheduleNotifications and are set by ReadNotificationData from entries that
	/// already fired today. m_lastFireDate starts at DateTime.MinValue, so when nothing has been
	/// read the first entry always passes the spacing check.
	/// </summary>
	private int m_numberFiredToday;
    private DateTime m_lastFireDate;

    public LocalNotificationSystem()
	{
	}

	public void Init()
	{
		m_notificationDevice = new LocalNotificationAndroid();
		PopulateNotificationInfo();
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so calling Init twice throws here.
	/// </summary>
	private void PopulateNotificationInfo()
	{
		m_notificationsInfo.Add( NotificationTypes.ENERGY_FULL, new NotificationTextKeys( "NOTIFICATION_ENERGY_FULL_HEADLINE", "NOTIFICATION_ENERGY_FULL_BODY" ) );
        m_notificationsInfo.Add( NotificationTypes.SOCIAL_CHALLENGE_TIME_WARNING, new NotificationTextKeys( "NOTIFICATION_SOCIAL_CHALLENGE_TIMER_HEADLINE", "NOTIFICATION_SOCIAL_CHALLENGE_TIMER_BODY" ) );
        m_notificationsInfo.Add( NotificationTypes.INVITE_EXPIRING, new NotificationTextKeys( "NOTIFICATION_SOCIAL_INVITE_EXPIRING_HEADLINE", "NOTIFICATION_SOCIAL_INVITE_EXPIRING_BODY" ) );
        m_notificationsInfo.Add( NotificationTypes.MOVIE_RELEASED, new NotificationTextKeys( "NOTIFICATION_MOVIE_OUT_NOW_HEADLINE", "NOTIFICATION_MOVIE_OUT_NOW" ) );
		m_notificationsInfo.Add( NotificationTypes.TIMED_REWARD_PENDING, new NotificationTextKeys( "NOTIFICATION_MOVIE_OUT_NOW_HEADLINE", "TIMED_REWARD_NOTIFICATION_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.TIMED_REWARDS_FULL, new NotificationTextKeys( "NOTIFICATION_MOVIE_OUT_NOW_HEADLINE", "TIMED_REWARDS_NOTIFICATION_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.AIMLINE_POWER_UP_READY, new NotificationTextKeys( "NOTIFICATION_POWER_UP_READY_HEADLINE", "NOTIFICATION_POWER_UP_READY_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.ICE_POWER_UP_READY, new NotificationTextKeys( "NOTIFICATION_POWER_UP_READY_HEADLINE", "NOTIFICATION_POWER_UP_READY_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.STICKY_POWER_UP_READY, new NotificationTextKeys( "NOTIFICATION_POWER_UP_READY_HEADLINE", "NOTIFICATION_POWER_UP_READY_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.WARP_POWER_UP_READY, new NotificationTextKeys( "NOTIFICATION_POWER_UP_READY_HEADLINE", "NOTIFICATION_POWER_UP_READY_BODY" ) );
		m_notificationsInfo.Add( NotificationTypes.SUPER_BOUNCE_POWER_UP_READY, new NotificationTextKeys( "NOTIFICATION_POWER_UP_READY_HEADLINE", "NOTIFICATION_POWER_UP_READY_BODY" ) );
	}

	// the fireDate param will accept both UTC or local time
	public void CreatePendingNotification(
		DateTime in_fireDate,
		NotificationTypes in_type,
		KeyValuePair<string, string> in_injectionData,
		string in_ID = k_defaultID,
		bool in_shouldOverwrite = true)
	{
		NotificationData notificationData = new NotificationData();
		notificationData.m_fireDate = in_fireDate;
		notificationData.m_ID = in_ID;
		notificationData.m_type = in_type;

		LocalisedTextResource locText = LocalisationSystem.GetInstance().GetResource();

		// Check for come back notification and alter key param
		if(in_type == NotificationTypes.COME_BACK)
		{
			TimeSpan timeDifference = in_fireDate - DateTime.UtcNow;

			// We want the amount of days that the fire date will fall on,
			int timeDiffDays = timeDifference.Days;
			double timeDiffInHours = timeDifference.TotalMilliseconds;

			// So if the fire date falls partially in the current day, we want one more day than the Timespan returns (because it only returns full days)
			if(timeDiffInHours % (24 * 3600 * 1000) > 0)
			{
				// For example, 30 hours ahead gives Days = 1 with a 6-hour remainder, so the keys
				// use 2. Exactly 48 hours gives Days = 2 with no remainder, so the keys also use
				// 2.
				timeDiffDays++;
			}

			notificationData.m_name = locText.GetText("NOTIFICATION_COME_BACK_" + timeDiffDays + "_HEADLINE");
			notificationData.m_body = locText.GetText("NOTIFICATION_COME_BACK_" + timeDiffDays + "_BODY");
		}
		else
		{
			// Throws KeyNotFoundException for any type missing from the table, such as TOTAL.
			notificationData.m_name = locText.GetText(m_notificationsInfo[in_type].m_titleKey);
			notificationData.m_body = locText.GetText(m_notificationsInfo[in_type].m_bodyKey);
		}

		// Injection runs only when the value is non-empty, and the same key and value are applied
		// to both the title and the body.
		if(in_injectionData.Value != null && in_injectionData.Value != string.Empty)
		{
			notificationData.m_name = NamedFormatter.Inject(notificationData.m_name, in_injectionData.Key, in_injectionData.Value);
			notificationData.m_body = NamedFormatter.Inject(notificationData.m_body, in_injectionData.Key, in_injectionData.Value);
		}

		// With in_shouldOverwrite left true, any earlier pending entry of the same type is
		// dropped, whatever its ID.
		AddToPendingNotifications(notificationData, in_shouldOverwrite);
	}

	public string[] GetReceivedNotificationTypes()
	{
		return(m_notificationDevice.GetReceivedNotificationTypes());
	}

	private void AddToPendingNotifications(NotificationData in_notification, bool in_overwriteOtherNotificationTypes = true)
	{
		if(in_overwriteOtherNotificationTypes == true)
		{
			m_pendingLocalNotifications.RemoveAll(item => item.m_type == in_notification.m_type);
		}

		m_pendingLocalNotifications.Add(in_notification);
	}

	public void CancelAllNotifications()
	{
		if(m_notificationDevice != null)
		{
			m_notificationDevice.CancelAllNotifications();
		}
	}

	public void SaveNotificationData()
	{
		List<NotificationData> notificationsInTheFuture = new List<NotificationData>();

		for(int idx = 0; idx < m_pendingLocalNotifications.Count; ++idx)
		{
			if(DateTime.Compare(DateTime.UtcNow, m_pendingLocalNotifications[idx].m_fireDate) <= 0)
			{
				notificationsInTheFuture.Add(m_pendingLocalNotifications[idx]);
			}
		}

		// Writes the pending list as an array under the fixed file name, for ReadNotificationData
		// to restore.
		JsonUtils.SaveDataToJsonFileOnDevice(k_pendingNotificationsFileName, m_pendingLocalNotifications.ToArray());
	}

	public void ReadNotificationData()
	{
		Maybe<NotificationData[]> notificationData = Maybe<NotificationData[]>.None();

		// it's possible that the file doesn't exist the first time the game runs
		if(TextFileUtils.DoesFileExist(k_pendingNotificationsFileName, TextFileUtils.Location.PERSISTENT))
		{
			notificationData = JsonUtils.ParseJsonFileFromBuffer<NotificationData[]>(TextFileUtils.ReadFromFilePossiblyEncrypted(k_pendingNotificationsFileName));
		}

		// The list and the count are reset before loading, so repeated reads do not duplicate
		// entries. m_lastFireDate is not reset and keeps its earlier value when no entry fired
		// today.
		m_pendingLocalNotifications.Clear();
		m_numberFiredToday = 0;

		if(notificationData.HasValue())
		{
			var pendingNotifications = notificationData.GetValue();
			for(int i = 0; i < pendingNotifications.Length; ++i)
			{
				var notification = pendingNotifications[i];
				// An entry whose fire time has passed is dropped. It counts toward today's total
				// only if it fell on today's UTC date, and m_lastFireDate ends up as the last such
				// entry in file order.
				if(DateTime.Compare(DateTime.UtcNow, notification.m_fireDate) > 0)
				{
					if(notification.m_fireDate.Date == DateTime.UtcNow.Date)
					{
						m_numberFiredToday++;
                        m_lastFireDate = notification.m_fireDate;
					}
				}
				else
				{
					// Entries due now or later stay pending.
					m_pendingLocalNotifications.Add(notification);
				}
			}
		}
	}

	public void SortPendingNotificationsByFireDate()
	{
		// ScheduleNotifications only moves its last-fired date forward, so an entry earlier than
		// one already sent fails the spacing check. Sorting first stops earlier entries from being
		// dropped that way.
		m_pendingLocalNotifications.Sort(delegate(NotificationData x, NotificationData y)
		{
			return (x.m_fireDate.CompareTo(y.m_fireDate));
		});
	}

	public void ScheduleNotifications()
	{
		if(m_notificationDevice == null || m_pendingLocalNotifications.Count == 0)
		{
			return;
		}

        DateTime lastFireDate = m_lastFireDate;
		int numberFiredToday = m_numberFiredToday;
		// Starting at the last fire day keeps the carried m_numberFiredToday for entries on that day.
		int previousDayDate = lastFireDate.Day;

		foreach(NotificationData notificationData in m_pendingLocalNotifications)
		{
			// An entry must fall more than the configured minimum interval, in minutes, after the
			// last one sent. For example, with a 60-minute interval and a send at 10:00, an entry
			// at 10:30 is skipped and one at 11:30 goes on.
			if(DateTime.Compare(notificationData.m_fireDate, lastFireDate.AddMinutes(GeneralEconomyMetadata.GetNotifsMinInterval())) > 0)
			{
				// Only the day of the month is compared; the count resets whenever it differs from
				// the day of the last entry sent.
				if(notificationData.m_fireDate.Day != previousDayDate)
				{
					numberFiredToday = 0;
				}

				if(numberFiredToday >= GeneralEconomyMetadata.GetMaxNotifsPerDay())
				{
					continue;
				}

				// Together with the next check, this keeps only local hours from the start hour up
				// to but not including the cutoff hour. For example, start 9 and cutoff 21 skip
				// 08:59 and 21:00 but send 20:59.
				if(notificationData.m_fireDate.ToLocalTime().Hour >= GeneralEconomyMetadata.GetNotifsCutoffTime())
				{
					// We don't fire notifications that are scheduled after a certain time of the day
					continue;
				}

				if(notificationData.m_fireDate.ToLocalTime().Hour < GeneralEconomyMetadata.GetNotifsStartTime())
				{
					// We don't fire notifications that are scheduled before a certain time of the day
					continue;
				}

				m_notificationDevice.SendPendingNotification(notificationData.m_fireDate, notificationData.m_name, notificationData.m_body, notificationData.m_type);
				// Only sent entries move the last fire date and the count; skipped entries stay in
				// the pending list.
				lastFireDate = notificationData.m_fireDate;

				numberFiredToday++;
				previousDayDate = lastFireDate.Day;
			}
			else
			{
				// Too close to another notification
			}
		}
	}

	public void RemovePendingNotificationsWithID(string in_ID)
	{
		// Entries created without an ID all share k_defaultID, so passing that value removes every
		// one of them.
		m_pendingLocalNotifications.RemoveAll(item => item.m_ID == in_ID);
	}

	public void RemovePendingNotificationsOfType(NotificationTypes in_type)
	{
		m_pendingLocalNotifications.RemoveAll(item => item.m_type == in_type);
	}
}
