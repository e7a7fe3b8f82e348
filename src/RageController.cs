/*
 * Base for a bird's rage power. Subclasses must implement StartRage and may override the aiming,
 * activation and end hooks, which do nothing here. The three audio ids default to empty and are
 * set per bird. The Red and Terence controllers play the shared generic launch sound alongside
 * m_launchRageSfxId.
 */
using UnityEngine;

public abstract class RageController : DeferredResponse
{
	[Tooltip("Id of 'LaunchRage' sound effect in audio bank")]
	public string m_launchRageSfxId = string.Empty;
	[Tooltip("Id of 'RageBuildUp' Voice effect in audio bank")]
	public string m_launchRageBuildUpVoiceId = string.Empty;
	[Tooltip("Id of 'RageBuildUp' sound effect in audio bank")]
	public string m_launchRageBuildUpSfxId = string.Empty;
	protected string m_genericlaunchRageSfxId = "GenericLaunchRage";

	public virtual void OnRageEnded()
	{
	}

	public virtual void StartRageAiming()
	{
	}

	public virtual void CancelRageAiming()
	{
	}

	public virtual void OnRageActivating()
	{
	}

	public abstract void StartRage(AimLine in_aimLine);

	public virtual void UpdateRageAiming(AimLine in_aimLine, float in_distance)
	{
	}
}
