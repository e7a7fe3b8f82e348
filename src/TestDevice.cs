using System;
using UnityEngine;

/// <summary>
/// Marks this device as a test device with the online services. No test-device service runs here,
/// so registration is logged and reported as not done.
/// </summary>
public class TestDevice
{
    /// <summary>
    /// The session would carry the registration; with no service behind it, it is not needed.
    /// </summary>
    public TestDevice(Rcs.ServiceSession in_session)
    {
    }

    public static string GetDeviceName()
    {
        return Environment.MachineName;
    }

    public void RegisterDevice(string in_deviceName, Action<bool> in_onComplete)
    {
        Debug.Log("TestDevice: no test-device service to register " + in_deviceName + " with");
        if (in_onComplete != null)
        {
            in_onComplete(false);
        }
    }
}
