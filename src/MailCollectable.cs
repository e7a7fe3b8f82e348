/*
 * Represents a piece of mail that a Mailman can collect. Collecting it scores points, and it
 * raises events when it is picked up, dropped or delivered. It finds its CollisionFootprint on
 * awake, registers it with the footprint visibility system on start, and deregisters it on
 * destroy. Collection is gated by CanCollect, which needs the component enabled and a Mailman with
 * room that accepts this type. Kill only disables the component, so every later CanCollect call
 * refuses.
 */
using UnityEngine;

public class MailCollectable : Collectable {

    /// <summary>
    /// Score file ID key for this item
    /// </summary>
    private const string k_scoresFileID = "MailCollectObjScores";

    [Tooltip( "What type of deliverable object is this?" )]
    public MailType m_mailType;

    // Configured score associated with this mail collectable
    private LevelScoreSystem.GeneralScoreData m_score;
    private CollisionFootprint m_footprint;

    // Events associated with this mail
    public event System.Action OnDropped = delegate { };
    /// <summary>
    /// Each event starts with an empty delegate, so OnMailPickedUp, OnMailDropped and
    /// OnMailDelivered can raise them without checking for subscribers.
    /// </summary>
    public event System.Action OnPickedUp = delegate { };
    public event System.Action OnDelivered = delegate { };

    override protected void OnRoomAwake() {
        m_footprint = gameObject.GetComponentInParent<CollisionFootprint>();
    }

    override protected void OnRoomStart() {
        m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData( k_scoresFileID );
        SceneSingleton<FootprintVisibilitySystem>.GetInstance().RegisterCollisionFootprint( m_footprint );
    }

    public void OnMailPickedUp() {
        OnPickedUp();
    }

    public void OnMailDropped() {
        OnDropped();
    }

    public void OnMailDelivered() {
        OnDelivered();
    }

    protected override bool CanCollect( GameObject in_mailmanObject ) {
        if( enabled ) {
            Mailman mailman = in_mailmanObject.GetComponentInChildren<Mailman>();
            if( mailman != null && mailman.HasRoomToRecieve() && mailman.CanReceiveType( m_mailType ) ) {
                return true;
            }
        }

        return false;
    }

    protected override void Collect( GameObject in_mailmanObject ) {
        if( in_mailmanObject == null ) {
            return;
        }

        // The parent object is handed over rather than this component's own object, so the Mailman
        // bags the whole mail item that this collectable sits directly under.
        in_mailmanObject.GetComponentInChildren<Mailman>().Receive( transform.parent.gameObject );

        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore( m_score.General, transform.position );
        AppSingleton<AudioSystem>.GetInstance().Play( "ChickCollected" );
    }

    protected override void Kill() {
        enabled = false;
    }

    override protected void OnObjectDestroy() {
        FootprintVisibilitySystem footprintVisibilitySystem = SceneSingleton<FootprintVisibilitySystem>.GetInstance();
        if( footprintVisibilitySystem != null ) {
            footprintVisibilitySystem.DeregisterCollisionFootprint( m_footprint );
        }
    }
}
