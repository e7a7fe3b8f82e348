/*
 * Moves a GameObject along a precomputed AimLine each frame, setting its transform and rigidbody
 * velocity from an AimLineIterator. Along the way it passes the line's rebound and trigger events
 * to responder components on the objects involved. SetAimLine must come before StartTravelling,
 * and Update advances travel only while the state is TRAVELLING. Travel ends when the line reaches
 * its terminus, when the line reports itself invalid, when a sphere cast finds an unmatched
 * invalidator hit, or when InterruptTravelling is called. Each of these paths raises
 * TravelEndedEvent with the line captured before it is cleared. Dispatched events are kept per
 * target so the static queries can tell whether a physics collision was already handled by the
 * line.
 */
using UnityEngine;
using System.Collections.Generic;

public class AimLineTraveller : MonoBehaviour
{
	public delegate void TravelStartedDelegate( AimLine in_aimLine );
	public event TravelStartedDelegate TravelStartedEvent;

	public enum EndReason
	{
		FINISHED,
		EXPECTED_INVALIDATION,
		UNEXPECTED_INVALIDATION,
		INTERRUPTED
	}

	public delegate void TravelEndedDelegate( AimLine in_aimLine, EndReason in_reason );
	public event TravelEndedDelegate TravelEndedEvent;

	public enum TravellerState
	{
		UNINITIALIZED,
		READY,
		TRAVELLING,
		PAUSED,
		INTERRUPTED,
		FINISHED
	}

	/// <summary>
	/// A recorded collision matches a hit only when the points are this close and the normals agree
	/// with a dot above 0.99. The cast check compares this against squared distance (about 0.032
	/// units); the static query compares it against plain distance.
	/// </summary>
	const float k_expectedCollisionPositionDeltaMagnitudeThreshold = 0.001f;
	const float k_expectedCollisionNormalDotThreshold = 0.99f;
	public const int k_doubleImpactDefaultRestricterFrames = 1;

	/// <summary>
	/// Update acts only in TRAVELLING. Both ending paths reset to UNINITIALIZED, so SetAimLine is
	/// needed again before the next StartTravelling.
	/// </summary>
	TravellerState m_state;
	AimLine m_aimLine;
	AimLineIterator m_iterator;
	Transform m_transform;
	Rigidbody m_rigidBody;
	SphereCollider m_collider;
	IAimLineTravellerInwardCollision[] m_inwardCollisionResponders;
	bool m_unscaledTime;
	
	/// <summary>
	/// When false, events flagged as observed are skipped in dispatch and are also left out of the
	/// processed-events record.
	/// </summary>
	bool m_triggerObservedEvents;
	List< AimLine.AimLineEvent > m_events = new List< AimLine.AimLineEvent >();
	/// <summary>
	/// Dispatched events grouped by target object; cleared by StartTravelling and read by
	/// HasCollisionBeenHandledByAimLineTraveller.
	/// </summary>
	Dictionary< GameObject, List< AimLine.AimLineEvent > > m_processedEvents = new Dictionary< GameObject, List< AimLine.AimLineEvent > >();

	/// <summary>
	/// Trigger responders that currently contain the traveller: added on enter, removed on exit,
	/// given each frame's delta, and told of the travel end before the list is cleared.
	/// </summary>
	List< IAimLineTravellerTrigger > m_activeTriggers = new List< IAimLineTravellerTrigger >();

	/// <summary>
	/// When true, Update skips both the iterator's invalid flag and the unexpected-collision cast
	/// check.
	/// </summary>
	bool m_ignoreInvalidation;

	void Awake()
	{
		m_transform = transform;
		m_rigidBody = m_transform.GetComponent< Rigidbody >();
		m_collider = m_transform.GetComponent< SphereCollider >();

		CacheInwardCollisionResponders();
	}

	/// <summary>
	/// Rescans this object and its children; inward collision dispatch uses only this cached array.
	/// </summary>
	public void CacheInwardCollisionResponders()
	{
		m_inwardCollisionResponders = transform.GetComponentsInChildren< IAimLineTravellerInwardCollision >();
	}

