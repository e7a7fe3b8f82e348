using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks Android for the permissions that one SDK needs and reports back through the granted and
/// denied delegates. Answers reach only the controller of the active listener type, and only while
/// its plugin subscriptions are enabled. Away from Android nothing can grant a permission, so each
/// missing one is answered as denied at once.
/// </summary>
public abstract class AndroidPermissionsControllerBase : MonoBehaviour
{
	public enum AndroidPermissionType
	{
		DIGIMARC,
		ZAPPAR
	}

	private const string k_unityPlayerClass = "com.unity3d.player.UnityPlayer";
	private const string k_resultMethodName = "OnPermissionsResult";

	private static AndroidPermissionType s_activeListener;

	private Action m_permissionsGranted = delegate { };
	private Action<string> m_anyPermissionDenied = delegate { };
	private bool m_pluginSubscriptionsEnabled = true;
	private List<string> m_pendingPermissions = new List<string>();

	protected abstract AndroidPermissionType GetPermissionType();

	/// <summary>
	/// Android's permission names, e.g. "android.permission.CAMERA".
	/// </summary>
	protected abstract string[] GetRequiredPermissions();

	public static void SetActiveAndroidPermissionListener(AndroidPermissionType in_type)
	{
		s_activeListener = in_type;
	}

	public void SetPermissionsGrantedDelegate(Action in_delegate)
	{
		m_permissionsGranted = in_delegate;
	}

	public void SetAnyPermissionsDeniedDelegate(Action<string> in_delegate)
	{
		m_anyPermissionDenied = in_delegate;
	}

	public void EnablePluginSubscriptions(bool in_enable)
	{
		m_pluginSubscriptionsEnabled = in_enable;
	}

	public void StartPermissionsHandling()
	{
		AndroidJavaObject activity = new AndroidJavaClass(k_unityPlayerClass).GetStatic<AndroidJavaObject>("currentActivity");
		m_pendingPermissions = new List<string>(Array.FindAll(GetRequiredPermissions(), in_permission => !activity.CallStatic<bool>("HasPermission", in_permission)));
		if (m_pendingPermissions.Count == 0)
		{
			m_permissionsGranted();
			return;
		}

		if (Application.platform != RuntimePlatform.Android)
		{
			foreach (string permission in m_pendingPermissions.ToArray())
			{
				OnPermissionsResult(permission + ":denied");
			}
			return;
		}
		activity.CallStatic("RequestPermissions", gameObject.name, k_resultMethodName, m_pendingPermissions.ToArray());
	}

	/// <summary>
	/// The native side answers each permission as "name:granted" or "name:denied".
	/// </summary>
	public void OnPermissionsResult(string in_nativeMessage)
	{
		if (!m_pluginSubscriptionsEnabled || s_activeListener != GetPermissionType())
		{
			return;
		}

		int split = in_nativeMessage.LastIndexOf(':');
		string permission = in_nativeMessage.Substring(0, Mathf.Max(split, 0));
		if (!m_pendingPermissions.Remove(permission))
		{
			return;
		}

		if (in_nativeMessage.Substring(split + 1) != "granted")
		{
			// The first denial ends the request.
			m_pendingPermissions.Clear();
			m_anyPermissionDenied(permission);
		}
		else if (m_pendingPermissions.Count == 0)
		{
			m_permissionsGranted();
		}
	}
}
