/*
 * Forwards registration success or failure to the two public delegates and ignores incoming
 * messages. Each delegate must be assigned before its callback fires.
 */
using UnityEngine;

public class GoogleCloudMessagingListener : AppSingleton<GoogleCloudMessagingListener>
{
    public System.Action<string> RegistrationSucceededEvent = null;
    public System.Action<string> RegistrationFailedEvent = null;

    void OnRegistrationError(string in_message)
    {
        RegistrationFailedEvent(in_message);
    }

    void OnMessage(string in_message)
    {
    }

    void OnRegistered(string registrationId)
    {
        RegistrationSucceededEvent(registrationId);
    }
}
