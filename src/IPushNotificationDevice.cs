/*
 * Registers a push device ID through success or failure callbacks, checks for notifications and
 * lists received types.
 */
using UnityEngine;

public interface IPushNotificationDevice
{
	void RegisterDeviceID( System.Action<string> in_onComplete, System.Action<string> in_onFail );
	void CheckForNotifications();
	string[] GetReceivedNotificationTypes();
}
