using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the Wheel of Fortune outcome of the level being played and applies it room by room: the
/// wind blows, or TNT or random boxes drop through the WOFDropGenerator.
/// </summary>
[RequireComponent(typeof(WOFDropGenerator))]
public class WoFDataSystem : AppSingleton<WoFDataSystem>
{
	/// <summary>
	/// Tutorial frames can hold the spin back until a later frame resumes it, and can choose the
	/// outcome by its OutcomeType name; the choice stays until ResetCommands.
	/// </summary>
	public class Command
	{
		public bool DeferSpinWheel;
		public bool ResumeSpinWheel;
		public string ForceOutcome;
	}

	/// <summary>
	/// Share, in percent, of the level's drop locations that a TNT or random drop fills.
	/// </summary>
	private const int k_dropPercent = 100;

	public event Action OnApplyComplete = () => { };

	private Maybe<WoFOutcome.OutcomeType> m_currentOutcome = Maybe<WoFOutcome.OutcomeType>.None();
	private Maybe<WoFOutcome.OutcomeType> m_forcedOutcome = Maybe<WoFOutcome.OutcomeType>.None();
	private HashSet<WoFOutcome.OutcomeType> m_seenOutcomes = new HashSet<WoFOutcome.OutcomeType>();
	private bool m_deferSpinWheel;
	private bool m_respinOnIntro;
	private WOFDropGenerator m_dropGenerator;

	public override void OnAwake()
	{
		m_dropGenerator = GetComponent<WOFDropGenerator>();
	}

	/// <summary>
	/// Only saga map levels spin, and only once an outcome other than NONE is available there.
	/// </summary>
	public bool ShouldSpinOnLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		return in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL
			&& WoFUtils.GetAvailableOutcomesForLevel(in_levelInfo.LevelName).Count > 1;
	}

	public WoFEconomyMetadata.LevelOutcomes GetAvailableOutcomes(LevelsListSystem.LevelInfo in_levelInfo)
	{
		AdaptiveDifficultySystem.Difficulty difficulty = AppSingleton<AdaptiveDifficultySystem>.GetInstance().GetLevelDifficulty(in_levelInfo);
		return WoFEconomyMetadata.GetPossibleLevelOutcomes(in_levelInfo, difficulty);
	}

	/// <summary>
	/// A forced outcome wins when the wheel holds it; otherwise one type is drawn by weight.
	/// </summary>
	public WoFOutcome.OutcomeType GenerateOutcomeForLevel(WoFEconomyMetadata.LevelOutcomes in_outcomes)
	{
		if (in_outcomes.m_types.Length == 0)
		{
			return WoFOutcome.OutcomeType.NONE;
		}
		if (m_forcedOutcome.HasValue() && Array.IndexOf(in_outcomes.m_types, m_forcedOutcome.GetValue()) >= 0)
		{
			return m_forcedOutcome.GetValue();
		}
		int[] picked = MathUtils.GetWeightedRandomIndicesFromArray(in_outcomes.m_types, 1, (in_type, in_index) => in_outcomes.m_weights[in_index]);
		return in_outcomes.m_types[picked[0]];
	}

	public void SetCurrentOutcome(WoFOutcome.OutcomeType in_outcome)
	{
		m_currentOutcome = Maybe<WoFOutcome.OutcomeType>.Some(in_outcome);
	}

	public Maybe<WoFOutcome.OutcomeType> GetCurrentOutcome()
	{
		return m_currentOutcome;
	}

	public void ClearCurrentOutcome()
	{
		m_currentOutcome = Maybe<WoFOutcome.OutcomeType>.None();
	}

	public void SetHasSeen(WoFOutcome.OutcomeType in_outcome)
	{
		m_seenOutcomes.Add(in_outcome);
	}

	public bool HasSeen(WoFOutcome.OutcomeType in_outcome)
	{
		return m_seenOutcomes.Contains(in_outcome);
	}

	/// <summary>
	/// The wheel has stopped, so the outcome it landed on counts as seen.
	/// </summary>
	public void OnSpinComplete()
	{
		if (m_currentOutcome.HasValue())
		{
			SetHasSeen(m_currentOutcome.GetValue());
		}
	}

	public bool GetDeferSpinWheel()
	{
		return m_deferSpinWheel;
	}

	/// <summary>
	/// The level card closed without the level being played, so its outcome is dropped.
	/// </summary>
	public void KillLevelCard()
	{
		ClearCurrentOutcome();
	}

	/// <summary>
	/// A replayed level gets a fresh outcome at its intro, drawn without showing the wheel.
	/// </summary>
	public void OnRestart()
	{
		m_dropGenerator.Reset();
		m_respinOnIntro = m_currentOutcome.HasValue();
	}

	public void OnLevelComplete()
	{
		m_dropGenerator.Reset();
		m_respinOnIntro = false;
	}

	public bool WillSpin()
	{
		return m_respinOnIntro;
	}

	public IEnumerator RespinAndApplyOutcome()
	{
		m_respinOnIntro = false;
		LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
		SetCurrentOutcome(GenerateOutcomeForLevel(GetAvailableOutcomes(levelInfo)));
		OnSpinComplete();
		// One frame passes so the HUD that the caller shows is up before the outcome lands.
		yield return null;
		ApplyGeneratedOutcome(true);
	}

	/// <summary>
	/// Applies the outcome to the room just entered and raises OnApplyComplete once it has landed.
	/// A drop is spread over the level's rooms when the first room is entered.
	/// </summary>
	public void ApplyGeneratedOutcome(bool in_firstRoom)
	{
		WoFOutcome.OutcomeType outcome = m_currentOutcome.GetValueOrDefault(WoFOutcome.OutcomeType.NONE);
		switch (outcome)
		{
			case WoFOutcome.OutcomeType.WIND:
			{
				WindSystem.Direction direction = (WindSystem.Direction)UnityEngine.Random.Range(0, (int)WindSystem.Direction.TOTAL);
				SceneSingleton<WindSystem>.GetInstance().StartWind(direction, WindSystem.Strength.MEDIUM);
				OnApplyComplete();
				break;
			}
			case WoFOutcome.OutcomeType.TNT:
			case WoFOutcome.OutcomeType.RANDOM:
			{
				if (in_firstRoom)
				{
					LuckyDropType dropType = (outcome == WoFOutcome.OutcomeType.TNT) ? LuckyDropType.TNT : LuckyDropType.RANDOM;
					m_dropGenerator.InitialiseDrop(dropType, k_dropPercent);
				}
				// Rooms are numbered from 1, the generator's drop counts from 0.
				int roomIndex = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber() - 1;
				m_dropGenerator.DoNextDrop(roomIndex, () => OnApplyComplete());
				break;
			}
			default:
				OnApplyComplete();
				break;
		}
	}

	public void ExecuteCommand(Command in_command)
	{
		if (in_command.DeferSpinWheel)
		{
			m_deferSpinWheel = true;
		}
		if (in_command.ResumeSpinWheel)
		{
			m_deferSpinWheel = false;
		}
		WoFOutcome.OutcomeType forced;
		if (Enum.TryParse(in_command.ForceOutcome, out forced))
		{
			m_forcedOutcome = Maybe<WoFOutcome.OutcomeType>.Some(forced);
		}
	}

	public void ResetCommands()
	{
		m_deferSpinWheel = false;
		m_forcedOutcome = Maybe<WoFOutcome.OutcomeType>.None();
	}

	public void Debug_ClearDropGenerator()
	{
		m_dropGenerator.Debug_Clear();
	}
}
