using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an ability's coroutine as a task, one step of the coroutine per step of the task.
/// </summary>
public class BattleTaskAbilityDelegate : AbstractBattleTask
{
    private IEnumerator m_abilityCoroutine;
    private uint m_numSteps;

    public BattleTaskAbilityDelegate(IEnumerator abilityCoroutine)
    {
        m_abilityCoroutine = abilityCoroutine;
        m_numSteps = 0;
    }

    /// <summary>
    /// The step count is hashed so simulations that advanced the coroutine a different number of
    /// times produce different hashes.
    /// </summary>
    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_numSteps;
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        // Values yielded by the ability coroutine are ignored. Each MoveNext is one Progress step,
        // and the task ends when the coroutine does.
        while (m_abilityCoroutine.MoveNext())
        {
            m_numSteps++;
            yield return BattleTaskProgress.Progress;
        }
    }
}
