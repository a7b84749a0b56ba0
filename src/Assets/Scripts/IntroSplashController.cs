using System.Collections;
using UnityEngine;

public class IntroSplashController : MonoBehaviour
{
	public delegate void IntroSplashDelegate();
	public event IntroSplashDelegate OnSplashNearlyFinished;
	public event IntroSplashDelegate OnSplashFinished;

	[SerializeField]
	private float m_nearlyFinishedTime = 2.5f;

	[SerializeField]
	private float m_splashDuration = 3.0f;

	public void PlaySplashIntro()
	{
		// Each call starts its own sequence, so calling twice raises both events twice.
		StartCoroutine(SplashSequence());
	}

	private IEnumerator SplashSequence()
	{
		yield return new WaitForSeconds(m_nearlyFinishedTime);
		if (OnSplashNearlyFinished != null)
		{
			OnSplashNearlyFinished();
		}

		// Waits the rest of the splash, 0.5 s with the defaults, so the finished event comes
		// m_splashDuration after the start.
		yield return new WaitForSeconds(m_splashDuration - m_nearlyFinishedTime);
		if (OnSplashFinished != null)
		{
			OnSplashFinished();
		}
	}
}
