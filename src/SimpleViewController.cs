/*
 * Plays a view through its Animator. Play may fire a sound effect from the app audio system and
 * then sets the "ToPlaying" trigger, while Stop jumps straight to the "Stop" state.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SimpleViewController : RoomBehaviour
{
	[Tooltip("Id of sound effect in audio bank that should be played when the animation is played")]
	public string m_sfxId;

	const string k_playingStateTrigger = "ToPlaying";
	const string k_StopState = "Stop";

	Animator m_animator;

	protected sealed override void OnRoomAwake()
	{
		Initialise();
	}

	void Initialise()
	{
		m_animator = GetComponent<Animator>();
	}

	public void Play()
	{
		// The Animator is fetched lazily, so Play and Stop work even if they are called before
		// OnRoomAwake.
		if (m_animator == null)
		{
			Initialise();
		}

		if (AppSingleton<AudioSystem>.GetInstance() != null && m_sfxId != string.Empty)
		{
			AppSingleton<AudioSystem>.GetInstance().Play(m_sfxId);
		}

		m_animator.SetTrigger(k_playingStateTrigger);
	}

	public void Stop()
	{
		if (m_animator == null)
		{
			Initialise();
		}

		m_animator.Play(k_StopState);
	}
}
