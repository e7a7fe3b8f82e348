using UnityEngine;

/// <summary>
/// Logging through UnityEngine.Debug. WarningLog/LogWarning and ErrorLog/LogError are the same
/// calls under the two names the callers use.
/// </summary>
public static class LogUtils
{
	public static void Log(string in_message)
	{
		Debug.Log(in_message);
	}

	public static void WarningLog(string in_message)
	{
		Debug.LogWarning(in_message);
	}

	public static void LogWarning(string in_message)
	{
		Debug.LogWarning(in_message);
	}

	public static void ErrorLog(string in_message)
	{
		Debug.LogError(in_message);
	}

	public static void LogError(string in_message)
	{
		Debug.LogError(in_message);
	}
}
