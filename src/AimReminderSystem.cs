using UnityEngine;

/// <summary>
/// Shows the aiming finger guide when a bird has waited to be aimed for a while, and hides it once
/// the player aims or the reminder is switched off.
/// </summary>
public class AimReminderSystem : SceneSingleton<AimReminderSystem>
{
	private const float k_reminderDelay = 5.0f;

	private bool m_active = false;
	private bool m_showing = false;
	private float m_waitTime = 0f;

	/// <summary>
	/// in_showNow shows the guide at once instead of after the usual wait.
	/// </summary>
	public void SetAimReminderActive(bool in_active, bool in_showNow)
	{
		m_active = in_active;
		m_waitTime = in_showNow ? k_reminderDelay : 0f;
		if (!in_active)
		{
			HideReminder();
		}
	}

	void Update()
	{
		if (!m_active || m_showing)
		{
			return;
		}

		AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance();
		if (aimingSystem != null && aimingSystem.IsAiming())
		{
			m_waitTime = 0f;
			return;
		}

		m_waitTime += Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
		if (m_waitTime >= k_reminderDelay && SceneSingleton<FingerSystem>.GetInstance() != null)
		{
			m_showing = true;
			SceneSingleton<FingerSystem>.GetInstance().ShowAimGuide();
		}
	}

	private void HideReminder()
	{
		if (m_showing && SceneSingleton<FingerSystem>.GetInstance() != null)
		{
			SceneSingleton<FingerSystem>.GetInstance().HideAimGuide();
		}
		m_showing = false;
	}
}
