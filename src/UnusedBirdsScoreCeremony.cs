using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// At the end of a room, pays a bonus for each bird still in the room's magazine, one after another
/// at the launcher, then carries on.
/// </summary>
public class UnusedBirdsScoreCeremony : SceneSingleton<UnusedBirdsScoreCeremony>
{
	private const string k_scoreFile = "UnusedBirdScores";
	private const float k_delayPerBird = 0.5f;

	public void PlayUnusedBirdsCeremony(Action in_onComplete)
	{
		StartCoroutine(PlayCeremony(in_onComplete));
	}

	private IEnumerator PlayCeremony(Action in_onComplete)
	{
		Maybe<LauncherMagazine> magazine = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
		int unusedBirds = magazine.HasValue() ? magazine.GetValue().GetTotalRemaining() : 0;
		LevelScoreSystem scoreSystem = SceneSingleton<LevelScoreSystem>.GetInstance();
		LevelScoreSystem.GeneralScoreData score = scoreSystem.GetGeneralScoreData(k_scoreFile);
		Vector3 position = SceneSingleton<LauncherSystem>.GetInstance().GetLauncherPosition();
		// A ceremony ends after its caller has set up, even with no birds to pay for.
		yield return null;

		for (int i = 0; i < unusedBirds; i++)
		{
			scoreSystem.AddScore(score.General, position);
			yield return new WaitForSeconds(k_delayPerBird);
		}

		if (in_onComplete != null)
		{
			in_onComplete();
		}
	}
}
