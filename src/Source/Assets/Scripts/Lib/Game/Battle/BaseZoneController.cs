/*
 * Shows a timing zone whose good and perfect regions are stretched along x, and reports results
 * through Animator parameters.
 */
using UnityEngine;

public class BaseZoneController : MonoBehaviour
{
  [SerializeField]  protected Transform m_goodZone;
  [SerializeField]  protected Transform m_perfectZone;

  protected Animator m_animator = null;

  protected virtual void Awake()
  {
    m_animator = GetComponent<Animator>();
  }

  public virtual void Configure(float goodWidth, float perfectWidth, float perfectOffset, int streakTier)
  {
    // Only the x scale of each zone changes; y and z keep their current values.
    m_goodZone.localScale = new Vector3(goodWidth, m_goodZone.localScale.y, m_goodZone.localScale.z);
    m_perfectZone.localScale = new Vector3(perfectWidth, m_perfectZone.localScale.y, m_perfectZone.localScale.z);
    m_perfectZone.localPosition = new Vector3(perfectOffset, m_perfectZone.localPosition.y, m_perfectZone.localPosition.z);

    m_animator.SetInteger("StreakTier", streakTier);
    m_animator.SetBool("Perfect", false);
    // Every Configure resets the zone to "no score" (-1) and "not perfect", so it needs to run
    // before each round.
    m_animator.SetInteger("Score", -1);
  }

  public virtual void DoScore(TimingScore score)
  {
    // Score holds the enum's integer value, and the Scored trigger then plays the result.
    m_animator.SetInteger("Score", (int)score);
    m_animator.SetTrigger("Scored");
  }

  public virtual void SetPerfect()
  {
    m_animator.SetBool("Perfect", true);
  }
}
