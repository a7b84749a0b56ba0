/*
 * Plays the cursor's Mark animation through a trigger on the Animator fetched in Awake.
 */
using UnityEngine;

public class BaseCursorController : MonoBehaviour
{
  protected Animator m_animator = null;

  protected virtual void Awake()
  {
    m_animator = GetComponent<Animator>();
  }

  public virtual void DoMark()
  {
    m_animator.SetTrigger("Mark");
  }
}
