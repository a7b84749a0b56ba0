/*
 * Hands its serialized clip to the shared music player at start, using this AudioSource's
 * inspector volume as the target. Pause lowers the player's target to 40% of that volume, and
 * unpause restores it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BackgroundMusic : MonoBehaviour
{
	[SerializeField]
	AudioClip m_audioClip = null;

	private AudioSource m_audioSource;
	private float m_defaultVolume;

	private void Awake()
	{
		this.m_audioSource = this.GetComponent<AudioSource>();
		this.m_defaultVolume = this.m_audioSource.volume;
	}

	private void Start()
	{
		GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(this.m_audioClip, this.m_defaultVolume);
	}

	private void OnEnable()
	{
		
	}

	private void OnDisable()
	{

	}

	private void OnPause()
	{
		GameMaster.Instance.DefaultMusicPlayer.TargetVolume = this.m_defaultVolume * 0.4f;
	}

	private void OnUnpause()
	{
		GameMaster.Instance.DefaultMusicPlayer.TargetVolume = this.m_defaultVolume;
	}
}
