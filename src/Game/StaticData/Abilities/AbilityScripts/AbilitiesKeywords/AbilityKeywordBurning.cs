/*
 * Deals true ability damage to its host over time and spreads to units the host leaves behind when
 * it moves. Each tick adds damage per second times elapsed time to an accumulator, deals only the
 * whole part and carries the fraction forward. When the host moves, a unit on its old tile that
 * isn't already burning gets a new burn at the same rate, through a triggered delegate.
 */
using System.Collections;

public class AbilityKeywordBurning : AbilityBase
{
    protected Fx m_damagePerSecond;
    protected Fx m_accumulator;

    public Fx DamagePerSecond { get { return m_damagePerSecond; } set { m_damagePerSecond = value; } }

    public AbilityKeywordBurning()
    {
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        // The caster's base DPS times DpsRatio and stacks is spread over Duration; the caster is
        // dereferenced here, so it can't be null.
        m_damagePerSecond = (caster.StatsCard.DPSBase * m_metaData.DpsRatio * stacks) / m_metaData.Duration;
    }

    public override void SetIntensity(Fx intensity)
    {
        // Intensity is taken as a total spread evenly over Duration, while GetIntensity returns
        // the per-second rate.
        m_damagePerSecond = intensity / m_metaData.Duration;
    }

    public override Fx GetIntensity()
    {
        return m_damagePerSecond;
    }

    public override void Tick(Fx deltaTimeInSeconds)
    {
        base.Tick(deltaTimeInSeconds);

        m_accumulator += m_damagePerSecond * deltaTimeInSeconds;
        if (m_accumulator >= 1)
        {
            // For example, 2.5 per second over a 0.5 s tick adds 1.25, deals 1 and keeps 0.25 for
            // the next tick.
            uint damage = (uint)m_accumulator;
            m_accumulator -= damage;

			DamagePacket packet = new DamagePacket();
            packet.Damage = damage;
            packet.DamageType = DamageType.True;
            packet.DamageSource = DamageSource.Ability;

            m_unitInstance.TakeDamage(ref packet);
        }
    }

    public override void OnUnitMoved(UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary)
    {
        if (unitThatMoved == m_unitInstance)
        {
            // Any unit in the previous tile gets attacked with burning.
            var prevUnit = AceScripter.GetUnitOnTile(m_unitInstance.Board, oldTile);
            if (prevUnit != null)
            {
                // Check to see if already burning, short-circuit and don't spread burn.
                AbilityKeywordBurning existingBurning = prevUnit.GetAbility<AbilityKeywordBurning>("Burning", 0, 0);

                if (existingBurning == null)
                {
                    PushAbilityTriggeredDelegate(SpreadBurn(prevUnit.Id), m_metaData.AnnounceOnFire);
                }
            }
        }
    }

    IEnumerator SpreadBurn(uint otherUnitId)
    {
        UnitInstance otherUnit = m_unitInstance.BattleSimulation.GetUnit(otherUnitId);
        if (otherUnit != null)
        {
            AbilityKeywordBurning burn = AceScripter.CreateAbility<AbilityKeywordBurning>("Burning");
            // The spread burn takes the current per-second rate directly, without dividing by
            // Duration again.
            burn.DamagePerSecond = m_damagePerSecond;

            otherUnit.AddAbility(burn);
        }
        yield break;
    }
}
