/*
 * Carries mail items in a bag and lays them out as a trail behind the bird. Exhaustion drops every
 * item, makes it dynamic and collectable again, and remembers it; revival offers those items back
 * to the bird. Mailboxes pull matching items out through GetDeliveredMail. About once per fixed
 * interval, OnRoomUpdate records the bird's position at the front of a sample list. It then places
 * each bag item at a growing distance along that path and trims old samples.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ExhaustedEvent))]
[RequireComponent( typeof( BirdController ) )]
[RequireComponent( typeof( Rigidbody ) )]
[RequireComponent( typeof( AimLineTraveller ) )]
public class Mailman : RoomBehaviour
{
    /// <summary>
    /// Samples are added at the front, so m_distanceToNextSample is the distance to the older
    /// sample behind this one; the first sample ever recorded holds 0.
    /// </summary>
    private class TrailSample {
        public Vector3 m_position;
        public float m_distanceToNextSample;

        public TrailSample( Vector3 in_position, float in_distanceToNextSample ) {
            m_position = in_position;
            m_distanceToNextSample = in_distanceToNextSample;
        }
    }

    private const float k_mailGap = 1f; // Base spacing between letters in the trail
    private const float k_maxMoveSpeedOffset = 2f; // Maximum modifier for mail spacing
    private const float k_moveSpeedOfssetDivisor = 8f;
    private const float k_swingPoleRadius = 1f;

    [Tooltip( "What types of mail can this object receive?" )]
    public MailType[] m_mailTypes;

    [Tooltip( "How many letters will fit in it's bag? (0 = no limit)" )]
    public int m_capacity;

    private bool m_exhausted;

    // The items that are currently within this Mailman's bag. Where an index represents
    // the index of the next node that should be traversed.
    private List<int> m_mailBagNodeIndices = new List<int>();
    /// <summary>
    /// m_mailBag and m_mailBagNodeIndices are parallel lists: every add or remove must touch both
    /// at the same index, because the trail update indexes them together.
    /// </summary>
    private List<GameObject> m_mailBag = new List<GameObject>();
    /// <summary>
    /// Holds the items dropped at the last exhaustion so OnBirdRevived can offer them back.
    /// </summary>
    private List<GameObject> m_exhaustedBirdMailBag = new List<GameObject>();
    private LinkedList<TrailSample> m_positionSamples = new LinkedList<TrailSample>();

    private float m_timeSinceLastFixedUpdate;

    private BirdController m_birdController;
    private ExhaustedEvent m_exhaustedEvent;


    override protected void OnRoomStart()
    {
        m_exhaustedEvent = GetComponent<ExhaustedEvent>();
        m_exhaustedEvent.OnExhausted += DropMail;
        m_exhaustedEvent.OnRevived += OnBirdRevived;
        m_birdController = GetComponent<BirdController>();
    }

    private void DropMail( GameObject in_gameObject )
    {
        // Cleared first, so only the most recent drop is remembered.
        m_exhaustedBirdMailBag.Clear();
        for( int index = 0; index < m_mailBag.Count; index++ )
        {
            m_exhaustedBirdMailBag.Add(m_mailBag[index]);
            m_mailBag[index].GetComponent<Rigidbody>().isKinematic = false;
            MailCollectable mailCollectable = m_mailBag[index].GetComponentInChildren<MailCollectable>();
            mailCollectable.enabled = true;
            mailCollectable.OnMailDropped();
        }
        m_mailBag.Clear();
        m_mailBagNodeIndices.Clear();

        // While exhausted, CanReceiveType returns false, so vendors and collectables refuse this
        // mailman.
        m_exhausted = true;
    }

    private void OnBirdRevived( GameObject in_revivedBird )
    {
        m_exhausted = false;
        for( int index = 0; index < m_exhaustedBirdMailBag.Count; index++ )
        {
            MailCollectable mailCollectable = m_exhaustedBirdMailBag[index].GetComponentInChildren<MailCollectable>();
            // m_exhausted is already cleared, so the collectable's CanCollect type check can pass
            // for the revived bird.
            mailCollectable.TryCollect( in_revivedBird );
        }
    }

    public bool CanReceiveType( MailType in_mailType ) {
        if(!m_exhausted) {
            for( int i = 0; i < m_mailTypes.Length; i++ ) {
                if( m_mailTypes[i] == in_mailType ) {
                    return true;
                }
            }
        }
        return false;
    }

    public bool HasRoomToRecieve() {
        // A capacity of 0 means no limit.
        return (m_capacity == 0 || m_mailBag.Count < m_capacity );
    }

    public void Receive( GameObject in_mailCollectable ) {
        in_mailCollectable.GetComponent<Rigidbody>().isKinematic = true;
        m_mailBag.Add(in_mailCollectable);
        // A new item starts at node index 0, so the trail update may place it on its next pass.
        m_mailBagNodeIndices.Add(0);
        in_mailCollectable.GetComponentInChildren<MailCollectable>().OnMailPickedUp();
    }

    public List<GameObject> GetDeliveredMail( MailType[] in_acceptedTypes, bool in_hasMaxLimit, int in_maxItems ) {
        List<GameObject> deliveredMail = new List<GameObject>();

        // When a limit applies and none is left, an empty list is returned without touching the
        // bag.
        if( in_hasMaxLimit && in_maxItems <= 0 ) {
            return deliveredMail;
        }

        for( int i = 0; i < in_acceptedTypes.Length; i++ ) {
            int numPickedUp = 0;
            // The bag is walked from the end so removals do not shift entries still to be visited.
            // The break makes each entry match at most once per type. numPickedUp restarts for
            // every accepted type, so the limit is counted per type.
            for( int bagIndex = m_mailBag.Count - 1; bagIndex >= 0; bagIndex-- ) {
                for( int childIndex = 0; childIndex < m_mailBag[bagIndex].transform.childCount; childIndex++ ) {
                    MailCollectable check = m_mailBag[bagIndex].transform.GetChild(childIndex).GetComponent<MailCollectable>();
                    if(check != null && check.m_mailType == in_acceptedTypes[i]) {
                        numPickedUp++;
                        deliveredMail.Add( m_mailBag[bagIndex] );
                        m_mailBag.Remove(m_mailBag[bagIndex]);
                        m_mailBagNodeIndices.RemoveAt( bagIndex );
                        check.OnMailDelivered();
                        break;
                    }
                }

                // The limit is checked after every entry, matching or not, and the collected list
                // is returned at once when reached.
                if( in_hasMaxLimit && numPickedUp >= in_maxItems) {
                    return deliveredMail;
                }
            }
        }

        return deliveredMail;
    }

    public int CountPotentialDeliverableMail( MailType[] in_acceptedTypes, bool in_hasMaxLimit, int in_maxItems ) {
        int count = 0;
        if( in_hasMaxLimit && in_maxItems <= 0 ) {
            return 0;
        }

        for( int i = 0; i < in_acceptedTypes.Length; i++ ) {
            int numPickedUp = 0;
            // Unlike GetDeliveredMail nothing is removed here, so an item that matches two
            // accepted types is counted twice.
            for( int bagIndex = m_mailBag.Count - 1; bagIndex >= 0; bagIndex-- ) {
                for( int childIndex = 0; childIndex < m_mailBag[bagIndex].transform.childCount; childIndex++ ) {
                    MailCollectable check = m_mailBag[bagIndex].transform.GetChild(childIndex).GetComponent<MailCollectable>();
                    if(check != null && check.m_mailType == in_acceptedTypes[i]) {
                        count++;
                        numPickedUp++;
                        break;
                    }
                }

                if( in_hasMaxLimit && numPickedUp >= in_maxItems) {
                    return count;
                }
            }
        }
        return count;
    }

    override protected void OnRoomUpdate() {
        // Accumulates app time and runs the trail step only once a fixed interval of the unscaled
        // game channel has passed, resetting to zero rather than carrying the remainder over.
        m_timeSinceLastFixedUpdate += Time.getDeltaTime( Time.Channel.APP );
        if( m_timeSinceLastFixedUpdate < Time.getFixedDeltaTime( Time.Channel.GAME_UNSCALED ) ) {
            return;
        }
        m_timeSinceLastFixedUpdate = 0;

        // We want the trail to be the center of the pig
        Vector3 birdPos = GetPositionForTrailUse();

        // Update trailsamples
        if( m_mailBag.Count > 0 ) {
            bool shouldUpdateTrail = false;

            // Manage the first node. Keep a node at the beginning if it is different way from
            // the current position
            if( m_positionSamples.Count < 1 ) {
                // Adding a sample at the front shifts every stored index by one, hence the
                // increments below.
                m_positionSamples.AddFirst( new TrailSample( birdPos, 0 ) );

                for( int i = 0; i < m_mailBagNodeIndices.Count; i++ ) {
                    m_mailBagNodeIndices[i]++;
                }
            } else if( birdPos != m_positionSamples.First.Value.m_position ) {
                m_positionSamples.AddFirst( new TrailSample( birdPos, (birdPos - m_positionSamples.First.Value.m_position ).magnitude ) );

                for( int i = 0; i < m_mailBagNodeIndices.Count; i++ ) {
                    m_mailBagNodeIndices[i]++;
                }

                // since we added a sample, we should wanna trigger the algo responsible for recalculating
                // mail positions
                shouldUpdateTrail = true;
            }

            if( m_positionSamples.Count > 0 && shouldUpdateTrail ) {
                // Longer steps spread the trail. Example: a 4-unit step gives 4 / 8 = 0.5, so
                // items sit 1.5 units apart; the clamp caps the extra at 2.
                float moveSpeedOffset = Mathf.Clamp( m_positionSamples.First.Value.m_distanceToNextSample / k_moveSpeedOfssetDivisor, 0, k_maxMoveSpeedOffset );

                int mailBagIndex = 0;
                int currentDistanceOffset = 0;
                float distance = 0;
                float prev_distance = 0;

                // Starts at the last sample, so nothing is trimmed unless the distance threshold
                // is passed.
                var obsoleteTrailIterator = m_positionSamples.Last;

                // The loop stops one sample before the end because each step measures the segment
                // from iter to iter.Next; distance is the cumulative length from the bird back to
                // iter.Next.
                for( var iter = m_positionSamples.First; iter.Next != null; iter = iter.Next ) {
                    prev_distance = distance;
                    distance += iter.Value.m_distanceToNextSample;

                    // Example: with offset 0.5 the third item (index 2) wants to sit 1.5 × 3 = 4.5
                    // units behind the bird.
                    float desiredDistance = ( k_mailGap + moveSpeedOffset ) * ( mailBagIndex + 1 );

                    if( distance > desiredDistance ) {
                        // This node is between 2 trail samples. Place it in between them at the exact
                        // position it should go and then give the trail sample it's index so that it will
                        // be traversed starting at the correct sample.
                        if( mailBagIndex < m_mailBag.Count && ( currentDistanceOffset < m_mailBagNodeIndices[mailBagIndex] + 1 || m_mailBagNodeIndices[mailBagIndex] < 1f )) {
                            // How far past iter the item sits toward the older sample. Example:
                            // prev_distance 4, distance 5 and desired 4.5 place it 0.5 units along
                            // that segment.
                            float distanceOffsetOfNode = desiredDistance - prev_distance;
                            Vector3 direction = ( iter.Next.Value.m_position - iter.Value.m_position ).normalized;
                            Vector3 vector = distanceOffsetOfNode * direction;

                            var t = m_mailBag[mailBagIndex].transform;
                            Vector3 oldPos = t.position;
                            t.position = iter.Value.m_position + vector;
                            Vector3 newPos = t.position;
                            Vector3 deltaPos = newPos - oldPos;
                            // The item faces away from the direction it just moved.
                            t.forward = -deltaPos.normalized;

                            m_mailBagNodeIndices[mailBagIndex] = currentDistanceOffset;
                        }
                        // Only one item is handled per segment, so a second item whose distance
                        // falls in the same segment is placed against a later segment.
                        mailBagIndex++;
                    }

                    // Clean the history while we're traversing it here as it is slow in memory to
                    // remove in big chunks, but much faster to do it this way as we're already
                    // traversing it.
                    const float k_oldTrailMinSizeFactor = 3; // Trail length kept per letter in the bag

                    // Example: with three letters the threshold is 3 × (3 + 1) = 12 units of
                    // trail.
                    float cleanTrailBeforeThisDistance = k_oldTrailMinSizeFactor * ( m_mailBag.Count + 1 );

                    if( distance > cleanTrailBeforeThisDistance ) {
                        obsoleteTrailIterator = iter;
                    }

                    currentDistanceOffset++;
                }

                // Once past the threshold, obsoleteTrailIterator is overwritten on every later
                // pass and ends on the sample before Last, so this removes at most one sample per
                // update.
                while( obsoleteTrailIterator != m_positionSamples.Last ) {
                    m_positionSamples.RemoveLast();
                }
            }
        }
    }

    /// <summary>
    /// Gets the position for trail use
    /// </summary>
    /// <returns>The position for trail use.</returns>
    private Vector3 GetPositionForTrailUse()
    {
        BirdController.State state = m_birdController.GetCurrentState();
        if(state == BirdController.State.SWINGPOLE)
        {
            // On a swing pole the trail is anchored one radius to the bird's left instead of at
            // its pivot.
            return transform.position - transform.right * k_swingPoleRadius;
        }
        return transform.position;
    }

    /// <summary>
    /// Clears exhaustion and both parallel bag lists together; the trail samples and the remembered
    /// dropped items are not cleared.
    /// </summary>
    private void OnPoolRelease() {
        m_exhausted = false;
        m_mailBag.Clear();
        m_mailBagNodeIndices.Clear();
    }

    override protected void OnObjectDestroy() {
        // The event is null if OnRoomStart never ran, and then there is nothing to unsubscribe.
        if( m_exhaustedEvent != null ) {
            m_exhaustedEvent.OnExhausted -= DropMail;
            m_exhaustedEvent.OnRevived   -= OnBirdRevived;
        }
    }
}
