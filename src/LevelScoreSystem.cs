using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the level's score and its multiplier. Score values come from data files under
/// Resources/Scores, named by the objects that award them; a missing file awards nothing. The rank
/// is the number of the level's rank thresholds that the score has reached.
/// </summary>
public class LevelScoreSystem : SceneSingleton<LevelScoreSystem>
{
	private const string k_scoreDataPath = "Scores/";

	/// <summary>
	/// One award: its points, whether it raises the multiplier, and whether it is paid at face
	/// value whatever the multiplier.
	/// </summary>
	public class ScoreEffects
	{
		public int Score;
		public bool IncreasesMultiplier;
		public bool IgnoreMultiplier;
	}

	public class GeneralScoreData
	{
		public ScoreEffects General = new ScoreEffects();
	}

	public class CollidableScoreData
	{
		public ScoreEffects Collision = new ScoreEffects();
		public ScoreEffects Damage = new ScoreEffects();
		public ScoreEffects Destruction = new ScoreEffects();
	}

	/// <summary>
	/// Both pass the old and the new value.
	/// </summary>
	public event Action<int, int> OnScoreChanged = (in_old, in_new) => { };
	public event Action<int, int> OnMultiplierChanged = (in_old, in_new) => { };

	private int m_score = 0;
	private int m_multiplier = 1;
	private int[] m_rankValues;

	private Dictionary<string, GeneralScoreData> m_generalScoreData = new Dictionary<string, GeneralScoreData>();
	private Dictionary<string, CollidableScoreData> m_collidableScoreData = new Dictionary<string, CollidableScoreData>();

	public int Score
	{
		get { return m_score; }
	}

	public GeneralScoreData GetGeneralScoreData(string in_fileName)
	{
		GeneralScoreData data;
		if (!m_generalScoreData.TryGetValue(in_fileName, out data))
		{
			data = JsonUtils.ParseJsonFileFromAssetBundle<GeneralScoreData>(k_scoreDataPath + in_fileName, JsonUtils.LoadType.LOCAL).GetValueOrDefault(new GeneralScoreData());
			m_generalScoreData[in_fileName] = data;
		}
		return data;
	}

	public CollidableScoreData GetCollidableScoreData(string in_fileName)
	{
		CollidableScoreData data;
		if (!m_collidableScoreData.TryGetValue(in_fileName, out data))
		{
			data = JsonUtils.ParseJsonFileFromAssetBundle<CollidableScoreData>(k_scoreDataPath + in_fileName, JsonUtils.LoadType.LOCAL).GetValueOrDefault(new CollidableScoreData());
			m_collidableScoreData[in_fileName] = data;
		}
		return data;
	}

	/// <summary>
	/// Pays in_effects.Score times the multiplier (once when IgnoreMultiplier), then raises the
	/// multiplier if the award says so. The points are shown at in_position plus in_textOffset
	/// when in_showText is set and the room has a ScoreTextSystem.
	/// </summary>
	public void AddScore(ScoreEffects in_effects, Vector3 in_position, bool in_showText = true, Vector3 in_textOffset = default(Vector3))
	{
		if (in_effects == null)
		{
			return;
		}

		int points = in_effects.Score * (in_effects.IgnoreMultiplier ? 1 : m_multiplier);
		if (points != 0)
		{
			int oldScore = m_score;
			m_score += points;
			OnScoreChanged(oldScore, m_score);

			if (in_showText)
			{
				Maybe<ScoreTextSystem> scoreText = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<ScoreTextSystem>();
				if (scoreText.HasValue())
				{
					scoreText.GetValue().ShowScore(points, in_position + in_textOffset);
				}
			}
		}

		if (in_effects.IncreasesMultiplier)
		{
			SetMultiplier(m_multiplier + 1);
		}
	}

	public void ResetMultiplier()
	{
		SetMultiplier(1);
	}

	private void SetMultiplier(int in_multiplier)
	{
		if (in_multiplier == m_multiplier)
		{
			return;
		}
		int oldMultiplier = m_multiplier;
		m_multiplier = in_multiplier;
		OnMultiplierChanged(oldMultiplier, m_multiplier);
	}

	/// <summary>
	/// Score thresholds of the level's ranks, lowest first; empty when the level has none.
	/// </summary>
	public int[] GetRankValues()
	{
		if (m_rankValues == null)
		{
			LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
			m_rankValues = LevelEconomyMetadata.GetRanks(levelInfo).GetValueOrDefault(new int[0]);
		}
		return m_rankValues;
	}

	public int GetCurrentRank()
	{
		int[] rankValues = GetRankValues();
		int rank = 0;
		while (rank < rankValues.Length && m_score >= rankValues[rank])
		{
			rank++;
		}
		return rank;
	}
}
