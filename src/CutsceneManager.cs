using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the level's cutscenes by name, one at a time. Sequences run in game time for their
/// timing (one frame when the scene gives none); views hold until stopped or replaced. However a
/// cutscene ends - its time is up, it is stopped, or another is requested - its completion runs.
/// Aiming is held off while a sequence plays.
/// </summary>
public class CutsceneManager : SceneSingleton<CutsceneManager>
{
	public enum Name
	{
		LEVEL_INTRO,
		ROOM_ENTRY,
		NEXT_ROOM,
		SPAWN_BIRD,
		NEXT_TURN,
		RAGE_ACTIVATING,
		REVIVE_BIRD,
		WHOLE_ROOM_VIEW,
		EXTRA_MOVE,
		FINAL_OBJECTIVE,
		WIN_SEQUENCE,
		MYSTERY_BOX_SEQUENCE,
		ASK_REVIVE,
		FAIL_SEQUENCE
	}

	[Serializable]
	public class Timing
	{
		public Name m_name;
		public float m_duration;
	}

	/// <summary>
	/// The views: the fail sequence, for one, waits for the player's choice, which stops it.
	/// </summary>
	private static readonly Name[] k_views =
	{
		Name.WHOLE_ROOM_VIEW, Name.EXTRA_MOVE, Name.FINAL_OBJECTIVE, Name.WIN_SEQUENCE,
		Name.MYSTERY_BOX_SEQUENCE, Name.ASK_REVIVE, Name.FAIL_SEQUENCE
	};

	[Tooltip("How long each sequence runs, in seconds of game time")]
	public Timing[] m_timings = new Timing[0];

	private bool m_isPlaying;
	private Name m_currentName;
	private Action m_currentOnComplete;
	private Coroutine m_currentSequence;

	public void Request(Name in_name, Action in_onComplete = null)
	{
		// A completion may request a cutscene of its own; that one is ended as well.
		while (m_isPlaying)
		{
			EndCurrent();
		}

		m_isPlaying = true;
		m_currentName = in_name;
		m_currentOnComplete = in_onComplete;
		OnPlayingChanged(in_name, true);
		if (Array.IndexOf(k_views, in_name) < 0)
		{
			m_currentSequence = StartCoroutine(RunSequence(GetDuration(in_name)));
		}
	}

	public void StopIfPlaying(Name in_name)
	{
		if (m_isPlaying && m_currentName == in_name)
		{
			EndCurrent();
		}
	}

	/// <summary>
	/// Going to the background may bring up the pause menu unless a sequence is playing.
	/// </summary>
	public bool ShouldPauseForApplicationBackgrounding()
	{
		return !IsSequencePlaying();
	}

	private bool IsSequencePlaying()
	{
		return m_isPlaying && Array.IndexOf(k_views, m_currentName) < 0;
	}

	private float GetDuration(Name in_name)
	{
		for (int i = 0; i < m_timings.Length; i++)
		{
			if (m_timings[i].m_name == in_name)
			{
				return m_timings[i].m_duration;
			}
		}
		return 0f;
	}

	private IEnumerator RunSequence(float in_duration)
	{
		yield return null;
		if (in_duration > 0f)
		{
			yield return new WaitForSeconds(in_duration);
		}
		m_currentSequence = null;
		EndCurrent();
	}

	private void EndCurrent()
	{
		Name name = m_currentName;
		Action onComplete = m_currentOnComplete;
		if (m_currentSequence != null)
		{
			StopCoroutine(m_currentSequence);
		}
		m_isPlaying = false;
		m_currentOnComplete = null;
		m_currentSequence = null;
		OnPlayingChanged(name, false);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// The bird selection panels follow the bird spawn sequence.
	/// </summary>
	private void OnPlayingChanged(Name in_name, bool in_started)
	{
		AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance();
		if (aimingSystem != null)
		{
			aimingSystem.SetAimingDisabledByCutscene(IsSequencePlaying());
		}

		// The win sequence view is the win screen's ceremony.
		if (in_name == Name.WIN_SEQUENCE && in_started && SceneSingleton<WinSequenceController>.GetInstance() != null)
		{
			SceneSingleton<WinSequenceController>.GetInstance().Activate();
		}
		// The mystery box sequence view is the board of boxes that follows it; the level's power-up
		// bar makes way for it, and comes back only to take a power-up prize.
		if (in_name == Name.MYSTERY_BOX_SEQUENCE && in_started && SceneSingleton<MysteryBoxSystem>.GetInstance() != null)
		{
			if (SceneSingleton<UIPowerupSelectionController>.GetInstance() != null)
			{
				SceneSingleton<UIPowerupSelectionController>.GetInstance().SetPanelDisplay(UIPowerupSelectionController.DisplayState.HIDDEN, null, true);
			}
			SceneSingleton<MysteryBoxSystem>.GetInstance().Activate();
		}
		if (in_name != Name.SPAWN_BIRD)
		{
			return;
		}
		UIPowerupSelectionController powerupSelection = SceneSingleton<UIPowerupSelectionController>.GetInstance();
		UIBirdSelectionController birdSelection = SceneSingleton<UIBirdSelectionController>.GetInstance();
		if (powerupSelection != null)
		{
			if (in_started)
			{
				powerupSelection.OnBirdSpawnCutsceneStarted();
			}
			else
			{
				powerupSelection.OnBirdSpawnCutsceneFinished();
			}
		}
		if (birdSelection != null && !in_started)
		{
			birdSelection.OnBirdSpawnCutsceneFinished();
		}
		// The spawned bird takes its place on the launcher, ready to be aimed.
		LauncherSystem launcher = SceneSingleton<LauncherSystem>.GetInstance();
		if (launcher != null && !in_started && launcher.GetCurrentLaunchable().HasValue())
		{
			launcher.BeginAiming();
		}
	}
}
