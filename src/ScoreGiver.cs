/*
 * Turns collisions, trigger contacts and health loss into score events sent to the scene's
 * LevelScoreSystem. On room start it loads this object's score data from the JSON string and
 * subscribes a handler that adds each raised score at the object's position, so scores should only
 * be raised after OnRoomStart has run. Damage and destruction scores are queued as deferred
 * actions rather than raised at once.
 */
using UnityEngine;

public class ScoreGiver : DeferredResponse, IExternalCollisionResponder, IHealthResponder
{
	public InteractionRestricter m_interactionRestricter;
	public string m_ScoreDataJson;

	private LevelScoreSystem.CollidableScoreData m_scoreData;


	///deffered delegate
	public delegate void ScoreDelegate( LevelScoreSystem.ScoreEffects in_scoreInfo );
	public event ScoreDelegate OnScore;

	protected override sealed void OnRoomStart()
	{
		// Collision, Damage and Destruction entries each carry their own Score, and a zero Score
		// means that event is never raised.
		m_scoreData = SceneSingleton<LevelScoreSystem>.GetInstance().GetCollidableScoreData( m_ScoreDataJson );

		OnScore += delegate(LevelScoreSystem.ScoreEffects in_scoreInfo)
		{
			SceneSingleton<LevelScoreSystem>.GetInstance().AddScore( in_scoreInfo, transform.position);
		};
	}

	public override void InitDeferredResponse()
	{
		SetAffectedRules( AffectedBy.TIME, true );
		SetAffectedRules(AffectedBy.STICKY, false);
	}

	void OnCollisionEnter( Collision in_collision )
	{
		// Direct physics hits only count while this object's room is active; external collision
		// and trigger notifications below skip this check.
		if (SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex) == false)
		{
			return;
		}
		ResolveCollision(in_collision.collider);
	}

	public void OnExternalCollisionResponse( Collision in_collision )
	{
		ResolveCollision( in_collision.collider );
	}	

	public void OnExternalTriggerResponse( Collider in_impedingCollider )
	{
		ResolveCollision( in_impedingCollider );
	}
	
	public void OnHealthIncreased(float in_healthPercentage)
	{

	}

	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{
		m_deferredActions.Enqueue( delegate
		{
			// Zero or negative remaining health counts as destruction, so one hit scores either
			// Destruction or Damage, never both.
			if( in_healthPercentage <= 0 )
			{
				// On destroy
				if (m_scoreData.Destruction.Score != 0)
				{
					OnScore( m_scoreData.Destruction );
				}
			}
			else
			{
				// On damage
				if (m_scoreData.Damage.Score != 0)
				{
					OnScore( m_scoreData.Damage );
				}
			}
		} );
	}

	private void ResolveCollision(Collider in_collider)
	{
		if ( m_interactionRestricter.ShouldInteract(in_collider.gameObject.tag) )
		{
			// On Collision
			if (m_scoreData.Collision.Score != 0 && !LayerUtils.IsLayerInMask( in_collider.gameObject.layer, LayerMaskConstants.k_scoreCollisionIgnore ) )
			{
				OnScore( m_scoreData.Collision );
			}
		}
	}
}