	void Update()
	{
		switch( m_state )
		{
			case TravellerState.TRAVELLING:

				// Advances a copy, so the committed iterator stays at the last accepted position
				// if this step is rejected; both invalid branches place the passenger from the
				// unadvanced m_iterator.
				AimLineIterator newIterator = new AimLineIterator( m_iterator );
				float prevTime = newIterator.GetTime();
				float deltaTime = Time.getDeltaTime( m_unscaledTime ? Time.Channel.GAME_UNSCALED : Time.Channel.GAME );

				// Bit 1 flags the terminus and bit 2 invalidity, so 3 means both. Invalidity is
				// checked first and wins over finishing. Events crossed by this step land in
				// m_events.
				int state = newIterator.AddTime( deltaTime, m_events );

				bool terminus = ( ( state & 1 ) != 0 );
				bool invalid = ( ( state & 2 ) != 0 );

				if( !m_ignoreInvalidation && invalid )
				{
					AimLine current = m_aimLine;
					
					// Move somewhere that is valid
					UpdatePassengerForIteratorPosition();

					InterruptTravellingInternal();

					if( TravelEndedEvent != null )
					{
						TravelEndedEvent( current, EndReason.EXPECTED_INVALIDATION );
					}
				}
				else if( !m_ignoreInvalidation && CheckAimLineSectionForUnexpectedCollision( m_iterator, newIterator, m_events ) )
				{
					AimLine current = m_aimLine;

					// Move somewhere that is valid
					UpdatePassengerForIteratorPosition();

					InterruptTravellingInternal();
					
					if( TravelEndedEvent != null )
					{
						TravelEndedEvent.Invoke( current, EndReason.UNEXPECTED_INVALIDATION );
					}
				}
				else
				{
					m_iterator = newIterator;

					float newTime = m_iterator.GetTime();

					UpdatePassengerForIteratorPosition();

					// Runs before event dispatch, so triggers entered this frame don't get the
					// full delta, only their partial time from TriggerTravelEvents.
					if( m_activeTriggers.Count > 0 )
					{
						UpdateActiveTriggers( deltaTime );
					}

					if( m_events.Count > 0 )
					{
						TriggerTravelEvents( prevTime, newTime );
					}

					// Don't finish travel if in process of interrupting
					if( m_state == TravellerState.TRAVELLING )
					{
						if( terminus )
						{
							// Captured because OnTravelEnded nulls m_aimLine before the event
							// fires.
							AimLine current = m_aimLine;

							OnTravelEnded();
							
							if( TravelEndedEvent != null )
							{
								TravelEndedEvent( current, EndReason.FINISHED );
							}
						}
					}
				}

				break;
		}
	}

	public void SetUnscaledTime( bool in_set )
	{
		m_unscaledTime = in_set;
	}

	void TriggerAimLineStartEvents()
	{
		m_aimLine.GetNodeZeroEvents( m_events );

		if( m_events.Count > 0 )
		{
			TriggerTravelEvents( 0f, 0f );
		}
	}

