/*
 * Drives a fan's animation, particles and looping sound from a serializable FanComponent that owns
 * the blow and idle timing and the wind physics. At room start FanStart collects the child
 * animator and particle systems. It subscribes to the component's idle, blowing and sound events
 * and hands over this behaviour for coroutines and facing. It then starts the component and sizes
 * the particles from its trigger box. Velocity requests, acceleration and turn speed are passed on
 * to the component.
 */
using UnityEngine;

[RequireComponent(typeof(AimLineTransfromInvalidator))]
public class Fan : RoomBehaviour, IFan
{
    private const float k_particleSpeedRatio = 100f;
    private const float k_simulateSkip = 120f;
    private const float k_particleSpeedMin = 10f;
    private const float k_particleSizeToTriggerSizeReduction = 0.75f;

    public FanComponent m_fanComponent = new FanComponent();

    private ParticleSystem[] m_particleSystems;
    private SimpleViewController m_animator;
    private float m_thresholdSpeedSquared;

    protected sealed override void OnRoomStart()
    {
        FanStart();
    }

    public void FanStart()
    {
        m_animator = transform.GetComponentInChildren<SimpleViewController>();
        m_particleSystems = transform.GetComponentsInChildren<ParticleSystem>();

        // The handlers are attached, and the animator and particle arrays filled, before
        // OnFanStart. An automatic start raises OnStartBlowing and the sound event inside that
        // call.
        m_fanComponent.OnEnterIdle += OnEnterIdle;
        m_fanComponent.OnStartBlowing += OnStartBlowing;
        m_fanComponent.OnToggleSoundDelegate += ToggleSound;
        m_fanComponent.SetMonoBehaviour(this);
        m_fanComponent.OnFanStart(transform);

        // This must run after OnFanStart, because that is where the component finds the trigger
        // box that the sizing reads.
        InitialiseParticleSystems();
    }

    private void InitialiseParticleSystems()
    {
        Vector3 triggerSize = m_fanComponent.Trigger.size;
        // The box depth along its local z axis times the trigger's z scale gives the distance the
        // particles should travel.
        float triggerDistance = triggerSize.z * m_fanComponent.Trigger.transform.localScale.z;

        for(int i = 0; i < m_particleSystems.Length; ++i)
        {
            //if not set maxAccel to zero and wont show particle systems
            if(m_fanComponent.MaxAcceleration < 0 - float.Epsilon || m_fanComponent.MaxAcceleration > float.Epsilon)
            {
                // Start speed grows with acceleration: 500 gives 10 + 500 / 100 = 15. Lifetime is
                // the distance over that speed, cut to 0.75, so a 6-unit trigger gives 6 / 15 *
                // 0.75 = 0.3 seconds.
                m_particleSystems[i].startSpeed = k_particleSpeedMin + (m_fanComponent.MaxAcceleration / k_particleSpeedRatio);  
                m_particleSystems[i].startLifetime = triggerDistance / m_particleSystems[i].startSpeed * k_particleSizeToTriggerSizeReduction;                
                // Simulating ahead before Play fills the volume with particles at once rather than
                // letting them stream in from empty.
                m_particleSystems[i].Simulate(k_simulateSkip);
                m_particleSystems[i].Play();
            }
            else
            {
                m_particleSystems[i].Stop();
            }
        }
    }

    private void OnStartBlowing()
    {
        m_animator.Play();
        ToggleParticles(true);
    }

    public void SetAcceleration(float in_acceleration)
    {
        m_fanComponent.SetAcceleration(in_acceleration);
        // Particles are re-sized to the new strength; a value within float.Epsilon of zero stops
        // every particle system.
        InitialiseParticleSystems();
    }

    public void SetWindTurnSpeed(float in_value)
    {
        m_fanComponent.SetWindTurnSpeed(in_value);
    }

    private void OnEnterIdle()
    {
        m_animator.Stop();
        ToggleParticles(false);
    }

    private void ToggleParticles(bool in_enabled)
    {
        for (int i = 0; i < m_particleSystems.Length; ++i)
        {
            m_particleSystems[i].enableEmission = in_enabled;
            m_particleSystems[i].time = in_enabled == true ? 4f : 0f;   
        }
    }

    public bool TryAffectVelocity(Collider in_collision)
    {
        return m_fanComponent.TryAffectVelocity(in_collision);
    }

    public bool TryAffectVelocity(AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        return m_fanComponent.TryAffectVelocity(out_new, out_history);
    }

    public void ToggleSound(bool in_active)
    {
        if (AppSingleton<AudioSystem>.GetInstance() != null)
        {
            if (in_active)
            {
                AppSingleton<AudioSystem>.GetInstance().Play("FanActive", 0, 0);
            }
            else
            {
                AppSingleton<AudioSystem>.GetInstance().Stop("FanActive");
            }
        }
    }

    protected sealed override void OnObjectDestroy()
    {
        // Lets the component turn the fan sound off when the object goes away.
        m_fanComponent.OnFanDestroy();
    }
}
