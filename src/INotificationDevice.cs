/*
 * Local notification device: schedule one for a DateTime with title, body and type, list received
 * types, cancel all, and release.
 */
using UnityEngine;
using System;

public interface INotificationDevice
{
	void SendPendingNotification( DateTime in_dateTime, string in_titleString, string in_bodyString, LocalNotificationSystem.NotificationTypes in_type );
	string[] GetReceivedNotificationTypes();
	void CancelAllNotifications();
	void OnRelease();
}
