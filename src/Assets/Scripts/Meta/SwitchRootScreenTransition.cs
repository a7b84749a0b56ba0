/*
 * Swaps the root screen for a new one. The old screen fades out and grows to 1.2 times its size
 * while the new screen scales up from zero. Both run at the same time as the screens' own outro
 * and intro transitions. Once all of these finish, the old screen is deactivated. When the
 * transition ends, every screen except the new one is popped from the ShellRoot stack before the
 * base finishing logic notifies the ShellRoot.
 */
using UnityEngine;

public class SwitchRootScreenTransition : ShellScreenTransition
{
	public Coroutine StartTransition(BaseShellScreen newState, BaseShellScreen originalState)
	{
		return StartTransition(newState, originalState, TransitionBehavior.Replace, true);
	}

	protected override System.Collections.IEnumerator MainTransitionLogic()
	{
		BaseShellScreen newScreen = m_newState as BaseShellScreen;
		BaseShellScreen originalScreen = m_originalState as BaseShellScreen;

		// The scale and alpha animations and the two state transitions all start at once; the
		// yields below only wait, so the total time is that of the longest.
		Coroutine currentScreenSlide = StartCoroutine(FadeGrowOut(originalScreen, 1.2f));
		Coroutine targetScreenSlide = null;

		if (newScreen != null)
		{
			targetScreenSlide = StartCoroutine(ZoomIn(newScreen, new Vector3(1.0f, 1.0f, 1.0f)));
		}

		Coroutine originalStateTransition = m_originalState.StartTransition(TransitionNameOutroDelete);
		Coroutine newStateTransition = m_newState.StartTransition(TransitionNameIntroRestore);

		yield return currentScreenSlide;

		if (targetScreenSlide != null)
		{
			yield return targetScreenSlide;
		}

		yield return originalStateTransition;
		yield return newStateTransition;

		if (originalScreen != null)
		{
			// The old screen is fully faded by this point, so it is switched off rather than left
			// drawing at zero alpha.
			originalScreen.gameObject.SetActive(false);
		}
	}

	protected override void OnTransitionFinished()
	{
		// Pruning happens before the base call, so the ShellRoot is notified after its stack holds
		// only the new screen.
		PopAllScreensExcept(m_newState as BaseShellScreen);
		base.OnTransitionFinished();
    }

	/// <summary>
	/// endScale is a multiplier; e.g. a start scale of (1,1,1) with 1.2 ends at (1.2,1.2,1), and z
	/// is kept from the start scale.
	/// </summary>
	protected System.Collections.IEnumerator FadeGrowOut(BaseShellScreen screen, float endScale)
	{
		RectTransform screenTransform = screen.transform as RectTransform;
		Vector3 startScale = screenTransform.localScale;
		Vector3 actualEndScale = startScale * endScale;


        // A CanvasGroup is added when missing so the whole screen's alpha can be faded.
        CanvasGroup cg = screen.GetComponent<CanvasGroup>();
		if( cg == null )
			cg = screen.gameObject.AddComponent<CanvasGroup>();

        
		float startAlpha = cg.alpha;
		float endAlpha = 0f;
        

		float elapsedTime = 0;
		const float transitionTime = 0.5f;

		while (elapsedTime < transitionTime)
		{
			float k = 1.0f;
			if (transitionTime > 0.0f)
			{
				k = Mathf.Min(1.0f, elapsedTime / transitionTime);
			}

			// Smoother step
			k = -2.0f * k * k * k + 3.0f * k * k;

			screenTransform.localScale = new Vector3(Mathf.Lerp(startScale.x, actualEndScale.x, k),
				Mathf.Lerp(startScale.y, actualEndScale.y, k),
				startScale.z);
			cg.alpha = Mathf.Lerp (startAlpha, endAlpha, k);

			yield return null;
			elapsedTime += Time.deltaTime;
		}
	}

	/// <summary>
	/// Always starts from zero scale, whatever the screen's current scale, and snaps to endScale
	/// after the loop because the last frame stops short of k=1.
	/// </summary>
	protected System.Collections.IEnumerator ZoomIn(BaseShellScreen screen, Vector3 endScale)
	{
		RectTransform screenTransform = screen.transform as RectTransform;
		Vector3 startScale = new Vector3 (0f, 0f, 0f);
		
		float elapsedTime = 0;
		const float transitionTime = 0.5f;

		while (elapsedTime < transitionTime)
		{
			float k = 1.0f;
			if (transitionTime > 0.0f)
			{
				k = Mathf.Min(1.0f, elapsedTime / transitionTime);
			}

			// Smoother step
			k = -2.0f * k * k * k + 3.0f * k * k;

			screenTransform.localScale = new Vector3(Mathf.Lerp(startScale.x, endScale.x, k),
				Mathf.Lerp(startScale.y, endScale.y, k),
				endScale.z);

			yield return null;
			elapsedTime += Time.deltaTime;
		}

		screenTransform.localScale = new Vector3 (endScale.x, endScale.y, endScale.z);
	}
}
