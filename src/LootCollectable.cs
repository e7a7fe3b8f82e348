/*
 * Loot pickup on a child of a physics body; when a bird-controlled character collects it, it adds
 * score, and INVENTORY loot also adds one item. Kill only sets a COLLECTING state. OnRoomUpdate
 * then waits until the body's vertical speed is almost zero or four seconds have passed. The
 * private Collect then stops the body and bounces the parent up with a tween; when the tween ends,
 * it shows a pooled "Bling" effect and releases the parent.
 */
using DG.Tweening;
using UnityEngine;

public class LootCollectable : Collectable
{
    private const float k_collectionBounceAnimTime = 0.6f;

    private const float k_collectedRotationSpeed = 850f;

    private const string k_collectPoolName = "Collect2DPool";

    private const string k_lootScoresFile = "LootScores";

    private const float k_imperceptibleVelocity = 0.00125f;

    private const float k_maxBounceTime = 4f;

    public LootType m_lootType;

    public InventoryItemType m_inventoryType;

    private bool m_collected;

    private float m_timeCounter;

    private LevelScoreSystem.GeneralScoreData m_score;

    private Rigidbody m_rigidbody;

    private readonly Vector3 k_collectionBounceVector = new Vector3(0f, 1.6f, 0f);

    private LootCollectable.CollectableState m_collectableState;

    protected sealed override void OnRoomStart()
    {
        // The body is taken from this object or a parent and used without a null check later, so
        // the loot must sit under a Rigidbody.
        this.m_rigidbody = base.GetComponentInParent<Rigidbody>();
    }

    private void OnEnable()
    {
        // Cleared on enable so a pooled instance that was collected before can be collected again
        // after reuse, and waits its full time to settle; the score is read here, as a spawner collects its drop as soon as it takes it from the pool.
        this.m_collected = false;
        this.m_timeCounter = 0f;
        this.m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData(LootCollectable.k_lootScoresFile);
    }

    private void ChangeState(LootCollectable.CollectableState in_newState)
    {
        if (in_newState == this.m_collectableState)
        {
            return;
        }
        this.m_collectableState = in_newState;
    }

    protected override void Collect(GameObject in_collectingObject)
    {
        // Set first so CanCollect refuses every later collector until OnEnable clears it.
        this.m_collected = true;
        LootType lootType = this.m_lootType;
        if (lootType == LootType.INVENTORY)
        {
            SceneSingleton<StagingInventory>.GetInstance().GetStorage().AddItem(this.m_inventoryType, 1, false, false, false);
            AnalyticsEventSystem.TrySendCollectedEvent(this.m_inventoryType);
        }
        // Score is added for every loot type; only INVENTORY loot also goes into the staging inventory
        // and analytics.
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(this.m_score.General, base.transform.position, true, default(Vector3));
    }

    protected override bool CanCollect(GameObject in_collectingObject)
    {
        // Needs one of three character layers, no earlier collection, and a BirdController on the
        // collecting object itself.
        return (LayerUtils.IsSameLayer(in_collectingObject.layer, LayerConstant.CHARACTER) || LayerUtils.IsSameLayer(in_collectingObject.layer, LayerConstant.CHARACTER_WARPING) || LayerUtils.IsSameLayer(in_collectingObject.layer, LayerConstant.TERENCE_RAGE)) && !this.m_collected && in_collectingObject.GetComponent<BirdController>() != null;
    }

    protected sealed override void OnRoomUpdate()
    {
        LootCollectable.CollectableState collectableState = this.m_collectableState;
        if (collectableState == LootCollectable.CollectableState.COLLECTING)
        {
            // The bounds equal k_imperceptibleVelocity and k_maxBounceTime: a vertical speed of
            // 0.001 ends the wait, -0.002 does not, and at four seconds it ends anyway; the timer
            // is checked before this frame's delta is added.
            if ((this.m_rigidbody.velocity.y > -0.00125f && this.m_rigidbody.velocity.y < 0.00125f) || this.m_timeCounter >= 4f)
            {
                this.Collect();
            }
            this.m_timeCounter += Time.getDeltaTime(Time.Channel.APP);
        }
    }

    private void Collect()
    {
        // IDLE stops OnRoomUpdate from calling this again, and a pooled instance comes back still
        // IDLE since nothing else resets the state.
        this.ChangeState(LootCollectable.CollectableState.IDLE);
        this.m_rigidbody.velocity = Vector3.zero;
        this.m_rigidbody.angularVelocity = Vector3.zero;

        var roomRotator = base.transform.parent.GetComponent<RoomRotator>();
        if (roomRotator != null)
        {
            roomRotator.SetRotationSpeed(k_collectedRotationSpeed);
        }
        // Moves the parent 1.6 units up over 0.6 seconds, the value of k_collectionBounceAnimTime;
        // InBack dips slightly before rising.
        base.transform.parent.transform.DOBlendableLocalMoveBy(this.k_collectionBounceVector, 0.6f, false).SetEase(Ease.InBack).OnComplete(delegate
        {
            Maybe<PooledGameObject> maybe;

            // The pool stays None when there is no current room pools manager or no pool named
            // Collect2DPool, and then both effect and sound are skipped.
            Maybe<PoolsManagerPool> pool = Maybe<PoolsManagerPool>.None();
            SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>().Select(mgr => pool = mgr.TryGetPool(k_collectPoolName));
            maybe = pool.Then(x => x.GetPooledObject("Bling", base.transform.position, Vector3.zero, Vector3.one * 2f));

            // The sound needs both the effect and a GRIND_CURRENCY inventory type.
            if (maybe.HasValue() && this.m_inventoryType == InventoryItemType.GRIND_CURRENCY)
            {
                AppSingleton<AudioSystem>.GetInstance().Play("CollectGrindCurrency", 0f, 0);
            }
            // The whole parent, body included, goes back to its pool or is destroyed with no
            // delay.
            GameObjectUtils.ReleasePooledObjectOrDestory(base.transform.parent.gameObject, 0f);
        });
    }

    protected override void Kill()
    {
        // Only starts the settle wait; the finish happens later in OnRoomUpdate.
        this.ChangeState(LootCollectable.CollectableState.COLLECTING);
    }

    private enum CollectableState
    {
        IDLE,

        COLLECTING
    }
}