	void TriggerTravelEvents( float in_prevTime, float in_newTime )
	{
		// NOTE: We want to pass the aimline that the collisions are regarding but when inside the TravelEndedDelegate the aimline is null. Added the following ref as a work around.
		AimLine aimLine = m_aimLine;
		
		for( int i = 0; i < m_events.Count; ++i )
		{
			// A skipped observed event also bypasses the processed-events record below.
			if( m_events[ i ].m_observed && !m_triggerObservedEvents )
			{
				continue;
			}

			switch( m_events[ i ].m_type )
			{
				case AimLine.AimLineEvent.AimLineEventType.REBOUND:
					
					if( m_events[ i ].m_target == null )
					{
						break;
					}
					
					IAimLineTravellerCollision[] collisionResponders = m_events[ i ].m_target.GetComponents< IAimLineTravellerCollision >();

					if( collisionResponders.Length > 0 )
					{
						for( int j = 0; j < collisionResponders.Length; j++ )
						{
							collisionResponders[ j ].OnAimLineTravellerCollision( this, m_events[ i ].m_collision );
						}
					}
					
					// Splitting inward collision off from the usual trigger response to make this as performant as reasonably possible.
					if( !m_events[ i ].m_observed && m_inwardCollisionResponders.Length > 0 )
					{
						// The target's rigidbody velocity, or zero without one, is passed for both
						// velocity arguments.
						Rigidbody rigidBody = m_events[ i ].m_target.GetComponent< Rigidbody >();
						SimpleCollisionData inwardCollisionData = new SimpleCollisionData( 	m_events[ i ].m_collision,
						                                                                   	m_events[ i ].m_target.transform.position,
						                                                                   	rigidBody != null ? rigidBody.velocity : Vector3.zero,
						                                                                  	rigidBody != null ? rigidBody.velocity : Vector3.zero,
						                                                                    m_events[ i ].m_target );

						for( int j = 0; j < m_inwardCollisionResponders.Length; j++ )
						{
							m_inwardCollisionResponders[ j ].OnAimLineTravellerInwardCollision( m_events[ i ].m_target, inwardCollisionData );
						}
					}
					
					if( m_events[ i ].m_observed )
					{
						IAimLineTravellerObservedCollision[] observedCollisionResponders = m_events[ i ].m_target.GetComponents< IAimLineTravellerObservedCollision >();
						
						if( observedCollisionResponders.Length > 0 )
						{
							for( int j = 0; j < observedCollisionResponders.Length; j++ )
							{
								observedCollisionResponders[ j ].OnAimLineTravellerObservedCollision( this, m_events[ i ].m_collision );
							}
						}
					}

					break;
				case AimLine.AimLineEvent.AimLineEventType.TRIGGER_ENTER:
					
					if( m_events[ i ].m_target == null )
					{
						break;
					}
					
					IAimLineTravellerTrigger[] enterTriggerResponders = m_events[ i ].m_target.GetComponents< IAimLineTravellerTrigger >();
					
					if( enterTriggerResponders.Length > 0 )
					{
						for( int j = 0; j < enterTriggerResponders.Length; j++ )
						{
							enterTriggerResponders[ j ].OnAimLineTravellerEnter( this, m_events[ i ].m_collision );
							// Each responder is added once per enter event; the matching exit
							// event removes the same responders.
							m_activeTriggers.Add( enterTriggerResponders[ j ] );
							
							// If there is time inside before we use it
							float timeInside = in_newTime - aimLine.GetNodeAtIndex( m_events[ i ].m_nodeIndex).m_time;
							// Example: node time 1.20 and new time 1.25 give 0.05 of this frame
							// already spent inside.
							if( timeInside > 0f )
							{
								enterTriggerResponders[ j ].OnAimLineTravellerTimeInside( this, timeInside );
							}
						}
					}
					
					break;
				case AimLine.AimLineEvent.AimLineEventType.TRIGGER_EXIT:
					
					if( m_events[ i ].m_target == null )
					{
						break;
					}
					
					IAimLineTravellerTrigger[] exitTriggerResponders = m_events[ i ].m_target.GetComponents< IAimLineTravellerTrigger >();
					
					if( exitTriggerResponders.Length > 0 )
					{
						for( int j = 0; j < exitTriggerResponders.Length; j++ )
						{
							// Time from the frame start to the exit node, reported before the exit
							// call; previous time 2.00 with the exit at 2.03 gives 0.03.
							float timePassed = aimLine.GetNodeAtIndex( m_events[ i ].m_nodeIndex).m_time - in_prevTime;
							
							if( timePassed > 0f )
							{
								exitTriggerResponders[ j ].OnAimLineTravellerTimeInside( this, timePassed );
							}
							
							exitTriggerResponders[ j ].OnAimLineTravellerExit( this, m_events[ i ].m_collision );
							m_activeTriggers.Remove( exitTriggerResponders[ j ] );
						}
					}
					
					break;
			}
			
			// This collision has now been handled
			List< AimLine.AimLineEvent > processedCollisions = null;
			
			// A destroyed target reaches here after the break above; it is still a live reference, so
			// it is a valid Dictionary key.
			if( !m_processedEvents.TryGetValue( m_events[ i ].m_target, out processedCollisions ) )
			{
				processedCollisions = new List< AimLine.AimLineEvent >();
				m_processedEvents[ m_events[ i ].m_target ] = processedCollisions;
			}
			processedCollisions.Add( m_events[ i ] );
		}
		
		// Each event is dispatched once; clearing keeps the next frame from dispatching it again.
		m_events.Clear();
	}

