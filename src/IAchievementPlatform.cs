/*
 * Achievement-platform contract: authenticate, connect, report progress as current against target,
 * reset, show, and release.
 */
using UnityEngine;

public interface IAchievementPlatform
{
	void Authenticate();
	void OnRelease();

	void ReportAchievement( string in_achievementName, float in_current, float in_target );
	void ResetAchievements();

	bool IsAuthenticated();
	void ShowAchievements();

	void Connect();
}
