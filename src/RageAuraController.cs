/*
 * Controls an aura particle system on the child named "AuraParticles". Init finds it, caches it
 * and stops it; ShowAura plays or stops it; OnObjectDestroy drops the reference. Init must run
 * before ShowAura.
 */
using UnityEngine;

public class RageAuraController : RoomBehaviour
{
    private const string k_spriteChildGO = "AuraParticles";

    private ParticleSystem m_particleSystem;

    public void Init()
    {
        Maybe<ParticleSystem> particleSystem = GameObjectUtils.FindComponentFromChildObject<ParticleSystem>(this.gameObject, k_spriteChildGO );
        m_particleSystem = particleSystem.GetValue();
        m_particleSystem.Stop(true);
    }

    protected sealed override void OnObjectDestroy()
    {
        m_particleSystem = null;
    }

    public void ShowAura(bool in_show, BirdTypes.Birds in_birdType = BirdTypes.Birds.NONE)
    {
        if(in_show)
        {
            // Passing true makes Play and Stop also apply to child particle systems.
            m_particleSystem.Play(true);
        }
        else
        {
            m_particleSystem.Stop(true);
        }
    }
}
