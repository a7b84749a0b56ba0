/*
 * Plays a fade-out of the original state and then a fade-in of the new state, one after the other,
 * waiting for each state's own transition to finish.
 */
using System.Collections;
using UnityEngine;

/*
 * DefaultFadeTransition
 *    Fades the original state out and the new state in, replacing the original.
 */
public class DefaultFadeTransition : BaseTransition
{
	private bool m_hideNewStateDuringFadeOut = true;

	public bool HideNewStateDuringFadeOut
	{
		get { return m_hideNewStateDuringFadeOut; }
		set { m_hideNewStateDuringFadeOut = value; }
	}

	public Coroutine StartTransition(StateBehavior newState, StateBehavior originalState)
	{
		return StartTransition(newState, originalState, TransitionBehavior.Replace, true);
	}

	protected override IEnumerator MainTransitionLogic()
	{
		// The new state is hidden only when an original state must fade out first. With no
		// original state, the new state is left as it is until it is activated below.
		if (m_newState != null && m_hideNewStateDuringFadeOut && m_originalState != null)
		{
			m_newState.gameObject.SetActive(false);
		}
		if (m_originalState != null)
		{
			yield return m_originalState.StartTransition(TransitionNameOutroDelete);
		}
		if (m_newState != null)
		{
			m_newState.gameObject.SetActive(true);
			yield return m_newState.StartTransition(TransitionNameIntroNew);
		}
	}
}
