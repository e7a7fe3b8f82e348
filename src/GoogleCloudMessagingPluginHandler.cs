using UnityEngine;

/// <summary>
/// Handle GCM plugin.
/// </summary>
public class GoogleCloudMessagingPluginHandler
{
    #region <Private Static Const fields>
    private const string PLUGIN_REGISTER_CLASS_NAME = "com.kskkbys.unitygcmplugin.UnityGCMRegister";
    #endregion  // <Private Static Const fields>


    #region <Methods>

    /// <summary>
    /// Register notification sender and binds with receiver.
    /// Call this in Awake() method only once before other GCM methods.
    /// </summary>
    /// <param name="senderIds">GCM sender IDs.</param>
    public static void Register(params string[] senderIds)
    {
        // The plugin takes all sender ids as one comma-joined string, e.g. "a","b" becomes "a,b".
        var singleSenderIdString = string.Join(",", senderIds);

        // Each call builds and disposes its own Java class reference, so no handle is held between
        // calls.
        using (var pluginClass = new AndroidJavaClass(PLUGIN_REGISTER_CLASS_NAME))
        {
            pluginClass.CallStatic("Register", singleSenderIdString);
        }
    }

    /// <summary>
    /// Check registration status.
    /// </summary>
    /// <returns><c>true</c>, if registered, <c>false</c> otherwise.</returns>
    public static bool IsRegistered()
    {
        using (var pluginClass = new AndroidJavaClass(PLUGIN_REGISTER_CLASS_NAME))
        {
            return pluginClass.CallStatic<bool>("IsRegistered");
        }
    }

    /// <summary>
    /// Get notification types sent from mobile device.
    /// </summary>
    /// <returns>Notification types separated by comma.</returns>
    public static string GetNotificationTypes()
    {
        using (var pluginClass = new AndroidJavaClass(PLUGIN_REGISTER_CLASS_NAME))
        {
            return pluginClass.CallStatic<string>("GetAllNotifications");
        }
    }

    /// <summary>
    /// Check and consume flag of app launch by tapping notification.
    /// If once tapping the notification, this method returns true.
    /// This method consume the flag whenever calling this method,
    /// so the next time it calls, this method returns false.
    /// </summary>
    /// <returns><c>true</c> if the app launch was the case for tapping notification; otherwise, <c>false</c>.</returns>
    public static bool CheckAndConsumeWasLaunchedFromNotification()
    {
        using (var pluginClass = new AndroidJavaClass(PLUGIN_REGISTER_CLASS_NAME))
        {
            return pluginClass.CallStatic<bool>("CheckAndConsumeWasLaunchedFromNotification");
        }
    }

    /// <summary>
    /// Gets the registration identifier.
    /// </summary>
    /// <returns>The registration identifier if success to register, <c>null</c> otherwise.</returns>
    public static string GetRegistrationId()
    {
        using (var pluginClass = new AndroidJavaClass(PLUGIN_REGISTER_CLASS_NAME))
        {
            return pluginClass.CallStatic<string>("GetRegistrationId");
        }
    }

    #endregion  // <Methods>
}
