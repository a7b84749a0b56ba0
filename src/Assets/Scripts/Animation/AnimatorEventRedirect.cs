using System;
using UnityEngine;

/// <summary>
/// AnimatorEventRedirect is a companion class to AdvancedAnimatorEvents that operates on a group of functions.
/// Use AnimatorEventRedirect to specify a set of functions meant to be triggered as a whole (e.g. "Running" or "Walking" states
/// of an animation), and have an Animator parameter to choose which one gets triggered at runtime.
/// </summary>
public class AnimatorEventRedirect : MonoBehaviour
{
    [Serializable]
    public class RedirectSet
    {
        public string m_eventToRedirect = string.Empty;
        /// <summary>
        /// Chooses which of the three AnimatableRedirectIndex fields picks the target, and only 0,
        /// 1 or 2 are accepted.
        /// </summary>
        public int m_redirectIndexToUse;
        /// <summary>
        /// Reference names passed to RunFunction, picked by index.
        /// </summary>
        public string[] m_redirects;
    }

    [SerializeField]
    private AdvancedAnimatorEvents m_advancedAnimatorEvents;

    [SerializeField]
    private RedirectSet[] m_redirectSets;

    /// <summary>
    /// Three parameters that can be linked to animators to redirect animation events to any
    /// of the functions in a redirect set.
    /// </summary>
    [HideInInspector]
    public float AnimatableRedirectIndex0;
    [HideInInspector]
    public float AnimatableRedirectIndex1;
    [HideInInspector]
    public float AnimatableRedirectIndex2;

    // Use this for initialization
    void Awake()
    {
        if (m_advancedAnimatorEvents == null)
        {
            // Falls back to a component on this same object when none was assigned.
            m_advancedAnimatorEvents = GetComponent<AdvancedAnimatorEvents>();
        }
    }

    // returns true if this object took the function for redirect, should 
    // skip normal RunFunction.
    public bool RunRedirect(string eventName)
    {
        if (m_advancedAnimatorEvents != null && m_redirectSets != null)
        {
            for (int i = 0; i < m_redirectSets.Length; i++)
            {
                RedirectSet set = m_redirectSets[i];

                if (set.m_eventToRedirect == eventName)
                {
                    // this is the set we want to redirect from, use the index to find out which function to run
                    int index = -1;
                    if (set.m_redirectIndexToUse == 0)
                    {
                        // The float is truncated toward zero: 1.9 picks index 1, and any value
                        // between -1 and 1 picks index 0.
                        index = (int)AnimatableRedirectIndex0;
                    }
                    else if (set.m_redirectIndexToUse == 1)
                    {
                        index = (int)AnimatableRedirectIndex1;
                    }
                    else if (set.m_redirectIndexToUse == 2)
                    {
                        index = (int)AnimatableRedirectIndex2;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid redirect index " + set.m_redirectIndexToUse + " for event " + eventName);
                        // Breaking stops at the first set for this event and returns false, so the
                        // original name then runs as a normal function.
                        break;
                    }

                    if (set.m_redirects != null && index >= 0 && index < set.m_redirects.Length)
                    {
                        m_advancedAnimatorEvents.RunFunction(set.m_redirects[index]);
                        return true;
                    }
                    else
                    {
                        Debug.LogWarning("redirects is null or index is out of bounds for redirect. thats probably not intended for event " + eventName);
                        break;
                    }
                }
            }
        }
        return false;
    }
}
