/*
 * Vends items in a quantity set by HealthStorage max health. When that is positive, that many
 * inactive instances are built on start, and each handout spends one health. When it is 0, a fresh
 * instance is made for every handout with no limit. Handouts come from physical contact in the
 * active room or from the aim line traveller callback, and both routes go through TryGive.
 */
using UnityEngine;
using System.Collections.Generic;

// This class makes up a vendor which gives mail collectables to mailmen for which they are
// able to receive. This class assumes that the MailCollectables given have already been
// collected (so they don't respond to anything else)
[RequireComponent( typeof( HealthStorage ) )]
[RequireComponent( typeof( HealthController ) )]
public class MailVendor : RoomBehaviour, IAimLineTravellerCollision {
    [Header( "Vend amount is specified by health storage. 0 is infinite" )]
    [Tooltip( "What object does this give out?" )]
    public GameObject m_mailPrefab;

    private List<GameObject> m_mailInstances;
    private HealthStorage m_healthStorage;
    private HealthController m_healthController;

    /// <summary>
    /// Initialize the vendor and vend items if necessary
    /// </summary>
    override protected void OnRoomStart() {
        m_healthController = GetComponent<HealthController>();
        m_healthStorage = GetComponent<HealthStorage>();
        // With max health 0 no pool is built and m_mailInstances stays null, so
        // RetrieveMailInstance must take its create-on-demand branch in that case.
        if( m_healthStorage.m_maxHealth > 0 ) {
            m_mailInstances = new List<GameObject>();
            for( int i = 0; i < m_healthStorage.m_maxHealth; i++ ) {
                m_mailInstances.Add( CreateMailInstance() );
            }
        }
    }

    private void OnCollisionEnter( Collision in_collision ) {
        if( !SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom( RoomIndex ) ) {
            return; // Let the active room handle it
        }

        // Skips contacts the traveller already routed through OnAimLineTravellerCollision, so one
        // hit does not vend twice.
        if( AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller( in_collision ) ) {
            return;
        }

        TryGive( in_collision.gameObject );
    }

    public void OnAimLineTravellerCollision( AimLineTraveller in_traveller, SimpleCollisionData in_data ) {
        TryGive( in_traveller.gameObject );
    }

    public int GetRemainingMailCount() {
        return m_healthStorage.GetHealth();
    }

    private bool HasMailLeft() {
        // Max health 0 counts as endless stock; otherwise current health is the number of items
        // left.
        return m_healthStorage.m_maxHealth == 0 || m_healthStorage.GetHealth() > 0;
    }

    private void TryGive( GameObject in_mailmanObject ) {
        if( !HasMailLeft() ) {
            return;
        }

        if( LayerUtils.IsSameLayer( in_mailmanObject.layer, LayerConstant.CHARACTER )
            || LayerUtils.IsSameLayer( in_mailmanObject.layer, LayerConstant.CHARACTER_WARPING ) ) {

            Mailman mailman = in_mailmanObject.GetComponentInChildren<Mailman>();
            if( mailman != null ) {
                // Check if it contains any mail that it can receive
                for( int i = 0; i < m_mailPrefab.transform.childCount; i++ ) {
                    MailCollectable mail = m_mailPrefab.transform.GetChild( i ).GetComponent<MailCollectable>();
                    if( mail != null && mailman.CanReceiveType( mail.m_mailType ) && mailman.HasRoomToRecieve() ) {
                        mailman.Receive( RetrieveMailInstance() );
                        // Only a finite vendor spends stock, by requesting a one-point health
                        // decrease through HealthController.
                        if( m_healthStorage.m_maxHealth > 0 ) {
                            m_healthController.RequestHealthDecrease( 1, HealthAffectorInfo.CreateUnknownInfo() );
                        }
                    }
                }
            }
        }
    }

    private GameObject RetrieveMailInstance() {
        GameObject mail;
        if( m_healthStorage.m_maxHealth > 0 ) {
            // Pooled instances are handed out in creation order from the front of the list.
            mail = m_mailInstances[0];
            m_mailInstances.Remove( mail );
        } else {
            mail = CreateMailInstance();
        }

        mail.SetActive( true );
        // The item is made kinematic and its collectable is disabled so it neither falls nor can
        // be collected while carried; Mailman.DropMail turns both back.
        mail.GetComponent<Rigidbody>().isKinematic = true;
        MailCollectable mailCollectable = mail.GetComponentInChildren<MailCollectable>();
        mailCollectable.enabled = false;

        return mail;
    }

    private GameObject CreateMailInstance() {
        GameObject mail = Instantiate( m_mailPrefab, Vector3.zero, Quaternion.identity );
        // Instances stay inactive until RetrieveMailInstance hands them out.
        mail.SetActive( false );
        return mail;
    }
}
