/*
 * Announces that a unit activated an ability, then pushes the ability's own task onto the
 * simulation when there is one, all in a single step. Its sync hash covers the unit id, the
 * ability instance id and whether a follow-up task exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Announces an ability's activation, then hands on to the ability's own task (if any).
/// </summary>
public class BattleTaskAbilityActivated : AbstractBattleTask
{
    private uint m_unitId;
    private AbilityBase m_ability;
    private AbstractBattleTask m_abilityTask;

    public BattleTaskAbilityActivated(uint unitId, AbilityBase ability, AbstractBattleTask abilityTask)
    {
        m_unitId = unitId;
        m_ability = ability;
        m_abilityTask = abilityTask;
    }

    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_unitId;
        hash += m_ability.AbilityInstanceId;
        // Only the presence of the follow-up task goes into the hash, not its contents.
        hash += m_abilityTask != null;
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        m_battleSimulation.FireUnitAbilityActivated(m_unitId, m_ability.AbilityInstanceId);
        if (m_abilityTask != null)
        {
            m_battleSimulation.PushTask(m_abilityTask);
        }
        yield return BattleTaskProgress.Progress;
    }
}
