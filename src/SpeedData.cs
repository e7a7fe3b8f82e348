using UnityEngine;

/// <summary>
/// Speed and turn figures of a moving character. The inspector values serve pigs and anything else;
/// a bird (named after its type, as LauncherMagazine names it) takes them from the speed economy
/// data for the current difficulty and its rank, once that data is loaded.
/// </summary>
public class SpeedData : MonoBehaviour
{
	[Tooltip("Top speed in units per second")]
	public float m_maxSpeed = 10.0f;
	[Tooltip("Launch speed as a percentage of the top speed")]
	public float m_launchSpeedPercentage = 100.0f;
	[Tooltip("Rage launch speed as a percentage of the top speed")]
	public float m_rageSpeedPercentage = 100.0f;
	[Tooltip("Strength of the rage power")]
	public float m_powerLevel = 1.0f;
	[Tooltip("Turns at the start")]
	public int m_turnsInitial = 3;
	[Tooltip("Turns after a revive")]
	public int m_turnsRevived = 1;

	private bool m_economyValuesRead = false;

	public float GetMaxSpeed()
	{
		ReadEconomyValues();
		return m_maxSpeed;
	}

	public float GetLaunchSpeed()
	{
		ReadEconomyValues();
		return m_maxSpeed * m_launchSpeedPercentage * 0.01f;
	}

	public float GetRageSpeed()
	{
		ReadEconomyValues();
		return m_maxSpeed * m_rageSpeedPercentage * 0.01f;
	}

	public float GetPowerLevel()
	{
		ReadEconomyValues();
		return m_powerLevel;
	}

	public int GetTurnsInitial()
	{
		ReadEconomyValues();
		return m_turnsInitial;
	}

	public int GetTurnsRevived()
	{
		ReadEconomyValues();
		return m_turnsRevived;
	}

	/// <summary>
	/// Read at first use rather than in Awake, because a new bird only gets its type name after it
	/// is instantiated.
	/// </summary>
	private void ReadEconomyValues()
	{
		if (m_economyValuesRead || !SpeedEconomyMetadata.IsLoaded())
		{
			return;
		}

		BirdTypes.Birds bird = BirdTypes.GetBirdTypeFromString(name);
		if (bird == BirdTypes.Birds.NONE)
		{
			return;
		}
		m_economyValuesRead = true;

		AdaptiveDifficultySystem difficultySystem = AppSingleton<AdaptiveDifficultySystem>.GetInstance();
		BirdXPSystem xpSystem = AppSingleton<BirdXPSystem>.GetInstance();
		AdaptiveDifficultySystem.Difficulty difficulty = difficultySystem != null ? difficultySystem.GetMostRecentDifficulty() : AdaptiveDifficultySystem.Difficulty.MEDIUM;
		int rank = xpSystem != null ? xpSystem.GetBirdCurrentRank(bird) : 0;

		Maybe<SpeedEconomyMetadata.SpeedValues> values = SpeedEconomyMetadata.GetSpeedValues(bird, difficulty, rank);
		if (values.HasValue())
		{
			SpeedEconomyMetadata.SpeedValues speedValues = values.GetValue();
			m_maxSpeed = speedValues.maxSpeed;
			m_launchSpeedPercentage = speedValues.launchSpeedPercentage;
			m_rageSpeedPercentage = speedValues.rageSpeedPercentage;
			m_powerLevel = speedValues.powerLevel;
			m_turnsInitial = speedValues.moves;
			m_turnsRevived = speedValues.reviveMoves;
		}
	}
}
