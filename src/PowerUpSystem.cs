/*
 * Tracks the single active power-up for the current launchable. Apply toggles: requesting the
 * active type removes it, and any other type replaces the active one with a freshly instantiated
 * prefab parented to the current launchable. It then subscribes ConsumeAppliedPowerup to that
 * launchable's launch event. On launch, consumption removes one item from the staging inventory,
 * falling back to the player inventory, then fires analytics and OnPowerupConsumed and
 * unsubscribes. CancelPowerup releases and destroys the active power-up only when the requested
 * type matches.
 */
using UnityEngine;

public class PowerUpSystem : SceneSingleton<PowerUpSystem>
{
    public delegate void PowerupConsumed(InventoryItemType powerupType);
    /// <summary>
    /// Raised after every consumption attempt, even when neither storage held the item, because the
    /// fallback removal's result is not checked.
    /// </summary>
    public event PowerupConsumed OnPowerupConsumed;

    Launchable m_currentLaunchable;
    /// <summary>
    /// Remembers which launchable is already subscribed so reapplying on the same ball does not
    /// subscribe twice; consumption clears it so the next Apply subscribes again.
    /// </summary>
    Launchable m_previousLaunchable;

    /// <summary>
    /// Can hold a Some whose value compares equal to null, for example after the object was
    /// destroyed; CancelPowerup clears that case without calling OnRelease.
    /// </summary>
    Maybe<PowerUp> m_activePowerUp = Maybe<PowerUp>.None();

    public void Apply(InventoryItemType in_powerType)
    {
        // If we are trying to re-apply the same powerup, cancel the current one
        if (GetActivePowerUp().HasValue() && GetActivePowerUp().GetValue() != null)
        {
            // Applying ICEWAND while ICEWAND is active removes it and returns before any launch
            // subscription is made.
            if (in_powerType == GetActivePowerUpType().GetValue())
            {
                RemoveActivePowerUp();
                return;
            }
        }

        // Script will remove any active powerups before applying a new one
        RemoveActivePowerUp();

        // Powerup Application
        ApplyPowerUp(in_powerType);

        Maybe<GameObject> currLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
        // Assumes a current launchable exists; GetValue is called without checking.
        m_currentLaunchable = currLaunchable.GetValue().GetComponent<Launchable>();

        // If we applied the powerup to the same ball, don't attach the delegate again
        if (m_currentLaunchable != m_previousLaunchable)
        {
            m_currentLaunchable.OnLaunched += ConsumeAppliedPowerup;
            m_previousLaunchable = m_currentLaunchable;
        }
    }

    void ConsumePowerUp(InventoryItemType in_powerType, int in_amount = 1)
    {
        InventoryStorage stagingStorage = SceneSingleton<StagingInventory>.GetInstance().GetStorage();
        // Staged items are spent first; the player inventory is only used when staging has none to
        // remove.
        if (!InventoryStorageUtils.TryRemoveItem(stagingStorage, in_powerType, in_amount))
        {
            InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
            InventoryStorageUtils.TryRemoveItem(storage, in_powerType, in_amount);
        }
        if ( OnPowerupConsumed != null ) {
            OnPowerupConsumed( in_powerType );
        }
    }

    public void ConsumeAppliedPowerup()
    {
        if (m_activePowerUp.HasValue())
        {
            // Reads the type from the live power-up, so a power-up cancelled before launch
            // produces no consumption.
            FireAnalyticsEventForConsumedPowerUp(m_activePowerUp.GetValue().PowerUpType);

            ConsumePowerUp(m_activePowerUp.GetValue().PowerUpType, 1);

            // Detach from the delgate
            if (m_currentLaunchable != null)
            {
                m_currentLaunchable.OnLaunched -= ConsumeAppliedPowerup;
            }
            m_previousLaunchable = null;

            SceneSingleton<UIPowerupSelectionController>.GetInstance().RefreshList();
        }
    }

