/*
 * A power-up that attaches to the launched ball and spends a per-level number of bounces, one ice
 * explosion each, on collisions that happen after launch. Init reads the bounce count from
 * downloaded metadata and sizes its own sphere trigger to the parent's collider. It also
 * subscribes to the explodable's and the ball's events and widens the default aim line. Trigger
 * and aim-line collisions only raise a flag, and OnRoomUpdate consumes that flag, decrements the
 * count and explodes. Once an explosion leaves no bounces, OnExploded asks the power-up system to
 * cancel the wand, which calls OnRelease to undo what Init set up.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(IceExplodable))]
public class IceWand : PowerUp, IAimLineTravellerInwardCollision
{
    const string k_metadataResource = "Metadata/Powerups/IceWand";
    static readonly string k_iceWandResourcePrefab = "PowerUps/IceWand";

    /// <summary>
    /// Bounces left. IsActive is true only while this is above zero, and HandleCollision ignores
    /// hits once it reaches zero.
    /// </summary>
    int m_remainingBounces;

    IceExplodable m_explodable;

    AimLineTraveller m_aimLineTraveller;
    BirdViewController m_birdViewController;

    /// <summary>
    /// Set only by the ball's launch event, so collisions while still on the launcher never spend a
    /// bounce.
    /// </summary>
    bool m_canApplyIce;
    /// <summary>
    /// Several collisions before the next room update set this once, so together they cost one
    /// bounce and one explosion.
    /// </summary>
    bool m_shouldApplyIce;

    public static string ResourcePrefab {
        get { return k_iceWandResourcePrefab; }
    }

    public override InventoryItemType PowerUpType
    {
        get { return InventoryItemType.POWERUP_ICEWAND; }
    }

    public override InventoryItemType PowerUpBuffType
    {
        get { return InventoryItemType.POWERUPBUFF_ICEWAND; }
    }

    public override void Init(int in_powerLevel)
    {
        // Load the number of ice bounces available for each power level
        Maybe<int[]> iceWandData = JsonUtils.ParseJsonFileFromAssetBundle<int[]>(k_metadataResource, JsonUtils.LoadType.DOWNLOAD);

        m_birdViewController = transform.parent.GetComponent<BirdViewController>();
        // The shown caller passes 0 or 1, so the metadata array needs an entry for both levels; a
        // shorter array throws here.
        m_remainingBounces = iceWandData.GetValue()[ in_powerLevel ];

        SphereCollider birdCollider = transform.parent.GetComponent<SphereCollider>();
        SphereCollider iceWandCollider = GetComponent<SphereCollider>();
        // The wand's trigger sits on the bird itself, so without this it would collide with its
        // own parent; it then copies the bird's centre and radius to cover the same volume.
        Physics.IgnoreCollision(birdCollider, iceWandCollider);
        iceWandCollider.center = birdCollider.center;

        iceWandCollider.radius = birdCollider.radius;
        m_explodable = GetComponent<IceExplodable>();
        m_explodable.OnExploded += OnExploded;
        if (in_powerLevel > 0)
        {
            m_explodable.m_explosionSfxId = "UpgradedIceExplosion";
        }
        else
        {
            m_explodable.m_explosionSfxId = "IceExplosion";
        }

        m_aimLineTraveller = transform.parent.GetComponent<AimLineTraveller>();
        // Re-caching lets the traveller find this component as an inward collision responder;
        // OnRelease re-caches after unparenting so it is dropped again.
        m_aimLineTraveller.CacheInwardCollisionResponders();

        Launcherball ball = transform.parent.GetComponent<Launcherball>();
        ball.OnLaunched += OnLaunched;

        m_canApplyIce = false;
        m_shouldApplyIce = false;

        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(true, false);

        m_birdViewController.ShowPowerup(InventoryItemType.POWERUP_ICEWAND);

        AppSingleton<AudioSystem>.GetInstance().Play("IcePowerupActivated");
    }

    public override void OnRelease()
    {
        if (m_birdViewController != null)
        {
            m_birdViewController.RemoveAllPowerupEffects();
        }

        // Zeroing makes IsActive false and blocks HandleCollision for any callback that still
        // arrives after release.
        m_remainingBounces = 0;

        m_explodable.OnExploded -= OnExploded;

        // Must run before SetParent(null), since the ball is found through the parent.
        Launcherball ball = transform.parent.GetComponent<Launcherball>();
        ball.OnLaunched -= OnLaunched;
        transform.SetParent(null);

        m_aimLineTraveller.CacheInwardCollisionResponders();

        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false, false);
    }

    void OnTriggerEnter(Collider in_collider)
    {
        // Triggers from rooms other than the active one are ignored.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        int colliderLayer = in_collider.gameObject.layer;

        HandleCollision(colliderLayer);
    }

    public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
    {
        int colliderLayer = in_data.GetLayer();

        HandleCollision(colliderLayer);
    }

    void HandleCollision(int in_colliderLayer)
    {
        if (m_remainingBounces <= 0)
        {
            return;
        }

        // Layers in the ice-wand ignore mask never spend a bounce.
        if (LayerUtils.IsLayerInMask(in_colliderLayer, LayerMaskConstants.k_iceWandCollisionIgnore))
        {
            return;
        }

        if (!m_canApplyIce)
        {
            return;
        }
        m_shouldApplyIce = true;
    }

    protected override sealed void OnRoomUpdate()
    {
        // With 2 bounces, the first explosion leaves 1 and the second leaves 0, after which
        // OnExploded sees IsActive false and cancels the power-up.
        if (IsActive() && m_shouldApplyIce)
        {
            m_shouldApplyIce = false;
            m_remainingBounces--;
            m_explodable.Explode(0f);
        }
    }

    public override bool IsActive()
    {
        return m_remainingBounces > 0;
    }

    public int GetRemainingBounces()
    {
        return m_remainingBounces;
    }

    void OnExploded()
    {
        if (!IsActive())
        {
            PowerUpSystem powerUpSystem = SceneSingleton<PowerUpSystem>.GetInstance();
            powerUpSystem.CancelPowerup(PowerUpType);
        }
    }

    void OnLaunched()
    {
        m_canApplyIce = true;
    }
}
