using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/* BaseTransition
 * 
 * This class handles the basic functions of the transition, along with how to end and start them.
 */
public class BaseTransition : MonoBehaviour
{   
    // The default time a transition will try to animate for
    public const float StandardTransitionTime = .5f;

    // the standard transition names should be as such to follow a consistent pattern across the codebase
    public const string TransitionNameIntroNew      = "DoIntroNew";
    public const string TransitionNameIntroRestore  = "DoIntroRestore";
    public const string TransitionNameOutroHide     = "DoOutroHide";
    public const string TransitionNameOutroDelete   = "DoOutroDelete";

    // They types of behaviors the transition can take on
    public enum TransitionBehavior
    {
        Push,
        Pop,
        Replace,
    }

    // The original state the transition started from
    protected StateBehavior m_originalState;
    
    // The State the transition will be going to
    protected StateBehavior m_newState;

    // How to handle the transition
    protected TransitionBehavior m_transitionBehavior;

    // Whether or not the original state is waiting for the new state to finish
    protected bool m_waitForNewState;

    // Whether or not the transition is a blocking transition
    protected bool m_sequential;

    /// <summary>
    /// Set false when a run starts and true only after MainTransitionLogic completes, before the
    /// finish callbacks run.
    /// </summary>
    private bool m_done;

	#region Common

	public StateBehavior OriginalState
	{
		get { return m_originalState; }
		set { m_originalState = value; }
	}

	public StateBehavior NewState
	{
		get { return m_newState; }
		set { m_newState = value; }
	}

    public bool WaitForNewState
    {
        get { return m_waitForNewState; }
        set { m_waitForNewState = value; }
    }

    public bool Done
    {
        get { return m_done; }
    }

    /*
     * AWAKE
     * Setup
     */
    protected virtual void Awake()
    {
        m_newState = null;
        m_originalState = null;
        // Replace is the default, so unless a caller says otherwise the outgoing state is deleted
        // when the transition finishes.
        m_transitionBehavior = TransitionBehavior.Replace;
        m_waitForNewState = false;
        m_sequential = true;
    }

    /*
     * START TRANSITION
     * Kicks off the transition's animation
     */
    public Coroutine StartTransition(StateBehavior newState, StateBehavior originalState, TransitionBehavior transitionBehavior, bool sequential)
    {
        m_newState = newState;
        m_originalState = originalState;
        m_transitionBehavior = transitionBehavior;
        m_sequential = sequential;
        return StartTransitionLogic();
    }

    protected Coroutine StartTransitionLogic()
    {
        // Reset before the coroutine starts so Done reads false for the whole run, including when
        // the same transition is started again.
        m_done = false;
        return StartCoroutine(WrapperLogic());
    }

    protected virtual IEnumerator MainTransitionLogic()
    {
        yield break;
    }

    /// <summary>
    /// Wraps the overridable logic so the completion bookkeeping runs after any subclass animation,
    /// whatever the override does.
    /// </summary>
    private IEnumerator WrapperLogic()
    {
        yield return StartCoroutine(MainTransitionLogic());
        // Done is already true when the callbacks below run, so they see the transition as
        // finished.
        m_done = true;
        OnTransitionFinished();
    }

    protected virtual void OnTransitionFinished()
    {
        if (m_originalState != null)
        {
            // Pop and Replace discard the outgoing state; only Push keeps it for a later return.
            bool delete = (m_transitionBehavior == TransitionBehavior.Pop ||
                    m_transitionBehavior == TransitionBehavior.Replace);
            m_originalState.OnTransitionOutFinished(delete);
        }
        if (m_newState != null)
        {
            m_newState.OnTransitionInFinished();
        }

        // The manager is told last, after both states have received their callbacks.
        GameMaster.Instance.TransitionManager.OnTransitionFinished(this);
    }
    #endregion

}
