/*
 * Runs one attack between two units as a stepped task. Either side can call the attack off. The
 * skirmish parameters then set how many hits there are, and each hit waits for a timing score that
 * arrives from outside through SubmitTimingScore. Scores are stored in order and used one per
 * step, and a step with no new score reports NoProgress. Damage from every hit is summed and
 * passed to the finish callback of whichever side is still alive.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One attack of a unit on another: one hit per timing score submitted, up to the attacker's number of attacks.
/// </summary>
public class BattleTaskAttackUnit : AbstractBattleTask
{
    private uint m_attackerId;
    private uint m_defenderId;
    private SkirmishParameters m_skirmishParameters;
    private TimingScore[] m_scores;
    private uint m_numScores;
    private uint m_numHits;
    private uint m_damageDealt;

    public BattleTaskAttackUnit(uint attackerId, uint defenderId)
    {
        m_attackerId = attackerId;
        m_defenderId = defenderId;
        m_skirmishParameters = null;
        m_scores = null;
        m_numScores = 0;
        m_numHits = 0;
        m_damageDealt = 0;
    }

    /// <summary>
    /// Scores are accepted only after RunTask has sized the array from the attack count, and none
    /// beyond that count; false tells the caller the score was dropped.
    /// </summary>
    public bool SubmitTimingScore(TimingScore score)
    {
        if (m_scores == null || m_numScores >= m_scores.Length)
        {
            return false;
        }

        m_scores[m_numScores] = score;
        m_numScores++;
        return true;
    }

    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_attackerId;
        hash += m_defenderId;
        hash += m_numScores;
        hash += m_numHits;
        hash += m_damageDealt;
        // Every slot is hashed, including slots not yet filled, which still hold the enum's
        // default value.
        if (m_scores != null)
        {
            for (int i = 0; i < m_scores.Length; i++)
            {
                hash += (int)m_scores[i];
            }
        }
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        UnitInstance attacker = m_battleSimulation.GetUnit(m_attackerId);
        UnitInstance defender = m_battleSimulation.GetUnit(m_defenderId);
        if (attacker == null || defender == null)
        {
            yield break;
        }

        // The timer is reset before the vetoes, so it is spent even when the attack is called off.
        attacker.AttackTimer = Fx.Zero;

        bool shouldAttack;
        // The attacker decides first, and the defender is asked only if the attacker still wants
        // to attack; either one can cancel.
        attacker.OnIntentToAttack(defender, out shouldAttack);
        if (shouldAttack)
        {
            defender.OnIntentToDefend(attacker, out shouldAttack);
        }
        if (!shouldAttack)
        {
            yield break;
        }

        attacker.OnWillAttack(defender);
        defender.OnWillDefend(attacker);
        // This step lets the will-attack and will-defend reactions take effect; if either unit is
        // no longer alive after it, the attack ends before any parameters are computed.
        yield return BattleTaskProgress.Progress;

        if (!attacker.IsAlive || !defender.IsAlive)
        {
            yield break;
        }

        m_skirmishParameters = m_battleSimulation.CalculateSkirmishParams(attacker, defender);
        // Sizing the array here is what opens SubmitTimingScore. With zero attacks the hit loop
        // never runs and the attack ends at once.
        m_scores = new TimingScore[m_skirmishParameters.NumAttacks];
        m_battleSimulation.FireUnitAttackStarted(m_attackerId, m_defenderId, m_skirmishParameters);
        yield return BattleTaskProgress.Progress;

        while (m_numHits < m_scores.Length && attacker.IsAlive && defender.IsAlive)
        {
            // Scores can arrive faster than hits are dealt, so m_numHits trails m_numScores and
            // each step deals at most one hit. Example: with 3 attacks and 2 scores in, two steps
            // deal hits 0 and 1, then steps report NoProgress until the third score comes.
            if (m_numHits < m_numScores)
            {
                DoHit(attacker, defender, m_scores[m_numHits]);
                m_numHits++;
                yield return BattleTaskProgress.Progress;
            }
            else
            {
                yield return BattleTaskProgress.NoProgress;
            }
        }

        m_battleSimulation.FireUnitAttackEnded(m_attackerId, m_defenderId, m_skirmishParameters);

        if (attacker.IsAlive)
        {
            attacker.OnAttackFinish(defender, m_damageDealt, m_skirmishParameters, m_scores);
        }
        if (defender.IsAlive)
        {
            defender.OnDefendFinish(attacker, m_damageDealt, m_skirmishParameters, m_scores);
        }
    }

    private void DoHit(UnitInstance attacker, UnitInstance defender, TimingScore score)
    {
        BattlePlayer attackingPlayer = attacker.Owner;
        uint oldStreak = attackingPlayer.HitStreak;
        // The streak is read before this call so the combo event can report the old and new
        // streak; the multiplier returned is a percentage.
        uint multiplier = m_battleSimulation.CalculateAndAccumulateCriticalMultiplier(m_skirmishParameters, score, m_skirmishParameters.HitStreak, true);
        m_battleSimulation.FireUnitComboUpdated(score, oldStreak, attackingPlayer.HitStreak);

        DamagePacket damagePacket = new DamagePacket();
        // Percent scaling in integers: base damage 40 and multiplier 150 give 40 * 150 / 100 = 60,
        // multiplying first so the fraction survives until the final division.
        damagePacket.Damage = m_skirmishParameters.BaseDamage * multiplier / 100;
        damagePacket.DamageType = m_skirmishParameters.DamageType;
        damagePacket.DamageSource = DamageSource.Attack;
        // Only player units carry a streak tier; all others get -1.
        damagePacket.StreakTier = attacker.IsPlayerUnit ? BattleConstants.CalculateTierForHitStreak(attackingPlayer.HitStreak) : -1;
        damagePacket.IntAttribution = -1;

        attacker.ModifyOutgoingDamage(ref damagePacket, defender);
        // The defender returns the amount it actually took, and these amounts add up to the total
        // passed to the finish callbacks.
        m_damageDealt += defender.ReceiveDamagePacket(damagePacket, attacker);
    }
}
