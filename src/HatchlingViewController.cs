using UnityEngine;
/// <summary>
/// Manages animation states for the hatchling.
/// </summary>
public class HatchlingViewController : RoomBehaviour {
    // All of the trigger names that the particular states should listen to. This class
    // will call the chosen trigger when the given event is fired by the fetch item.
    private const string k_idleStateTrigger = "ToIdle";
    private const string k_walkStateTrigger = "ToWalk";
    private const string k_happyStateTrigger = "ToHappy";

    private Animator m_animator;
    private MailCollectable m_mailCollectable;


    /// <summary>
    /// Handlers are attached in Awake, before any Start runs, so events raised from other objects'
    /// Start calls still reach the animator.
    /// </summary>
    override protected void OnRoomAwake() {
        m_animator = GetComponentInChildren<Animator>();
        m_mailCollectable = GetComponentInChildren<MailCollectable>();

        m_animator.SetTrigger(k_idleStateTrigger);

        // Attach to the delegates on the fetch item to set the appropriate state when the
        // various events occur.
        m_mailCollectable.OnDropped += () => { m_animator.SetTrigger(k_idleStateTrigger); };
        // Each mail event maps to a single trigger: dropped goes to idle, delivered to happy,
        // picked up to walk.
        m_mailCollectable.OnDelivered += () => { m_animator.SetTrigger(k_happyStateTrigger); };
        m_mailCollectable.OnPickedUp += () => { m_animator.SetTrigger(k_walkStateTrigger); };
    }
}
