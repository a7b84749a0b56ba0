/*
 * When the host's attack lands at least partly and the defender survives, rolls against Chance. On
 * success it gives that defender an Intimidated ability lasting for the Duration variable.
 */
using System.Collections;

public class AbilityIntimidateChanceOnAttack : AbilityBase
{
    protected Fx m_chance;
    protected Fx m_duration;
    protected uint m_enemyId;

    public AbilityIntimidateChanceOnAttack()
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

        m_chance = m_metaData.GetFloatVariable("Chance");
        m_duration = m_metaData.GetFloatVariable("Duration");
    }

    public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        if (!AceScripter.DidAttackMissCompletely(scores) && defender.IsAlive)
        {
            Fx rand = AceScripter.RandomFloat();

            if (rand < m_chance)
            {
                // Only the id is kept because the action runs later; the unit is looked up again
                // at that point and skipped if it's gone.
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
            AbilityIntimidated ae = AceScripter.CreateAbility<AbilityIntimidated>("Intimidated");
            // The duration comes from this ability's metadata and replaces whatever the new
            // Intimidated ability starts with.
            ae.RemainingDuration = m_duration;
            enemy.AddAbility(ae);
        }

        yield break;
    }
}