	void UpdateActiveTriggers( float in_time )
	{
		for( int i = 0; i < m_activeTriggers.Count; ++i )
		{
			// Every active trigger gets the whole frame delta.
			m_activeTriggers[ i ].OnAimLineTravellerTimeInside( this, in_time );
		}
	}

	public void SetTriggerObservedEvents( bool in_trigger )
	{
		m_triggerObservedEvents = in_trigger;
	}

	public void SetIgnoreAimLineInvalidation( bool in_ignore )
	{
		m_ignoreInvalidation = in_ignore;
	}

	public void SetAimLine( AimLine in_aimLine )
	{
		m_aimLine = in_aimLine;
		// The iterator starts fresh from the line. READY does nothing in Update until
		// StartTravelling is called.
		m_iterator = m_aimLine.CreateIterator();

		m_state = TravellerState.READY;
	}

	public void StartTravelling()
	{
		// Cleared so collision queries match only events from this travel.
		m_processedEvents.Clear();
		m_events.Clear();

		m_aimLine.SetMode( AimLine.Mode.TRAVELLING );

		PreparePassengerForAimLineTravel();

		// Start events go out before the state becomes TRAVELLING and before TravelStartedEvent
		// fires.
		TriggerAimLineStartEvents();

		m_state = TravellerState.TRAVELLING;

		if( TravelStartedEvent != null )
		{
			TravelStartedEvent( m_aimLine );
		}
	}

	/// <summary>
	/// Update ignores PAUSED, so iterator time freezes until ResumeTravelling picks up from the
	/// same position; neither method checks the current state.
	/// </summary>
	public void PauseTravelling()
	{
		m_state = TravellerState.PAUSED;
	}

	public void ResumeTravelling()
	{
		m_state = TravellerState.TRAVELLING;
	}

	public void InterruptTravelling()
	{
		// Captured because InterruptTravellingInternal clears m_aimLine before the event is
		// raised.
		AimLine current = m_aimLine;

		InterruptTravellingInternal();

		if( TravelEndedEvent != null )
		{
			TravelEndedEvent.Invoke( current, EndReason.INTERRUPTED );
		}
	}

	/// <summary>
	/// Differs from OnTravelEnded only in marking the line ABANDONED rather than COMPLETE.
	/// </summary>
	void InterruptTravellingInternal()
	{
		NotifyActiveTriggersOfTravelEndAndClear();
		PreparePassengerForOnwardTravel();

		m_aimLine.SetMode( AimLine.Mode.ABANDONED );

		m_aimLine = null;
		m_iterator = null;
		m_state = TravellerState.UNINITIALIZED;
	}

	void OnTravelEnded()
	{
		NotifyActiveTriggersOfTravelEndAndClear();
		PreparePassengerForOnwardTravel();

		m_aimLine.SetMode( AimLine.Mode.COMPLETE );

		m_aimLine = null;
		m_iterator = null;
		m_state = TravellerState.UNINITIALIZED;
	}

	/// <summary>
	/// Triggers still containing the traveller get this end notice instead of an exit call.
	/// </summary>
	void NotifyActiveTriggersOfTravelEndAndClear()
	{
		for( int i = 0; i < m_activeTriggers.Count; ++i )
		{
			m_activeTriggers[ i ].OnAimLineTravellerInsideTriggerAtEnd( this );
		}

		m_activeTriggers.Clear();
	}

	void PreparePassengerForAimLineTravel()
	{
	}
	
	void UpdatePassengerForIteratorPosition()
	{
		// NOTE: This code generalises things so object centre doesn't need to line up with point object is at
		Vector3 difference = ColliderUtils.GetBounds( m_collider ).center - m_transform.position;
		// Example: bounds centre 0.5 above the pivot and iterator at (3, 0.5, 0) put the pivot at
		// (3, 0, 0), so the collider centre sits on the line.
		m_transform.position = m_iterator.GetPosition() - difference;

		Vector3 velocity = m_iterator.GetVelocity();

		// A zero velocity has no direction, so facing is left unchanged while stopped.
		if( velocity != Vector3.zero )
		{
			m_transform.forward = velocity.normalized;
		}

		if( m_rigidBody != null )
		{
			m_rigidBody.velocity = velocity;
		}
	}

