/*
 * Moves, slides and pops shell screens for screen-to-screen transitions that run under a
 * ShellRoot. The ShellRoot must be assigned before PopScreensDownTo or PopAllScreensExcept is
 * called, because both read and change its ScreenStack. SlideScreen is a coroutine that moves a
 * screen horizontally. When the transition finishes, the ShellRoot is notified before the base
 * finishing logic runs.
 */
using UnityEngine;

public class ShellScreenTransition : BaseTransition
{
	protected ShellRoot m_shellRoot;

	public ShellRoot ShellRoot
	{
		get { return m_shellRoot; }
		set { m_shellRoot = value; }
	}

	/// <summary>
	/// With no ShellRoot assigned, only the base finishing logic runs.
	/// </summary>
	protected override void OnTransitionFinished()
	{
		if (m_shellRoot != null)
		{
			m_shellRoot.OnTransitionFinished(this);
		}

		base.OnTransitionFinished();
    }

	/// <summary>
	/// Only x is animated and y is forced to 0; because time is added after each yield, the first
	/// frame is drawn exactly at startX.
	/// </summary>
	protected System.Collections.IEnumerator SlideScreen(BaseShellScreen screen, float startX, float endX)
	{
		RectTransform screenTransform = screen.transform as RectTransform;
		screenTransform.anchoredPosition = new Vector2(startX, 0.0f);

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

			screenTransform.anchoredPosition = new Vector2(Mathf.Lerp(startX, endX, k), 0.0f);

			yield return null;
			elapsedTime += Time.deltaTime;
		}

		// The last loop frame has k below 1, so this snaps the screen exactly onto endX.
		screenTransform.anchoredPosition = new Vector2(endX, 0.0f);
	}

	/// <summary>
	/// Reads the top screen on every pass, so it relies on PopScreen shrinking ScreenStack; if
	/// targetScreen is not in the stack, screens keep being popped until the stack is empty.
	/// </summary>
	protected void PopScreensDownTo(BaseShellScreen targetScreen)
	{
		System.Collections.Generic.List<BaseShellScreen> screenStack = m_shellRoot.ScreenStack;

		while (screenStack.Count > 0)
		{
			BaseShellScreen screen = screenStack[screenStack.Count - 1];
			if (screen != targetScreen)
			{
				m_shellRoot.PopScreen(screen);
			}
			else
			{
				break;
			}
		}
	}

	protected void PopAllScreensExcept(BaseShellScreen screenToRemain)
	{
		System.Collections.Generic.List<BaseShellScreen> screenStack = m_shellRoot.ScreenStack;

		bool popped = true;

		while (popped)
		{
			popped = false;

			// The scan restarts from index 0 after each pop because PopScreen changes the list;
			// e.g. with [A,B,C] and B kept, A is popped, then C, then a pass finding only B ends
			// the loop.
			for (int i = 0; i < screenStack.Count; ++i)
			{
				BaseShellScreen screen = screenStack[i];

				if (screen != screenToRemain)
				{
					m_shellRoot.PopScreen(screen);
					popped = true;

					break;
				}
			}
		}
	}
}
