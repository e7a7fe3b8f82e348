/*
 * Drives a row of rank star images from the current level's rank score thresholds. Start reads the
 * thresholds, binds a filling and a full Image for each rank from child paths, loads the room
 * count and draws zero progress. SetRankProgress then fills each star from a score, raising low
 * scores for the first star in line with how many rooms have been reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankProgressBar : MonoBehaviour 
{
	private const string k_fillingRankPrefix = "Filling/Rank";
	private const string k_fullRankPrefix = "Full/Rank";

	private int[] m_rankValues;
	private int m_numberRanks;
	private int m_numOfRooms;

	private Image[] m_fillingRankObjects = new Image[3];
	private Image[] m_fullRankObjects = new Image[3];

	private void Start()
	{
		m_rankValues = LevelEconomyMetadata.GetRanks(LevelsListSystem.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName())).GetValueOrDefault(new int[0]);
		// Only as many ranks as there are both child objects and thresholds are bound.
		m_numberRanks = Mathf.Min(transform.childCount, m_rankValues.Length);

		for(int i = 0; i < m_numberRanks; i++)
		{
			Image rankSprite = transform.FindChild(k_fillingRankPrefix + (i+1)).GetComponent<Image>();
            m_fillingRankObjects[i] = rankSprite;
            rankSprite.fillAmount = 0;

			rankSprite = transform.FindChild(k_fullRankPrefix + (i+1)).GetComponent<Image>();
            m_fullRankObjects[i] = rankSprite;
            rankSprite.fillAmount = 0;
		}

		// The room count is loaded before the SetRankProgress(0) call below, which divides by it.
		m_numOfRooms = LevelConfigUtil.Load(SceneLoadSystem.GetCurrentSceneName()).GetNumberRooms();

        SetRankProgress(0);
	}

	/// <summary>
	/// Returns the score to draw for the first star. A score above the first threshold is kept;
	/// otherwise the result is the larger of the score and the room-progress share of that
	/// threshold. Example: with 4 rooms, active index 1, in_forNextRoom true and threshold 100,
	/// (1+1)/4 = 0.5, so a score of 10 is shown as 50.
	/// </summary>
	private int GetFirstStarResolvedScore(int in_achievedScore, int in_firstRankScore, bool in_forNextRoom = false)
	{
		if(in_achievedScore > in_firstRankScore)
			return in_achievedScore;

		float progressRoomFrac = Mathf.Min((RoomSystemManager.GetInstance().GetActiveRoomIndex() + (in_forNextRoom ? 1.0f : 0.0f)) / m_numOfRooms, 1.0f);
		float progressScore = progressRoomFrac * in_firstRankScore;

		if(in_achievedScore < (int)progressScore)
			return (int)progressScore;

		return in_achievedScore;
	}

	public void SetRankProgress(float in_currentScore, bool in_forNextRoom = false)
	{
		// With no rank values there is nothing to show.
		if(m_rankValues.Length == 0)
			return;

		int resolvedScore = GetFirstStarResolvedScore((int)in_currentScore, m_rankValues[0], in_forNextRoom);

		for(int i = 0; i < m_numberRanks; i++)
		{
			if(resolvedScore >= m_rankValues[i])
			{
				m_fullRankObjects[i].fillAmount = 1.0f;
			}
			else
			{
				// Each unfinished star fills over its own span above the previous threshold. With
				// thresholds 100 and 250 and a score of 175, the second star gets
				// (175-100)/(250-100) = 0.5.
				float rankSpan = i == 0 ? m_rankValues[i] : m_rankValues[i] - m_rankValues[i - 1];
				float resolvedSpan = i == 0 ? resolvedScore : resolvedScore - m_rankValues[i - 1];

				m_fillingRankObjects[i].fillAmount = resolvedSpan / rankSpan;
			}
		}
	}

}