	void PreparePassengerForOnwardTravel()
	{
	}

	/// <summary>
	/// Sphere-casts each node segment between the two iterator positions, using the collider radius
	/// and the line's object mask. It returns true on the first segment whose nearest unmatched
	/// invalidator hit is no farther than its nearest expected hit. Example: an expected rebound at
	/// 2.0 and an unmatched hit at 3.5 pass; swapped, the step is rejected.
	/// </summary>
	bool CheckAimLineSectionForUnexpectedCollision( AimLineIterator in_from, AimLineIterator in_to, List< AimLine.AimLineEvent > in_expected )
	{
		int mask = m_aimLine.GetObjectMask();
		int fromIndex = in_from.GetNodeIndex();
		int toIndex = in_to.GetNodeIndex();

		// For all the nodes that the traveller might go between we perform a cast check and process all collisions in order
		for( int  i = fromIndex; i <= toIndex; ++i )
		{
			// The first and last segments are clipped to the iterator positions; when both indices
			// match, one cast spans just this step.
			Vector3 positionFrom = ( i == fromIndex ? in_from.GetPosition() : m_aimLine.GetNodeAtIndex( i ).m_position );
			Vector3 positionTo = ( i == toIndex ? in_to.GetPosition() : m_aimLine.GetNodeAtIndex( i + 1 ).m_position );

			Vector3 difference = positionTo - positionFrom;
			float magnitude = difference.magnitude;
			
			Ray ray = new Ray( positionFrom, difference.normalized );
			RaycastHit[] hits = Physics.SphereCastAll( ray, m_collider.radius, magnitude, mask );

			bool unexpected = false;
			float closestUnexpectedDistance = float.MaxValue;
			float closestExpectedDistance = float.MaxValue;

			for( int j = 0; j < hits.Length; ++j )
			{
				if( hits[ j ].collider == m_collider )
				{
					continue;
				}

				GameObject hitObject = hits[ j ].collider.gameObject;

				// Some things should be ignored, so the object needs a flag to react to outside collisions
				AimLineInvalidator invalidator = hitObject.GetComponent< AimLineInvalidator >();

				if( invalidator == null )
				{
					continue;
				}

				float hitDistance = hits[ j ].distance;

				bool expected = false;

				// Test if we should expect this collision. If we expect it we conclude it and improve the efficiency of future cast tests by discounting it's distance.
				for( int k = 0; k < in_expected.Count; ++k )
				{
					if( in_expected[ k ].m_target == hitObject )
					{
						// Client needs to be explicit about edge cases
						bool edgeCase = ( hitDistance == 0f && in_expected[ k ].m_nodeIndex == i ) || ( hitDistance == 1f && in_expected[ k ].m_nodeIndex == i + 1 );

						if( !edgeCase )
						{
							// Outside the edge cases, a match needs the recorded point within the
							// squared threshold of the hit and a normal dot above 0.99.
							if( ( ( in_expected[ k ].m_collision.GetCollisionPoint() ?? Vector3.zero ) - hits[ j ].point ).sqrMagnitude >= k_expectedCollisionPositionDeltaMagnitudeThreshold )
							{
								continue;
							}

							if( Vector3.Dot( in_expected[ k ].m_collision.GetCollisionNormal() ?? Vector3.zero, hits[ j ].normal ) <= k_expectedCollisionNormalDotThreshold )
							{
								continue;
							}
						}
						
						expected = true;

						if( hits[j ].distance < closestExpectedDistance )
						{
							closestExpectedDistance = hits[ j ].distance;
						}

						break;
					}
				}

				if( !expected )
				{
					unexpected = true;

					if( hits[ j ].distance < closestUnexpectedDistance )
					{
						closestUnexpectedDistance = hits[ j ].distance;
					}
				}
			}

			// A tie counts against the step, since the unexpected hit is treated as reached first.
			if( unexpected && closestUnexpectedDistance <= closestExpectedDistance )
			{
				return true;
			}
		}

		return false;
	}

	public bool IsAirborne()
	{
		return m_iterator.IsAirborne();
	}

