/*
 * After an attack that is not a complete miss and leaves the defender alive, rolls against Chance
 * and, on success, applies the configured debuff ability to that defender. The defender's id is
 * kept in m_enemyId between OnAttackFinish and the activated MainAbilityAction. MainAbilityAction
 * looks the unit up again and does nothing if it no longer exists.
 */
using System.Collections;

public class AbilityDebuffChanceOnAttack : AbilityBase
{
    protected Fx m_chance;
    protected Fx m_duration;
    protected uint m_enemyId;
    protected string m_debuffName;

    public AbilityDebuffChanceOnAttack()
        : base()
    {
        m_chance = 0;
        m_enemyId = 0;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();
        // These variables are read in OnAdd, so they hold their configured values only after the
        // ability has been added to a unit.
        m_chance = m_metaData.GetFloatVariable("Chance");
        m_duration = m_metaData.GetFloatVariable("Duration");
        m_debuffName = m_metaData.GetStringVariable("Debuff");
    }

    public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        if (!AceScripter.DidAttackMissCompletely(scores) && defender.IsAlive)
        {
            Fx chance = AceScripter.RandomFloat();
            if (chance < m_chance)
            {
                // Stored so the activated action, which takes no arguments, knows which unit to
                // debuff.
                m_enemyId = defender.Id;
                Activate();
            }
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance enemy = AceScripter.BattleSimulation.GetUnit(m_enemyId);
        if (enemy != null)
        {
            var ae = AceScripter.CreateAbility<AbilityBase>(m_debuffName);

            // Burning gets an intensity from its own DPS ratio times the caster's base DPS, and
            // every other debuff instead gets the configured Duration.
            if (ae is AbilityKeywordBurning)
            {
                AbilityKeywordBurning burning = ae as AbilityKeywordBurning;
                burning.SetIntensity(burning.MetaData.DpsRatio * m_unitInstance.StatsCard.DPSBase);
            }
            else
            {
                ae.RemainingDuration = m_duration;
            }

            enemy.AddAbility(ae);

            var visuals = new VisualTaskKragleScript(GetCurrentTaskId(), m_metaData.VfxModule);
            visuals.AddParam("caster", UnitInstance.Id);
            visuals.AddParam("target", enemy.Id);
            SendVisualTask(visuals);
        }
        yield break;
    }
}
