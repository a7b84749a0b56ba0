/*
 * Plays hit, crit and miss feedback through Animator triggers, and a crit also passes its streak
 * tier.
 */
using UnityEngine;

public class BaseFeedbackController : MonoBehaviour
{
  protected Animator m_animator = null;

  protected virtual void Awake()
  {
    m_animator = GetComponent<Animator>();
  }

  public virtual void DoHit()
  {
    m_animator.SetTrigger("Hit");
  }

  public virtual void DoCrit(int streakTier)
  {
    m_animator.SetInteger("StreakTier", streakTier);
    m_animator.SetTrigger("Crit");
  }

  public virtual void DoMiss()
  {
    m_animator.SetTrigger("Miss");
  }

  /// <summary>
  /// Clears any trigger that was set but not yet consumed, so it cannot fire later.
  /// </summary>
  public virtual void Reset()
  {
    m_animator.ResetTrigger("Hit");
    m_animator.ResetTrigger("Crit");
    m_animator.ResetTrigger("Miss");
  }
}
