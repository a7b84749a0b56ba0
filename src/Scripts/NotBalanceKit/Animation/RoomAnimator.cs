/*
 * Places a room at y 0 or, when isNext, one room height up, taking that height from its tallest
 * child renderer. While the root Animator's layer 0 is in room_scroll, the room's y is scroll
 * times that height. The trigger flags fire waveClear or crit once on the first child's Animator
 * and are then cleared.
 */
using UnityEngine;

public class RoomAnimator : MonoBehaviour {
    public bool isNext;
    public float scroll;
    public Animator rootAnimator;

    public bool waveClearTrigger;
    public bool critTrigger;
    Renderer[] m_renderers;
    float m_offset;
    Animator m_animator;

    void Awake() {
        // Falls back to the parent's and first child's Animators, so Awake needs both a parent and
        // at least one child.
        if (!rootAnimator)
            rootAnimator = transform.parent.GetComponent<Animator>();
        if (!m_animator)
            m_animator = transform.GetChild(0).GetComponent<Animator>();

        m_offset = 0.0f;
        m_renderers = GetComponentsInChildren<Renderer>();
        foreach(Renderer renderer in m_renderers) {
            if(renderer.bounds.size.y > m_offset) {
                m_offset = renderer.bounds.size.y;
            }
            Debug.Log(m_offset);
        }

        if (isNext) {
            transform.position = MathUtil.ChangeY(transform.position, m_offset);
            scroll = 1.0f;
        } else {
            transform.position = MathUtil.ChangeY(transform.position, 0.0f);
            scroll = 0.0f;
        }
    }

    void Update() {

        if (rootAnimator.GetCurrentAnimatorStateInfo(0).IsName("room_scroll")) {
            transform.position = new Vector3(0, scroll*m_offset, transform.position.z);
        }

        if (waveClearTrigger) {
            m_animator.SetTrigger("waveClear");
            waveClearTrigger = false;
        }

        if (critTrigger) {
            m_animator.SetTrigger("crit");
            critTrigger = false;
        }
    }
}
