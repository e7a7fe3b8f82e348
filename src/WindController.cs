/*
 * Implements IFan by wrapping a FanComponent and keeping the child particle systems in step with
 * it. FanStart, run from Awake, subscribes to the component's idle, blowing and sound events,
 * starts it on this transform, then sizes the particles to the trigger zone. Those events switch
 * emission and the looping wind audio on or off. Velocity queries from colliders and aim lines go
 * straight to the component.
 */
using System;
using UnityEngine;

public class WindController : MonoBehaviour, IFan
{
	private const string k_cloudParticleName = "Cloud";

	private const float k_cloudFadeAmount = 2f;

	private const float k_particleSpeedRatio = 100f;

	private const float k_simulateSkip = 120f;

	private const float k_particleSpeedMin = 10f;

	private const float k_particleSizeToTriggerSizeReduction = 0.75f;

	private ParticleSystem[] m_particleSystems;

	private ParticleSystem m_cloudParticleSystem;

	public FanComponent m_fanComponent = new FanComponent();

	private void Awake()
	{
		FanStart();
	}

	public void FanStart()
	{
		m_particleSystems = GetComponentsInChildren<ParticleSystem>();
		m_fanComponent.OnEnterIdle += new Action(OnEnterIdle);
		m_fanComponent.OnStartBlowing += new Action(OnStartBlowing);
		m_fanComponent.OnToggleSoundDelegate += ToggleSound;
		m_fanComponent.SetMonoBehaviour(this);
		m_fanComponent.m_blowDuration = 0f;
		m_fanComponent.OnFanStart(base.transform);
		InitialiseParticleSystems();
	}

	private void InitialiseParticleSystems()
	{
		// Zone depth is the trigger box's z size times its local z scale, so the particles are
		// sized to cross the zone.
		Vector3 size = m_fanComponent.Trigger.size;
		float zoneDepth = size.z * m_fanComponent.Trigger.transform.localScale.z;
		for (int i = 0; i < m_particleSystems.Length; i++)
		{
			if (m_particleSystems[i].name.Contains("Cloud"))
			{
				m_cloudParticleSystem = m_particleSystems[i];
			}
			else if (m_fanComponent.MaxAcceleration < 0f - float.Epsilon || m_fanComponent.MaxAcceleration > float.Epsilon)
			{
				m_particleSystems[i].startSpeed = 10f + m_fanComponent.MaxAcceleration / 100f;
				// Example: max acceleration 20 and depth 30 give a speed of 10 + 20/100 = 10.2 and
				// a lifetime of 30/10.2 * 0.75, about 2.2 seconds, so particles die before the far
				// edge.
				m_particleSystems[i].startLifetime = zoneDepth / m_particleSystems[i].startSpeed * 0.75f;
				// Pre-simulating 120 seconds makes the stream appear already running instead of
				// starting at the emitter.
				m_particleSystems[i].Simulate(120f);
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
		ToggleParticles(in_enabled: true);
	}

	public void SetAcceleration(float in_acceleration)
	{
		// Only forwards the value; the particle speed and lifetime set in
		// InitialiseParticleSystems are not recomputed.
		m_fanComponent.SetAcceleration(in_acceleration);
	}

	public void SetWindTurnSpeed(float in_value)
	{
		m_fanComponent.SetWindTurnSpeed(in_value);
	}

	private void OnEnterIdle()
	{
		ToggleParticles(in_enabled: false);
	}

	public void StartBlowing()
	{
		m_fanComponent.StartBlowing();
	}

	public void FadeOutClouds()
	{
		if (m_cloudParticleSystem != null)
		{
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_cloudParticleSystem.particleCount];
			m_cloudParticleSystem.GetParticles(particles);
			for (int i = 0; i < particles.Length; i++)
			{
				Color color = particles[i].color;
				// Alpha drops by 2 per unscaled second and clamps at 0, so if this is called every
				// frame, fully opaque clouds vanish in about half a second.
				color.a = Mathf.Max(color.a - 2f * Time.getDeltaTime(Time.Channel.GAME_UNSCALED), 0f);
				particles[i].color = color;
			}
			m_cloudParticleSystem.SetParticles(particles, particles.Length);
		}
	}

	private void ToggleParticles(bool in_enabled)
	{
		for (int i = 0; i < m_particleSystems.Length; i++)
		{
			ParticleSystem.EmissionModule emission = m_particleSystems[i].emission;
			emission.enabled = in_enabled;
			// Enabling jumps playback to 4 seconds in, and disabling rewinds it to 0. This covers
			// every child system, the cloud one included.
			m_particleSystems[i].time = ((!in_enabled) ? 0f : 4f);
			if (in_enabled)
			{
				m_particleSystems[i].Play();
			}
			else
			{
				m_particleSystems[i].Stop();
			}
		}
	}

	public void ModifyParticleDensity(float in_modifier)
	{
		for (int i = 0; i < m_particleSystems.Length; i++)
		{
			// Multiplies the current rate, so repeated calls compound; WindSystem guards against
			// applying the same density twice.
			m_particleSystems[i].emissionRate *= in_modifier;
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
				AppSingleton<AudioSystem>.GetInstance().Play("WindActive", 0f, 0);
			}
			else
			{
				AppSingleton<AudioSystem>.GetInstance().Stop("WindActive", 0f, 0f);
			}
		}
	}

	private void OnDestroy()
	{
		if (m_fanComponent != null)
		{
			m_fanComponent.OnFanDestroy();
		}
	}
}
