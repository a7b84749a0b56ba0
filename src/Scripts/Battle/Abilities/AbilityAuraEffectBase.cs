/// <summary>
/// Base for buffs that an aura source places on units. When the buff is removed or its holder dies,
/// it tells its source, if one is set, so the source stops tracking it. It does this before running
/// the base removal or death handling.
/// </summary>
public class AbilityAuraEffectBase : AbilityBase
{
    protected IAbilityAuraSource m_auraSource;

    public AbilityAuraEffectBase()
    {
    }

    public IAbilityAuraSource AuraSource
    {
        get { return m_auraSource; }
        set { m_auraSource = value; }
    }

    public override bool IsAuraEffect
    {
        get { return true; }
    }

    public override void OnRemove()
    {
        if (m_auraSource != null)
        {
            m_auraSource.AuraEffectRemoved(this);
        }
        base.OnRemove();
    }

    public override void OnDeath()
    {
        if (m_auraSource != null)
        {
            m_auraSource.AuraEffectRemoved(this);
        }
        base.OnDeath();
    }
}
