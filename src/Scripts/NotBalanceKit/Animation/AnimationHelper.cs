/*
 * Drives an Animator from inspector-set bools: it can start the current layer-0 state at a random
 * normalized time, and each frame it turns a set waveClear or crit flag into a one-shot trigger.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationHelper : MonoBehaviour {
    public bool randomStart;
    public bool waveClear;
    public bool crit;

    Animator m_animator;

    void Awake() {
        m_animator = GetComponent<Animator>();
        if (randomStart)
            m_animator.Play(m_animator.GetCurrentAnimatorStateInfo(0).nameHash, 0, Random.Range(0f, 1f));
    }

    void Update() {
        if (waveClear) {
            try {
                m_animator.SetTrigger("waveClear");
            } catch (System.Exception ex) {
                Debug.LogWarning("Error setting 'waveClear' trigger in " + transform.gameObject + ". Animator parameter likely doesnt exist. " + ex);
            }
            // The flag is cleared after the try block whether or not SetTrigger threw, so each set
            // fires the trigger at most once.
            waveClear = false;
        }

        if (crit) {
            try {
                m_animator.SetTrigger("crit");
            } catch (System.Exception ex) {
                Debug.LogWarning("Error setting 'crit' trigger in " + transform.gameObject + ". Animator parameter likely doesnt exist. " + ex);
            }
            crit = false;
        }
    }
}
