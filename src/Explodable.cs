/*
 * Base class for objects that explode after a delay: Explode arms the explosion and records its
 * epicentre, and OnRoomUpdate counts the delay down in game time. When the delay runs out,
 * subclasses draw the blast through PerformVisualExplosion and push each other object caught
 * within m_explosionRadius through ApplyExplosionToObject, filtered by tag. The object is then
 * released or destroyed, or else left ready for another Explode, and OnExploded fires.
 */
using UnityEngine;

public abstract class Explodable : RoomBehaviour
{
    [Tooltip( "Id of 'Explosion' sound effect in audio bank" )]
    public string m_explosionSfxId = string.Empty;

    [Tooltip( "Radius of the explosion in metres" )]
    [Range(0.1f, 50f)]
    public float m_explosionRadius = 2.5f;

    public InteractionRestricter m_interaction;

    [Tooltip("Delay for explosions based on non collisions, such as nearby TNT exploding")]
    [Range(0f, 5f)]
    public float m_nonCollisionExplosionDelay;

    public bool m_destroyOnExplode = true;

    private Renderer m_renderer;

    protected bool m_isExploding = false;
    protected float m_explosionDelay = 0f;

    private Vector3 m_explosionEpicentre = Vector3.zero;
    
    /// <summary>
    /// Starts with an empty handler so it can be invoked with no subscribers.
    /// </summary>
    public event System.Action OnExploded = delegate { };

    protected abstract void PerformVisualExplosion(Vector3 in_epicentre);
    protected abstract void ApplyExplosionToObject(GameObject in_objectInBlast, Vector3 in_epicentre, float in_delay);

    protected sealed override void OnRoomAwake()
    {
        m_renderer = GetComponent<Renderer>();
    }

    protected sealed override void OnRoomStart()
    {
        OnExplodableStart();
    }

    protected virtual void OnExplodableStart()
    {

    }

    protected virtual void OnExplodableUpdate()
    {

    }

    public void Explode( float in_explosionDelay = 0f )
    {
        // Calls made while already exploding are ignored, so the first delay and epicentre stand.
        if ( m_isExploding ) return;
        
        m_isExploding = true;
        m_explosionDelay = in_explosionDelay;

        // Prefers the renderer's bounds centre and falls back to the transform position when there
        // is no Renderer.
        m_explosionEpicentre = m_renderer != null ? m_renderer.bounds.center : transform.position;
    }

    protected sealed override void OnRoomUpdate()
    {
        if ( m_isExploding )
        {
            m_explosionDelay -= Time.getDeltaTime( Time.Channel.GAME );

            // The test is strictly below zero: with a delay of 0.5 and 0.2-second frames the value
            // reads 0.3, 0.1, then -0.1, so the explosion goes off on the third update.
            if ( m_explosionDelay < 0.0f )
            {
                PerformVisualExplosion( m_explosionEpicentre );

                Collider[] colliders = Physics.OverlapSphere( m_explosionEpicentre, m_explosionRadius );
                for ( int i = 0; i < colliders.Length; ++i )
                {
                    if ( colliders[i].gameObject != gameObject && m_interaction.ShouldInteract( colliders[i].tag ) )
                    {
                        ApplyExplosionToObject( colliders[i].gameObject, m_explosionEpicentre, m_nonCollisionExplosionDelay );
                    }
                }
                
                if ( m_destroyOnExplode )
                {
                    GameObjectUtils.ReleasePooledObjectOrDestory( gameObject );
                }
                else
                {
                    m_isExploding = false;
                }

                OnExploded();
            }
        }

        OnExplodableUpdate();
    }
}
