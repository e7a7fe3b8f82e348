using UnityEngine;

/// <summary>
/// Something that can hold back the end of a lost level, such as a ceremony still playing. A rule
/// registers with DelayLevelEndState while it is enabled.
/// </summary>
public abstract class DelayLevelEndRule : MonoBehaviour
{
	public abstract bool ShouldDelayLevelEnd();

	public virtual void OnDelayLevelEndStateActive()
	{
	}

	public virtual void OnDelayLevelEndStateInactive()
	{
	}

	protected virtual void OnEnable()
	{
		DelayLevelEndState state = SceneSingleton<DelayLevelEndState>.GetInstance();
		if (state != null)
		{
			state.AddRule(this);
		}
	}

	protected virtual void OnDisable()
	{
		DelayLevelEndState state = SceneSingleton<DelayLevelEndState>.GetInstance();
		if (state != null)
		{
			state.RemoveRule(this);
		}
	}
}
