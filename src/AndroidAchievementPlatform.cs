/*
 * Bridges the achievement interface to Java static methods reached through the current Unity
 * activity on Android. Authenticate must run first, because it fetches the activity object that
 * every other call goes through, and OnRelease drops both references. ReportAchievement turns a
 * current/target pair into either an unlock or a step count.
 */
using UnityEngine;

public class AndroidAchievementPlatform : IAchievementPlatform
{
	private const string k_androidClassName = "com.unity3d.player.UnityPlayer";
	private const string k_androidActivityName = "currentActivity";

	private AndroidJavaClass m_javaClass = null;
	private AndroidJavaObject m_javaObject = null;

	public void Authenticate()
	{
		m_javaClass = new AndroidJavaClass (k_androidClassName);
		m_javaObject = m_javaClass.GetStatic<AndroidJavaObject> (k_androidActivityName);
	}

	public void OnRelease()
	{
		m_javaClass = null;
		m_javaObject = null;
	}

	public void ShowAchievements()
	{
		string localisedError = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("ACHIEVEMENTS_NOT_AVAILABLE");
		m_javaObject.CallStatic("_ShowAchievements", localisedError);
	}

	public void ReportAchievement(string in_achievementID, float in_current, float in_target)
	{
		if (!IsAuthenticated())
		{
			LogUtils.WarningLog(string.Format("{0}::ReportAchievement - Cannot update achievements, user is not authenticated", GetType()));
			return;
		}
		if (m_javaObject == null)
		{
			LogUtils.ErrorLog(string.Format("{0}::ReportAchievement - m_javaObject == null", GetType()));
			return;
		}
		// For 3 of 10 the ratio is 0.3 and 3 steps are sent, while 10 of 10 or more unlocks. Steps
		// are truncated, so 3.7 sends 3, and targets of 1 or less are only ever unlocked. A target
		// of 0 with positive progress gives infinity, which unlocks.
		float percentage = in_current / in_target;
		if (percentage >= 1.0f)
		{
			// Unlock Achievement
			m_javaObject.CallStatic("_UnlockAchievement", in_achievementID);
		}
		else if (in_target > 1.0f && in_current > 0.0f)
		{
			// Update Achievement
			int currentValue = (int)in_current; 
			m_javaObject.CallStatic("_SetAchievementSteps", in_achievementID, currentValue);
		}
	}
	
	public void ResetAchievements()
	{
		if (!IsAuthenticated())
		{
			// IsAuthenticated is false while the activity object is null, so the call below never
			// runs before Authenticate.
			return;
		}
		
		m_javaObject.CallStatic("_ResetAchievements");
	}
	
	/// <summary>
	/// This calls through m_javaObject and returns false until Authenticate has run; the null check in
	/// ReportAchievement comes after this call.
	/// </summary>
	public bool IsAuthenticated()
	{
		return m_javaObject != null && m_javaObject.CallStatic<bool>("_IsAuthenticated");
	}
	
	public void Connect()
	{
		if (m_javaObject == null)
		{
			return;
		}
		m_javaObject.CallStatic("_ConnectToGooglePlay");
	}
}
