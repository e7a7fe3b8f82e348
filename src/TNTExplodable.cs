/*
 * An explosion that pushes physics bodies and plays fizzing and countdown sounds while armed.
 * Start sets the countdown timer, a random first fizz delay and the room's pools manager. The
 * visual explosion plays a sound, a growing ground decal, a particle effect scaled to the blast
 * diameter and a camera shake. For each object in the blast, its TNT responders are told about the
 * blast. A non-kinematic rigidbody also gets an explosion force, and any VelocityChangedEvent on
 * it is then told the resulting velocity.
 */
using System.Collections;
using UnityEngine;


public class TNTExplodable : Explodable
{
    /// <summary>
    /// Seconds between countdown ticks, and the range in seconds for the random gap between fizz
    /// sounds.
    /// </summary>
    private const float m_countdownMax = 1f;
    private const float m_idleMax = 10f;
    private const float m_idleMin = 5f;
    private const string k_explosionDecalPoolName = "TNTExplosionDecalPool";
    private const string k_explosionParticlesPoolName = "TNTExplosionParticleEffects";
    /// <summary>
    /// An object with a Braking component is hit four times as hard: the default force of 500
    /// becomes 2000.
    /// </summary>
    private const float k_brakingObjectMultiplier = 4f;

    private                 float                       m_countdownDelay;
    private                 float                       m_idleDelay;

    private                 CameraController            m_cameraController;
    private                 Maybe<RoomPoolsManager>     m_poolsManager          = Maybe<RoomPoolsManager>.None();

    [Range(0.1f, 1000.0f)]
    [Tooltip("Force of the explosion")]
    public                  float                       m_explosiveForce        = 500.0f;
    [Tooltip("Id of 'Unstable Fizzing' sound effect in audio bank")]
    public                  string                      m_idleSfxId             = string.Empty;
    [Tooltip("Id of 'Countdown' sound effect in audio bank")]
    public                  string                      m_countdownSfxId        = string.Empty;

    protected sealed override void OnExplodableStart()
    {
        m_cameraController = Camera.main.GetComponent<CameraController>();
        m_countdownDelay = m_countdownMax;

        // Each instance draws its own first fizz time between 5 and 10 seconds.
        m_idleDelay = Random.Range(m_idleMin, m_idleMax);

        InitialisePoolsManagerReference();
    }

