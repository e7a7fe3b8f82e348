/*
 * Plays the PiggyPop particle systems when a DestroyHealthResponder starts its delayed
 * destruction. The delay is set to 0.22 s so the effect runs before the object goes. The particles
 * are stopped in Awake, so they play only on that event.
 */
using UnityEngine;

[RequireComponent(typeof(DestroyHealthResponder))]
public class PigDestroyEffect : MonoBehaviour
{
    const string k_particleEffectObjectName = "PiggyPop";
    const float k_effectDuration = 0.22f;

    DestroyHealthResponder m_destroyHealthResponder = null;

    ParticleSystem[] m_popParticles = null;

    void Awake()
    {
        m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
        // The delay set here is the window in which the pop plays.
        m_destroyHealthResponder.SetDestructionDelay(k_effectDuration);
        m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent += StartDestroyEffect;

        Transform particleObjectParent = transform.FindChild(k_particleEffectObjectName);
        // GetComponentsInChildren also includes a particle system on PiggyPop itself.
        m_popParticles = particleObjectParent.GetComponentsInChildren<ParticleSystem>();

        StopPopParticles();
    }

    void PlayPopParticles()
    {
        for (int i = 0; i < m_popParticles.Length; ++i)
        {
            m_popParticles[i].Play();
        }
    }

    void StopPopParticles()
    {
        for (int i = 0; i < m_popParticles.Length; ++i)
        {
            m_popParticles[i].Stop();
        }
    }

    void StartDestroyEffect()
    {
        PlayPopParticles();
    }

    void OnDestroy()
    {
        if (m_destroyHealthResponder != null)
        {
            m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent -= StartDestroyEffect;
        }
    }
}
