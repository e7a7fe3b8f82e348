/*
 * Makes an Explodable blow up once health drops to zero. OnHealthDecreased queues a deferred
 * check, which schedules Explode through Unity's Invoke after m_explodeDelay plus the payload's
 * ExplosionDelay. Until then OnDeferredUpdate pulses the object's scale, faster each cycle.
 */
using UnityEngine;

[RequireComponent( typeof( Explodable ) )]
public class ExplodeHealthResponder : DeferredResponse, IHealthResponder
{
    private const float k_deadPercentage = 0f;

    [Tooltip( "Time delay for explosion" )]
    public float m_explodeDelay = 2.0f;

    private Explodable m_explodable;

    private bool m_destructionInProgress = false;

    private float m_debugAnimTimer;
    private float m_debugAnimPeriod;
    
    protected sealed override void OnDeferredAwake()
    {
        m_explodable = GetComponent< Explodable >();

        m_destructionInProgress = false;
    }

    public override void InitDeferredResponse()
    {
        SetAffectedRules( AffectedBy.TIME, true );
        SetAffectedRules( AffectedBy.STICKY, true );
    }
    
    public void OnHealthIncreased( float in_healthPercentage )
    {
    }

    public void OnHealthDecreased( float in_healthPercentage, HealthAffectorInfo in_payload )
    {
        m_deferredActions.Enqueue( () =>
        {
            if ( in_healthPercentage <= k_deadPercentage && !m_destructionInProgress )
            {
                float totalExplodeDelay = m_explodeDelay + in_payload.ExplosionDelay;
                // Invoke finds the method by name, so renaming Explode breaks this call.
                Invoke( "Explode", totalExplodeDelay );
                m_destructionInProgress = true;

                // With a 2-second delay the pulse periods run 1, 0.5, 0.25 and so on, adding up
                // toward the 2 seconds.
                m_debugAnimPeriod = m_explodeDelay * 0.5f;
                m_debugAnimTimer = m_debugAnimPeriod;
            }
        } );
    }

    protected sealed override void OnDeferredUpdate()
    {
        if ( m_destructionInProgress && m_explodeDelay > 0f )
        {
            m_debugAnimTimer -= Time.getDeltaTime( Time.Channel.GAME );

            if ( m_debugAnimTimer <= 0f )
            {
                m_debugAnimPeriod *= 0.5f;
                m_debugAnimTimer = m_debugAnimPeriod;
            }

            // Within each period timer/period falls from 1 to 0, so the scale shrinks from 1.25 to
            // 0.75 and then jumps back.
            transform.localScale = Vector3.Lerp( Vector3.one * 0.75f, Vector3.one * 1.25f, m_debugAnimPeriod > 0f ? m_debugAnimTimer / m_debugAnimPeriod : 0f );
        }
    }

    private void Explode()
    {
        m_explodable.Explode();
    }
}
