/*
 * Turns a bird's rage into a bomb that travels along the aim line and explodes on its first
 * qualifying hit. OnRoomStart caches components, sets the explosion radius from the bird's power
 * level and parents a hidden fuse sprite under a dummy child. StartRageAiming may turn on the
 * default aimline extents, and a flag records this so cancel or launch can turn them off.
 * StartRage arms the bomb, and OnRageActivating shows the fuse. A physics collision or an
 * aimline-traveller inward collision queues Explode on the deferred-action queue.
 */
using UnityEngine;

[RequireComponent(typeof(AimLineTraveller))]
[RequireComponent(typeof(Explodable))]
public class BombRageController : RageController, IAimLineTravellerInwardCollision
{
    private const string k_fuseDummy = "FuseDummy";
    private const string k_fusePrefabPath = "Art/Rage/FuseSprite";
    private const float k_maxExplosionForceScalar = 10.0f;
    /// <summary>
    /// Explosion delay in seconds, used while the ice wand power-up is active.
    /// </summary>
    private const float k_explosionDelayWithIceWand = 0.25f;

    private AimLineTraveller m_aimLineTraveller;
    private VelocityChangedEvent m_velocityChangedEvent;
    private BirdController m_birdController;
    private bool m_isBombTriggered = false;
    private Explodable m_explodable;
    private SpriteRenderer m_fuseRenderer;
    private float m_explosionDelay;
    /// <summary>
    /// True only when StartRageAiming itself turned the default extents on. Teardown uses it so
    /// extents are left alone when an aimline power-up was active.
    /// </summary>
    private bool m_changedAimlineExtents;

    protected sealed override void OnRoomStart()
    {
        m_explodable = GetComponent<Explodable>();
        m_aimLineTraveller = GetComponent<AimLineTraveller>();
        m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
        m_birdController = GetComponent<BirdController>();

        // The power level is used as the radius unchanged, so power level 3 gives an explosion
        // radius of 3.
        m_explodable.m_explosionRadius = m_birdController.GetPowerLevel();

        // Instantiate fuse sprite for visual fx
        Maybe<GameObject> fuseDummy = GameObjectUtils.FindChildByName(this.gameObject, k_fuseDummy);
        GameObject fusePrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_fusePrefabPath, ".prefab");
        GameObject fuse = GameObject.Instantiate(fusePrefab);
        // The fuse is parented under the FuseDummy child and its local position zeroed, so it sits
        // exactly on the dummy and moves with the bird.
        fuse.transform.parent = fuseDummy.GetValue().transform;
        fuse.transform.localPosition = Vector3.zero;
        m_fuseRenderer = fuse.GetComponent<SpriteRenderer>();
        m_fuseRenderer.enabled = false;

    }

    public override void InitDeferredResponse()
    {
        SetAffectedRules(DeferredResponse.AffectedBy.TIME, false);
        SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
    }

    public override void StartRageAiming()
    {
        // Either the aimline power-up or its buff variant counts. If either is active, the extents
        // are not touched and the flag stays false.
        if (!SceneSingleton<PowerUpSystem>.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_AIMLINE) &&
            !SceneSingleton<PowerUpSystem>.GetInstance().IsPowerUpActive(InventoryItemType.POWERUPBUFF_AIMLINE))
        {
            SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(true);
            m_changedAimlineExtents = true;
        }
    }

    public override void CancelRageAiming()
    {
        // The flag is cleared, so a later StartRage only turns the extents off if it set them again.
        if (m_changedAimlineExtents)
        {
            SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
            m_changedAimlineExtents = false;
        }
    }

    public override void StartRage(AimLine in_aimLine)
    {
        m_aimLineTraveller.SetAimLine(in_aimLine);
        m_aimLineTraveller.SetIgnoreAimLineInvalidation(m_birdController.ShouldIgnoreAimLineInvalidation());
        m_aimLineTraveller.StartTravelling();
        if(m_velocityChangedEvent != null){
            m_velocityChangedEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
        }

        // Arming happens only after travel starts. Both collision handlers ignore hits until this
        // flag is set.
        m_isBombTriggered = true;

        // Turns off the extents this controller turned on during aiming, now that the bomb is
        // launched.
        if (m_changedAimlineExtents)
        {
            SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
        }

        AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageSfxId);
        AppSingleton<AudioSystem>.GetInstance().Play(m_genericlaunchRageSfxId);
    }

    public override void OnRageActivating()
    {
        m_fuseRenderer.enabled = true;
        AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpSfxId);
    }

    
    private void OnCollisionEnter(Collision in_collision)
    {
        // Collisions reported while this object's room is not the active room are ignored.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        // A hit counts only if the bomb is armed, the other object's layer is outside the
        // rage-ignore mask, and that object has neither a Swingpole nor a Cannon component.
        if(m_isBombTriggered && !LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_rageCollisionIgnore) && in_collision.gameObject.GetComponent<Swingpole>() == null && in_collision.gameObject.GetComponent<Cannon>() == null)
        {
            SetupExplosion();
        }
    }

    public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
    {
        // Same filter as the physics collision, but the layer is taken from the aimline collision
        // data rather than from the hit object.
        if(m_isBombTriggered && !LayerUtils.IsLayerInMask(in_data.GetLayer(), LayerMaskConstants.k_rageCollisionIgnore) && in_object.GetComponent<Swingpole>() == null && in_object.GetComponent<Cannon>() == null)
        {
            SetupExplosion();
        }
    }

    /// <summary>
    /// Physical collisions and aimline collisions can both queue Explode; the first run disarms the
    /// bomb and later queued calls do nothing.
    /// </summary>
    private void SetupExplosion()
    {
        // The delay is recomputed on each hit: 0.25 s with the ice wand active, otherwise 0.
        // Explode reads whatever value the latest call left.
        m_explosionDelay = 0.0f;
        if (SceneSingleton<PowerUpSystem>.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_ICEWAND))
        {
            m_explosionDelay = k_explosionDelayWithIceWand;
        }
        m_deferredActions.Enqueue(Explode);
    }

    private void Explode()
    {
        if (!m_isBombTriggered)
        {
            return;
        }
        // Clearing the trigger flag first disarms the bomb. Later queued Explode calls return
        // early, and neither collision handler queues more.
        m_isBombTriggered = false;
        m_fuseRenderer.enabled = false;
        m_explodable.Explode(m_explosionDelay);
        m_birdController.StopRaging();
    }
}