	public float GetCurrentTravelDistance()
	{
		// Zero when not travelling, when no iterator is set, or when it has expired.
		return ( m_state == TravellerState.TRAVELLING ?
		        ( m_iterator != null && !m_iterator.IsExpired() ?
    		        m_iterator.GetDistance() : 0f )
				: 0f );
	}

	public Vector3 GetCurrentTravellingVelocity()
	{
		return ( m_state == TravellerState.TRAVELLING ?
		        ( m_iterator != null && !m_iterator.IsExpired() ?
    		        m_iterator.GetVelocity() : Vector3.zero )
				: Vector3.zero );
	}

	public bool IsTravelling()
	{
		return ( m_state == TravellerState.TRAVELLING );
	}
	
	public bool IsPaused()
	{
		return ( m_state == TravellerState.PAUSED );
	}

	// Static Querying Utils

	public static bool IsGameObjectAimLineTravelling( GameObject in_object )
	{
		AimLineTraveller traveller = in_object.GetComponent< AimLineTraveller >();

		if( traveller == null )
		{
			return false;
		}

		return ( traveller.m_state == TravellerState.TRAVELLING );
	}

	/// <summary>
	/// Without in_reverse, the contact's own collider is the hit object and in_collision.gameObject
	/// is the traveller; in_reverse swaps the roles. Only REBOUND records within 0.001 of the first
	/// contact point count. Their normals must be nearly opposite (dot at most -0.99), or nearly
	/// aligned (at least 0.99) when reversed.
	/// </summary>
	public static bool HasCollisionBeenHandledByAimLineTraveller( Collision in_collision, bool in_reverse = false )
	{
		// With no contacts there is nothing to compare, so the collision counts as not handled.
		if( in_collision.contacts.Length < 1 )
		{
			return false;
		}
		
		GameObject myObject = ( !in_reverse ? in_collision.contacts[ 0 ].thisCollider.gameObject : in_collision.gameObject );

		// Most likely this situation is the taxi so I am lumping everything together for now
		AimLineTraveller traveller = ( !in_reverse ? in_collision.gameObject.GetComponent< AimLineTraveller >() : in_collision.contacts[ 0 ].thisCollider.gameObject.GetComponent< AimLineTraveller >() );

		if( traveller == null )
		{
			return false;
		}

		List< AimLine.AimLineEvent > processedCollisions = null;

		if( !traveller.m_processedEvents.TryGetValue( myObject, out processedCollisions ) )
		{
			return false;
		}

		for( int i = 0; i < processedCollisions.Count; ++i )
		{
			if( processedCollisions[ i ].m_type == AimLine.AimLineEvent.AimLineEventType.REBOUND )
			{
				Vector3 pointDelta = ( processedCollisions[ i ].m_collision.GetCollisionPoint() ?? Vector3.zero ) - in_collision.contacts[ 0 ].point;

				if( pointDelta.magnitude > k_expectedCollisionPositionDeltaMagnitudeThreshold )
				{
					continue;
				}

				float dot = -Vector3.Dot( processedCollisions[ i ].m_collision.GetCollisionNormal() ?? Vector3.forward, in_collision.contacts[ 0 ].normal );

				if( ( !in_reverse && dot < k_expectedCollisionNormalDotThreshold ) || ( in_reverse && -dot < k_expectedCollisionNormalDotThreshold ) )
				{
					continue;
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Prefers the travelling iterator's velocity, falls back to the rigidbody's, and returns zero
	/// otherwise.
	/// </summary>
	public static Vector3 GetTravellingVelocity( GameObject in_object )
	{
		AimLineTraveller traveller = in_object.GetComponent< AimLineTraveller >();
		
		// Traveller has got to be handling movement with aim lines
		if( traveller != null && traveller.m_state == TravellerState.TRAVELLING )
		{
			return in_object.GetComponent< AimLineTraveller >().GetCurrentTravellingVelocity();
		}

		// Vehicle is controlled by user, wants to use delta for effect
		Rigidbody rigidBody = in_object.GetComponent< Rigidbody >();

		if( rigidBody != null )
		{
			return rigidBody.velocity;
		}

		return Vector3.zero;
	}
}
