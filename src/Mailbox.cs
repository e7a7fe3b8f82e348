/*
 * Accepts mail from mailmen up to a capacity held in HealthStorage, where 0 means no limit.
 * Character-layer collisions in the active room and aim line traveller callbacks all lead to
 * TryReceive. TryReceive asks the Mailman for matching mail within the remaining capacity and
 * passes each item to Receive, adding score for each. Receive hides the item, reports objective
 * progress, places another egg at a nest node, starts the ceremonies, plays a sound, raises
 * OnMailReceived and spends one capacity. TestReceive runs the same query without taking anything.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( HealthStorage ) )]
[RequireComponent( typeof( HealthController ) )]
public class Mailbox : ObjectiveProgressNotifier, IAimLineTravellerCollision, IAimLineTravellerObservedCollision {
    /// <summary>
    /// The container shared name for containing nest nodes
    /// </summary>
    private const string k_nodeContainer = "NestNodes";

    /// <summary>
    /// Score file ID key for this item
    /// </summary>
    private const string k_scoresFileID = "MailDeliverObjScores";

    [Tooltip( "What types of fetch items does this accept?" )]
    [Header("Capacity is specified by its health storage. 0 is infinite")]
    public MailType[] m_mailTypes;

    [Header( "Object recieved" )]
    [Tooltip( "The object that'll be instantiated on recieve" )]
    public GameObject m_collectablePrefab;

    /// <summary>
    /// Event to be notified whenever mail was received by some mailman
    /// </summary>
    public event MailReceivedDelegate OnMailReceived;
    public delegate void MailReceivedDelegate();

    private Transform m_nestNodeContainer;

    private int m_totalDelivered;
    private HealthStorage m_healthStorage;
    private HealthController m_healthController;

    // Configured score associated with this mail collectable
    private LevelScoreSystem.GeneralScoreData m_score;

    private ObjectiveCeremonyController m_objectiveCeremonyController;

    #region Unity lifecycle
    override protected void OnRoomStart() {
        m_healthController = GetComponent<HealthController>();
        m_healthStorage = GetComponent<HealthStorage>();
        // The children of this container supply the world positions where eggs are placed, indexed
        // by CreateContainedItem.
        m_nestNodeContainer = transform.FindChild( k_nodeContainer );
        m_objectiveCeremonyController = GetComponent<ObjectiveCeremonyController>();

        // Create eggs for mailbox's health storage
        CreateContainedItem( 0 );

        m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData( k_scoresFileID );
    }
    #endregion

    #region Collision handler
    private void OnCollisionEnter( Collision in_collision ) {
        if( !SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom( RoomIndex ) ) {
            return; // Let the active room handle it
        }
        // Only character objects, including ones that are warping, can deliver by contact.
        if( LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.CHARACTER )
            || LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.CHARACTER_WARPING ) ) {

            if( AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller( in_collision ) ) {
                return;
            }

            TryReceive( in_collision.gameObject );
        }
    }
    #endregion

    #region Interface methods

    public void TryReceive( GameObject in_mailmanObject ) {
        if( !HasRoomLeft() ) {
            return;
        }

        Mailman mailmanComponent = in_mailmanObject.GetComponentInChildren<Mailman>();

        if( mailmanComponent != null ) {
            // The second argument tells the mailman whether a limit applies at all; with max
            // health 0 the capacity is ignored. Example: with health 2 and three matching letters
            // in the bag, two are returned and removed from the bag.
            List<GameObject> receivedMail = mailmanComponent.GetDeliveredMail( m_mailTypes, m_healthStorage.m_maxHealth > 0, GetRemainingCapacity() );
            for( int index = 0; index < receivedMail.Count; index++ ) {
                Receive(receivedMail[index]);
                // Score is added once per delivered item, at the mailbox position.
                SceneSingleton<LevelScoreSystem>.GetInstance().AddScore( m_score.General, transform.position );
            }
        }
    }

    /// <summary>
    /// Answers the same question as TryReceive but through CountPotentialDeliverableMail, which
    /// leaves the bag unchanged. It returns 0 when the mailbox is full or the object has no
    /// Mailman.
    /// </summary>
    public int TestReceive(GameObject in_mailmanObject) {
        if(!HasRoomLeft() ) {
            return 0;
        }

        Mailman mailmanComponent = in_mailmanObject.GetComponentInChildren<Mailman>();

        if( mailmanComponent != null ) {
            return mailmanComponent.CountPotentialDeliverableMail( m_mailTypes, m_healthStorage.m_maxHealth > 0, GetRemainingCapacity() );
        }

        return 0;
    }

    public int GetRemainingCapacity() {
        return m_healthStorage.GetHealth();
    }

    private bool HasRoomLeft() {
        // Max health 0 means unlimited capacity; otherwise current health is the room left.
        return m_healthStorage.m_maxHealth == 0 || m_healthStorage.GetHealth() > 0;
    }
    #endregion

    public void Receive( GameObject in_mailCollectable ) {
        // The count is raised before PopulateContainer, which reads it to choose the next nest
        // node.
        m_totalDelivered++;
        in_mailCollectable.SetActive( false );

        WillNotify( 1 );
        Notify( 1 );
        PopulateContainer( 1 );

        m_objectiveCeremonyController.StartPlayerCompleteActionCeremony();
        m_objectiveCeremonyController.StartObjectiveCompleteCeremony();

        AppSingleton<AudioSystem>.GetInstance().Play( "ChickDelivered" );

        if( OnMailReceived != null) {
            OnMailReceived();
        }
        // Capacity is spent only after the listeners have run, by requesting a one-point health
        // decrease.
        m_healthController.RequestHealthDecrease( 1, HealthAffectorInfo.CreateUnknownInfo() );
    }

    /// <summary>
    /// Populates the container.
    /// </summary>
    /// <param name="in_amount">Amount to populate.</param>
    private void PopulateContainer( int in_amount ) {
        // Example with five nest nodes: after the first delivery m_totalDelivered is 1, the limit
        // is min(1+1+1, 5) = 3, and one egg is made at node 2. The clamp stops creation once the
        // node list runs out.
        float numToPopulate = Mathf.Clamp( m_totalDelivered + in_amount + 1, 0, m_nestNodeContainer.childCount );
        for( int currentIndex = m_totalDelivered + 1; currentIndex < numToPopulate; currentIndex++ ) {
            CreateContainedItem( currentIndex );
        }
    }

    /// <summary>
    /// Creates the contained item.
    /// </summary>
    /// <param name="in_index">Node to be created on.</param>
    private void CreateContainedItem( int in_index ) {
        // Eggs are parented to the mailbox but positioned at the chosen node's world position.
        GameObject newEgg = Instantiate( m_collectablePrefab, Vector3.zero, Quaternion.identity );
        newEgg.transform.SetParent( transform );
        newEgg.transform.position = m_nestNodeContainer.GetChild( in_index ).position;
    }

    #region IAimLineTravellerCollision implementation
    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data) {
        TryReceive( in_traveller.gameObject );
    }
    #endregion

    #region IAimLineTravellerObservedCollision
    public void OnAimLineTravellerObservedCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data) {
        if( in_traveller.GetComponentsInChildren<WarpPowerup>() != null ) {
            TryReceive( in_traveller.gameObject );
        }
    }
    #endregion
}
