/*
 * Plays one clip at a time on the AudioSource fetched in Awake, at a master volume passed through
 * a power curve.
 */
using UnityEngine;

public class SfxPlayer : MonoBehaviour
{
	private AudioSource m_audioSource = null;
	private float m_masterVolume = 1.0f;
	private float m_masterVolumeGet = 1.0f;

	public float MasterVolume
	{
		get
		{
			return m_masterVolumeGet;
		}
		set
		{
			// The getter returns the clamped setting. Playback uses that setting raised to
			// Loudness.Exponents.Set, so 0.5 becomes 0.25 at exponent 2.
			m_masterVolumeGet = Mathf.Clamp01(value);
			m_masterVolume = Mathf.Pow(m_masterVolumeGet, Loudness.Exponents.Set);
		}
	}

	void Awake()
	{
		m_audioSource = GetComponent<AudioSource>();
	}

	public void PlaySound(AudioClip clip)
	{
		if (clip == null)
		{
			return;
		}
		m_audioSource.clip = clip;
		m_audioSource.volume = m_masterVolume;
		m_audioSource.Play();
	}
}
