/*
 * Decides whether an incoming object can finish the delivery objective: it qualifies when the
 * Mailbox on the same object would accept at least as many items from it as the objective system
 * still needs.
 */
using UnityEngine;


public class MailboxFinalObjectiveOrigin : FinalObjectiveOrigin {
    private Mailbox m_mailbox;

    override protected void OnRoomAwake() {
        m_mailbox = GetComponent<Mailbox>();
    }

    public override bool IsIncomingObjectQualifiedToCompleteObjective( GameObject in_object)
    {
        int amountRequiredToComplete = (int)AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingObjectiveTargets();
        int amountReceived = m_mailbox.TestReceive( in_object );
        return amountReceived >= amountRequiredToComplete;
    }

    public override ObjectiveUtils.ObjectiveTypes GetObjectiveType() {
        return ObjectiveUtils.ObjectiveTypes.DELIVERY;
    }
}
