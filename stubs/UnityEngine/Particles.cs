// Stand-in for UnityEngine's ParticleSystem (with its Particle and EmissionModule) and ParticleSystemRenderer. Nothing is emitted: it
// keeps the play state, time, emission and start settings the game sets, and the particles it is given.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private Particle[] m_particles = new Particle[0];
		private bool m_emissionEnabled = true;

		public bool isPlaying { get; private set; }
		public float time { get; set; }
		public bool loop { get; set; } = true;
		public float startSpeed { get; set; } = 5.0f;
		public float startLifetime { get; set; } = 5.0f;
		public float emissionRate { get; set; } = 10.0f;
		public bool enableEmission { get { return m_emissionEnabled; } set { m_emissionEnabled = value; } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public int particleCount { get { return m_particles.Length; } }

		public void Play(bool in_withChildren = true)
		{
			isPlaying = true;
		}

		public void Stop(bool in_withChildren = true)
		{
			isPlaying = false;
		}

		/// <summary>Moves the time on (from 0 when restarting) and leaves the system paused, as Unity does.</summary>
		public void Simulate(float in_time, bool in_withChildren = true, bool in_restart = true)
		{
			time = (in_restart ? 0.0f : time) + in_time;
			isPlaying = false;
		}

		public int GetParticles(Particle[] out_particles)
		{
			int count = System.Math.Min(out_particles.Length, m_particles.Length);
			System.Array.Copy(m_particles, out_particles, count);
			return count;
		}

		public void SetParticles(Particle[] in_particles, int in_size)
		{
			m_particles = new Particle[System.Math.Min(in_size, in_particles.Length)];
			System.Array.Copy(in_particles, m_particles, m_particles.Length);
		}

		public struct Particle
		{
			public Color32 color { get; set; }
		}

		/// <summary>A handle on its system, as in Unity: setting it on a copy changes the system.</summary>
		public struct EmissionModule
		{
			private readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem in_system)
			{
				m_system = in_system;
			}

			public bool enabled
			{
				get { return m_system.m_emissionEnabled; }
				set { m_system.m_emissionEnabled = value; }
			}
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
