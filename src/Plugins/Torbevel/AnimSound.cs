/*
 * Plays one of a serialized list of clips when an animation event fires, choosing the clip by the
 * event's integer parameter.
 */
using UnityEngine;

public class AnimSound : UnityEngine.MonoBehaviour
{

	[UnityEngine.SerializeField]
	private UnityEngine.AudioClip[] m_clips = new UnityEngine.AudioClip[0];

	public void PlaySound(UnityEngine.AnimationEvent e)
	{
		if (e.intParameter >= 0 && e.intParameter < m_clips.Length)
		{
			// Each call gets its own child object and AudioSource, destroyed after the clip's
			// length, so overlapping events don't cut each other off; a null clip's object is
			// destroyed at once.
			UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
			gameObject.transform.SetParent(base.transform);
			UnityEngine.AudioSource audioSource = gameObject.AddComponent<UnityEngine.AudioSource>();
			audioSource.clip = m_clips[e.intParameter];
			audioSource.volume = 1f;
			audioSource.priority = 10000;
			audioSource.Play();
			UnityEngine.Object.Destroy(gameObject, audioSource.clip != null ? audioSource.clip.length : 0f);
		}
		else
		{
			UnityEngine.Debug.LogWarning("Could not play sound.");
		}
	}
}
