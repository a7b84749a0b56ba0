// Stand-in for UnityEngine.AudioSource: keeps clip, volume, priority and play state; plays nothing.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private AudioClip m_clip;
		private float m_volume = 1f;
		private int m_priority = 128;
		private bool m_isPlaying;

		public AudioClip clip
		{
			get { return m_clip; }
			set { m_clip = value; }
		}

		public float volume
		{
			get { return m_volume; }
			set { m_volume = Mathf.Clamp01(value); }
		}

		public int priority
		{
			get { return m_priority; }
			set { m_priority = value; }
		}

		public bool isPlaying { get { return m_isPlaying; } }

		public void Play()
		{
			// Unlike Unity, isPlaying never turns false again once set.
			m_isPlaying = true;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}
}
