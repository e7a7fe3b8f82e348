/*
 * Abstract base for scene objects that report objective progress through two events: a "will
 * progress" preview and the actual progress, each carrying an amount, a key and a world position.
 * Subclasses call WillNotify and Notify; the key is the ObjectDisplayName key, or the GameObject
 * name when that key is empty.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectDisplayName))]
public abstract class ObjectiveProgressNotifier : DeferredResponse
{
	/// <summary>
	/// ObjectiveSystem only subscribes notifiers whose type is listed in
	/// ObjectiveUtils.k_applicableTypes for the room's objective.
	/// </summary>
	public enum ObjectiveAffectType
	{
		RAMPAGE,
		NORMAL,
		DELIVERY,
		ALL
	}

	public delegate void NotifyProgressDelegate(int in_progressedBy, string in_key, Vector3 in_position);
	public event NotifyProgressDelegate OnProgressNotified;
	public event NotifyProgressDelegate OnWillProgressNotified;

	private ObjectDisplayName m_displayName;

	public ObjectiveAffectType m_objectiveNotificationType;

	/// <summary>
	/// Sealed so subclasses cannot skip caching the ObjectDisplayName that both notify methods
	/// read.
	/// </summary>
	protected sealed override void OnDeferredAwake()
	{
		m_displayName = GetComponent<ObjectDisplayName>();
	}

	protected void WillNotify(int in_progressedBy=1)
	{
		if (OnWillProgressNotified != null)
		{
			string keyToUse = string.IsNullOrEmpty(m_displayName.DisplayNameKey) ? name : m_displayName.DisplayNameKey;
			OnWillProgressNotified.Invoke(in_progressedBy, keyToUse, transform.position);
		}
	}

	protected void Notify(int in_progressedBy = 1)
	{
		if (OnProgressNotified != null)
		{
			string keyToUse = string.IsNullOrEmpty(m_displayName.DisplayNameKey) ? name : m_displayName.DisplayNameKey;
			OnProgressNotified.Invoke(in_progressedBy, keyToUse, transform.position);
		}
	}

	/// <summary>
	/// Marks this response as affected by the TIME and STICKY rules.
	/// </summary>
	public override void InitDeferredResponse()
	{
		SetAffectedRules(DeferredResponse.AffectedBy.TIME, true);
		SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
	}
}
