/*
 * Reports one unit of objective progress for its TotemPoleController in two steps. A pending
 * notice is sent when destruction begins and a committed one when it completes, and each handler
 * unsubscribes itself so it fires only once.
 */
using UnityEngine;

/// This component uses the destruction state
/// of a totem pole to track objective progress.
[RequireComponent(typeof(TotemPoleController))]
public class TotemDestroyedObjectiveEvent : ObjectiveProgressNotifier
{
    private TotemPoleController m_totemController = null;

    protected sealed override void OnRoomStart()
    {
        m_totemController = GetComponent<TotemPoleController>();
        m_totemController.OnTotemWillDestroy += this.OnTotemWillDestroy;
        m_totemController.OnTotemDestroyed += this.OnTotemDestroyed;
    }

    private void OnTotemWillDestroy()
    {
        // Announces the pending progress.
        WillNotify(1);
        m_totemController.OnTotemWillDestroy -= this.OnTotemWillDestroy;
    }

    private void OnTotemDestroyed()
    {
        Notify(1);
        // The event name is suffixed with this object's name, so listeners can tell individual
        // totems apart.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TotemObjectiveDestroyed_" + gameObject.name);
        m_totemController.OnTotemDestroyed -= this.OnTotemDestroyed;
    }
    
}