    private void InitialisePoolsManagerReference()
    {
        Maybe<RoomPoolsManager> manager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);
        m_poolsManager = manager;
    }

    protected override void PerformVisualExplosion(Vector3 in_epicentre)
    {
        AppSingleton<AudioSystem>.GetInstance().Play(m_explosionSfxId, 0f, 0);

        RoomPoolsManager poolsMgr = m_poolsManager.GetValue();

        //Projector Decal
        {
            Maybe<PoolsManagerPool> decalPoolOpt = poolsMgr.TryGetPool(k_explosionDecalPoolName);
            UnityEngine.Assertions.Assert.IsTrue(decalPoolOpt.HasValue());

            PoolsManagerPool decalPool = decalPoolOpt.GetValue();
            Maybe<PooledGameObject> decalOpt = decalPool.GetPooledObject(decalPool.name, in_epicentre, Vector3.zero, Vector3.one); 
        
            if (decalOpt.HasValue())
            {
                ProjectorAnimator decalAnimator = decalOpt.GetValue().GetComponentInChildren<ProjectorAnimator>();
                if (decalAnimator)
                {
                    decalAnimator.StartScalingAnimation(0f, m_explosionRadius, 0.05f, 0.2f, 10f, 3f);
                }
            }
        }

        //Projector Effect
        {
            Maybe<PoolsManagerPool> particlesPoolOpt = poolsMgr.TryGetPool(k_explosionParticlesPoolName);
            UnityEngine.Assertions.Assert.IsTrue(particlesPoolOpt.HasValue());

            PoolsManagerPool particlesPool = particlesPoolOpt.GetValue();
            // Scaled to the blast diameter: a radius of 4 gives a uniform scale of 8.
            particlesPool.GetPooledObject(particlesPool.name, in_epicentre, Vector3.zero, Vector3.one * m_explosionRadius * 2.0f);
        }

        m_cameraController.ShakeExplosion(1f);
    }

    protected override void ApplyExplosionToObject(GameObject in_objectInBlast, Vector3 in_epicentre, float in_delay)
    {
        {
            // GetComponents looks only on this object, not its children. Each responder gets the
            // epicentre, force, radius and this object's delay.
            ITNTExplosionResponder[] responders = in_objectInBlast.GetComponents<ITNTExplosionResponder>();
            if(responders != null)
            {
                for(int i = 0; i < responders.Length; ++i)
                {
                    responders[i].OnTNTExplosionResponse(in_epicentre, m_explosiveForce, m_explosionRadius, in_delay);
                }
            }
        }

        {
            Rigidbody rigidBody = in_objectInBlast.GetComponent<Rigidbody>();
            if (rigidBody != null && !rigidBody.isKinematic)
            {
                float explosiveForce = m_explosiveForce;

                if (in_objectInBlast.GetComponent<Braking>() != null)
                {
                    explosiveForce *= k_brakingObjectMultiplier;
                }

                // AddExplosionForce weakens the force with distance from the epicentre out to the
                // radius. By default it is applied as a continuous force, so the velocity changes
                // only in the next physics step.
                rigidBody.AddExplosionForce(explosiveForce, in_epicentre, m_explosionRadius);

                VelocityChangedEvent velocityChangeEvent = in_objectInBlast.GetComponent<VelocityChangedEvent>();
                if (velocityChangeEvent != null)
                {
                    // Listeners are told the new velocity once the physics step has applied the
                    // force, so anything that tracks speed sees the push.
                    velocityChangeEvent.StartCoroutine(NotifyVelocityAfterPhysicsStep(rigidBody, velocityChangeEvent));
                }
            }
        }
    }

    /// <summary>
    /// The coroutine runs on the VelocityChangedEvent's behaviour, so it stops if that object is
    /// destroyed or deactivated. The null checks cover the body or the event being destroyed during
    /// the wait.
    /// </summary>
    private IEnumerator NotifyVelocityAfterPhysicsStep(Rigidbody in_body, VelocityChangedEvent in_event)
    {
        yield return new WaitForFixedUpdate();
        if (in_body != null && in_event != null)
        {
            in_event.NotifyVelocityChanged(in_body.velocity);
        }
    }

    protected sealed override void OnExplodableUpdate()
    {
        // Both sounds play only while the base class marks the TNT as exploding.
        if (m_isExploding)
        {
            if (m_explosionDelay >= 0f && !string.IsNullOrEmpty(m_countdownSfxId))
            {
                m_countdownDelay -= Time.getDeltaTime(Time.Channel.GAME);
                if (m_countdownDelay < 0f)
                { 
                    // Adding one second rather than resetting keeps the overshoot, so ticks stay
                    // one second apart. At 1.003 s elapsed from the 1.0 start, the timer reads
                    // -0.003 and becomes 0.997.
                    m_countdownDelay += 1f;
                    AppSingleton<AudioSystem>.GetInstance().Play(m_countdownSfxId, 0f, 0);
                }
            }
           
            if (!string.IsNullOrEmpty(m_idleSfxId))
            {
                m_idleDelay -= Time.getDeltaTime(Time.Channel.GAME);
                if (m_idleDelay < 0f)
                {
                    // Each fizz draws a fresh 5-to-10 second gap and keeps the overshoot, so
                    // fizzes come at irregular times.
                    m_idleDelay += Random.Range(m_idleMin, m_idleMax);
                    AppSingleton<AudioSystem>.GetInstance().Play(m_idleSfxId, 0f, 0);
                }
            }
        }
    }
}
