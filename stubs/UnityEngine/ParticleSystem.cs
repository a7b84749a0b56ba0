// Stand-in for UnityEngine.ParticleSystem: play state, settings and the particles handed to it; emits nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool m_isPlaying = true;
		private bool m_enableEmission = true;
		private int m_maxParticles = 1000;
		private Color m_startColor = Color.white;
		private List<Particle> m_particles = new List<Particle>();

		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float lifetime;
			public float startLifetime;
		}

		public bool enableEmission
		{
			get { return m_enableEmission; }
			set { m_enableEmission = value; }
		}

		public int maxParticles
		{
			get { return m_maxParticles; }
			set { m_maxParticles = value; }
		}

		public Color startColor
		{
			get { return m_startColor; }
			set { m_startColor = value; }
		}

		public bool IsAlive()
		{
			return m_isPlaying || m_particles.Count > 0;
		}

		/// <summary>
		/// Returns only particles stored by SetParticles, since this stub never emits, unlike
		/// Unity, whose playing system spawns its own.
		/// </summary>
		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, m_particles.Count);
			m_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = new List<Particle>(particles);
			m_particles.RemoveRange(size, m_particles.Count - size);
		}
	}
}
