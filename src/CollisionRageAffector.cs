/*
 * Adds one rage point to the sibling RageStorage for each hit, whether the hit comes from Unity's
 * physics callback or from an aim-line traveller's inward-collision callback. Both paths skip the
 * increase when this component is disabled or the other object's layer is in the rage-ignore mask.
 */
using UnityEngine;

/// <summary>
/// Used to add rage when colliding with certain objects.
/// </summary>
[RequireComponent(typeof(RageStorage))]
public class CollisionRageAffector : MonoBehaviour, IAimLineTravellerInwardCollision
{
    private const int k_rageIncreaseAmount = 1;

    private RageStorage m_rageStorage;

    private void Awake()
    {
        m_rageStorage = GetComponent<RageStorage>();
    }

    /// <summary>
    /// Returns early when an aim-line traveller has already handled this collision, so a hit that
    /// also arrives through the inward callback is counted only once.
    /// </summary>
    private void OnCollisionEnter(Collision in_collision)
    {
        // Don't add rage if we're an aimlinetraveller and we've already been handled
        if (AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller(in_collision, true) || !enabled)
        {
            return;
        }

        if (LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_rageCollisionIgnore))
        {
            return;
        }

        m_rageStorage.IncreaseRage(k_rageIncreaseAmount, RageStorage.RageActionSource.GAMEPLAY);
    }

    #region IAimLineTravellerInwardCollision implementation

    public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
    {
        if (!enabled || LayerUtils.IsLayerInMask(in_data.GetLayer(), LayerMaskConstants.k_rageCollisionIgnore))
        {
            return;
        }

        m_rageStorage.IncreaseRage(k_rageIncreaseAmount, RageStorage.RageActionSource.GAMEPLAY);
    }

    #endregion
}
