using UnityEngine;

/// <summary>
/// Controls the animation and visual variations of the Impactspray attack boosters cone hit effect
/// </summary>
public class ImpactSprayConeEffect : SpecialEffectBase
{
    protected Animator m_animator;

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
    }

    public override void Reconstruct()
    {
        base.Reconstruct();
    }

    /// <summary>
    /// Sets the animator's integer StreakTier; the animator controller decides what each tier
    /// shows.
    /// </summary>
    public void SetStreakTier(int tier)
    {
        m_animator.SetInteger("StreakTier", tier);
    }
}
