/*
 * Deals growing true damage to its own unit on every Tick. OnAdd sets the starting rate. Tick then
 * doubles the rate on a repeating countdown and pays out damage in whole steps of TickInterval,
 * keeping the leftover time in m_timer for later frames.
 */
using UnityEngine;

// Temporary status whose damage doubles every DoubleTimeInSecs seconds, starting at HealthRatio of max health as damage per second
public class AbilityTemporary : AbilityBase
{
    protected Fx m_damagePerSecond;
    protected Fx m_timer;
    protected Fx m_doubleUpTimer;
    
    /// <summary>
    /// Damage is paid in chunks of this length rather than on every frame.
    /// </summary>
    private readonly Fx TickInterval = Fx.FromFloat(0.333f);


    public AbilityTemporary() : base()
    {
        m_damagePerSecond = 0;
    }
    
    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();
        m_damagePerSecond = (uint)(m_metaData.HealthRatio * m_unitInstance.MaxHealthFinal);
        m_doubleUpTimer = m_metaData.GetFloatVariable("DoubleTimeInSecs");
    }

    public override void Tick(Fx deltaTimeInSeconds)
    {
        base.Tick(deltaTimeInSeconds);

        m_doubleUpTimer -= deltaTimeInSeconds;
        // The doubling is checked before damage is paid, so the step that crosses it already uses
        // the doubled rate.
        if( m_doubleUpTimer <= 0 )
        {
            m_damagePerSecond *= 2; // exponent
            m_doubleUpTimer = m_metaData.GetFloatVariable("DoubleTimeInSecs");  
        }

        m_timer += deltaTimeInSeconds;

        // For example, m_timer 0.7 gives 2 steps and carries about 0.034 seconds over.
        int ticks = (int)(m_timer / TickInterval);
        if( ticks > 0 )
        {
            m_timer -= ticks * TickInterval;

            // For example, 30 per second over 2 steps gives 30 * 0.333 * 2 = 19.98, truncated to
            // 19; at least 1 damage is always dealt.
            uint damage = MathUtil.Max( (uint)(m_damagePerSecond * TickInterval * ticks), 1 );

            DamagePacket packet = new DamagePacket();
            packet.Damage = damage;
            packet.DamageType = DamageType.True;
            packet.DamageSource = DamageSource.Ability;
            m_unitInstance.TakeDamage(ref packet);
        }
    }
}
