/*
 * Registers the CollisionFootprint found on this object or its parents with the footprint
 * visibility system on start, and deregisters it on destroy, skipping deregistration when no
 * system instance is returned.
 */
using UnityEngine;

public class TrickshotObject : RoomBehaviour {

    private CollisionFootprint m_collisionFootprint;

    #region Unity lifecycle
    override protected void OnRoomStart() {
        m_collisionFootprint = gameObject.GetComponentInParent<CollisionFootprint>();
        SceneSingleton<FootprintVisibilitySystem>.GetInstance().RegisterCollisionFootprint(m_collisionFootprint);
    }

    override protected void OnObjectDestroy() {
        FootprintVisibilitySystem footprintVisibilitySystem = SceneSingleton<FootprintVisibilitySystem>.GetInstance();
        if (footprintVisibilitySystem != null) {
            footprintVisibilitySystem.DeregisterCollisionFootprint(m_collisionFootprint);
        }
    }
    #endregion
}