    public void FireAnalyticsEventForConsumedPowerUp(InventoryItemType in_powerType)
    {
        switch (in_powerType)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.AIMLINE_USED);
                break;
            case InventoryItemType.POWERUP_WARP:
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.WARP_USED);
                break;
            case InventoryItemType.POWERUP_STICKY:
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.STICKY_USED);
                break;
            case InventoryItemType.POWERUP_ICEWAND:
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ICE_WAND_USED);
                break;
            case InventoryItemType.POWERUP_BOUNCY:
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.SUPER_BOUNCE_USED);
                break;
            default:
                LogUtils.ErrorLog(GetType() + "::FireAnalyticsEventForConsumedPowerUp - No case for type: " + in_powerType);
                break;
        }
    }

    void ApplyPowerUp(InventoryItemType in_powerType)
    {
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.POWERUP_USED, in_powerType.ToString());
        // An unhandled type leaves this empty, so nothing is instantiated and the active power-up
        // stays None after Apply's removal.
        string resourcePrefabPath = string.Empty;
        switch (in_powerType)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                resourcePrefabPath = AimlinePowerUp.ResourcePrefab;
                break;
            case InventoryItemType.POWERUP_WARP:
                resourcePrefabPath = WarpPowerup.ResourcePrefab;
                break;
            case InventoryItemType.POWERUP_STICKY:
                resourcePrefabPath = StickyPowerUp.ResourcePrefab;
                break;
            case InventoryItemType.POWERUP_ICEWAND:
                resourcePrefabPath = IceWand.ResourcePrefab;
                break;
            case InventoryItemType.POWERUP_BOUNCY:
                resourcePrefabPath = BouncyPowerUp.ResourcePrefab;
                break;
            default:
                LogUtils.ErrorLog(GetType() + "::ApplyPowerUp - No case for type: " + in_powerType);
                break;
        }
        if (!string.IsNullOrEmpty(resourcePrefabPath))
        {
            GameObject powerPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(resourcePrefabPath);
            Maybe<GameObject> currLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
            PowerUp script = Object.Instantiate(powerPrefab).GetComponent<PowerUp>();

            // Set the PowerUp as a child of the active launchable and make it centered
            script.transform.SetParent(currLaunchable.GetValue().transform);
            script.transform.localPosition = Vector3.zero;
            script.transform.localScale = Vector3.one;
            script.transform.localRotation = Quaternion.identity;

            // The power level is 1 if player or staged storage holds at least one buff item for
            // this power-up, otherwise 0; it indexes the per-level metadata.
            bool isPowerUpBuffed = InventoryStorageUtils.GetPlayerAndStagedStorageCount(script.PowerUpBuffType) > 0;
            int powerLevel = isPowerUpBuffed ? 1 : 0;

            script.Init(powerLevel);

            // Recorded only after Init succeeds, so the power-up is not treated as active until it
            // is set up.
            m_activePowerUp = Maybe<PowerUp>.Some(script);

            SceneSingleton<PowerupOverlayController>.GetInstance().SetOverlayForPowerup(in_powerType);
        }
    }

    public void CancelPowerup(InventoryItemType in_powerupType)
    {
        if (!IsPowerUpActive())
        {
            return;
        }
        if (m_activePowerUp.GetValue() == null)
        {
            m_activePowerUp = Maybe<PowerUp>.None();
            return;
        }
        // A mismatched type leaves the active power-up untouched.
        if (m_activePowerUp.GetValue().PowerUpType == in_powerupType)
        {
            PowerUp powerup = m_activePowerUp.GetValue();
            // OnRelease runs before Destroy so it can still reach its parent's components and
            // unsubscribe.
            powerup.OnRelease();
            Destroy(powerup.gameObject);
            m_activePowerUp = Maybe<PowerUp>.None();
            SceneSingleton<PowerupOverlayController>.GetInstance().DisableOverlay();
        }
    }

    public void RemoveActivePowerUp()
    {
        if (IsPowerUpActive())
        {
            CancelPowerup(m_activePowerUp.GetValue().PowerUpType);
            SceneSingleton<UIPowerupSelectionController>.GetInstance().RefreshList();
        }
    }

    public bool IsPowerUpActive()
    {
        return m_activePowerUp.HasValue();
    }

    public bool IsPowerUpActive(InventoryItemType in_powerType)
    {
        if (IsPowerUpActive())
        {
            return m_activePowerUp.GetValue().PowerUpType == in_powerType;
        }
        return false;
    }

    public Maybe<InventoryItemType> GetActivePowerUpType()
    {
        if (IsPowerUpActive())
        {
            return Maybe<InventoryItemType>.Some(m_activePowerUp.GetValue().PowerUpType);
        }
        return Maybe<InventoryItemType>.None();
    }

    public Maybe<PowerUp> GetActivePowerUp()
    {
        if (m_activePowerUp.HasValue())
        {
            return m_activePowerUp;
        }
        return Maybe<PowerUp>.None();
    }

    /// <summary>
    /// Cancels and re-applies the same type, recomputing its power level; unlike Apply, it leaves
    /// the launch subscription alone and does not refresh the selection list.
    /// </summary>
    public void ReApplyActivePower()
    {
        if (IsPowerUpActive())
        {
            InventoryItemType powerType = m_activePowerUp.GetValue().PowerUpType;
            CancelPowerup(powerType);
            ApplyPowerUp(powerType);
        }
    }
}
