/*
 * Plays a pig's fright or taunt by firing an Animator trigger in its children and, when a sound id
 * is set, playing that sound.
 */
using UnityEngine;

/// <summary>
/// View of a pig: it cowers when a bird comes near and taunts when the bird has gone by.
/// </summary>
public class PigViewController : RoomBehaviour
{
	private const string k_frightStateTrigger = "ToFright";
	private const string k_tauntStateTrigger = "ToTaunt";

	[Tooltip("Id of the 'Fright' sound effect in audio bank")]
	public string m_frightSfxId = string.Empty;
	[Tooltip("Id of the 'Taunt' sound effect in audio bank")]
	public string m_tauntSfxId = string.Empty;

	private Animator m_animator;

	protected sealed override void OnRoomAwake()
	{
		m_animator = GetComponentInChildren<Animator>();
	}

	public void ShowFright()
	{
		Show(k_frightStateTrigger, m_frightSfxId);
	}

	public void ShowTaunt()
	{
		Show(k_tauntStateTrigger, m_tauntSfxId);
	}

	private void Show(string in_trigger, string in_sfxId)
	{
		// Looks the Animator up again if Show runs before OnRoomAwake has found one. When there is
		// still none, the trigger is skipped but the sound still plays.
		if (m_animator == null)
		{
			m_animator = GetComponentInChildren<Animator>();
		}
		if (m_animator != null)
		{
			m_animator.SetTrigger(in_trigger);
		}
		if (!string.IsNullOrEmpty(in_sfxId) && AppSingleton<AudioSystem>.GetInstance() != null)
		{
			AppSingleton<AudioSystem>.GetInstance().Play(in_sfxId);
		}
	}
}
