/*
 * Picks one random speed between the serialized min and max in Start and applies it to the
 * assigned Animator, or to one found on this GameObject; playbackSpeed exposes the chosen value.
 */
using UnityEngine;

/// <summary>
/// Simple controller just to slightly randomize the speed of an Animator.
/// </summary>
public class AnimatorSpeedController : MonoBehaviour
{
    [Tooltip("If left blank, will use Animator component on this GameObject.")]
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private float m_playbackSpeedMin = 0.5f;
    [SerializeField]
    private float m_playbackSpeedMax = 1f;
    private float m_playbackSpeed = 1f;
    public float playbackSpeed
    {
        get
        {
            return m_playbackSpeed;
        }

    }

    void Start()
    {
        m_playbackSpeed = Random.Range(m_playbackSpeedMin, m_playbackSpeedMax);
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }
        // With no Animator at all, the speed is still picked and readable but applies to nothing.
        if (m_animator != null)
        {
            m_animator.speed = m_playbackSpeed;
        }
    }
}
