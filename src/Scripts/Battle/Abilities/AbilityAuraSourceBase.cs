/*
 * A unit ability that keeps one AuraEffect buff on each qualifying unit in the first rows of its
 * own board and of the opposing board. RefreshAura rescans and reconciles the buffs whenever the
 * owner arrives, a unit moves, spawns or is dying, or the opposing board changes. On removal or
 * death of the owner it strips all of them. m_tiedAuraBuffs tracks every buff this source created,
 * and buffs report back through AuraEffectRemoved when something else removes them. By default
 * only allies are affected and ShouldApplyAura accepts every unit; subclasses change these.
 */
using System.Collections.Generic;

public class AbilityAuraSourceBase<AuraEffect> : AbilityBase, IAbilityAuraSource where AuraEffect : AbilityAuraEffectBase, new()
{
    protected List<AuraEffect> m_tiedAuraBuffs;
    protected bool m_affectsAllies;
    protected bool m_affectsEnemies;
    /// <summary>
    /// Non-null only while RefreshAura runs; it holds the buffs the current scan has not yet
    /// confirmed, and TryApplyBuff prunes it.
    /// </summary>
    private List<AuraEffect> m_staleAuraBuffs;

    public AbilityAuraSourceBase() : base()
    {
        m_tiedAuraBuffs = new List<AuraEffect>();
        m_affectsAllies = true;
        m_affectsEnemies = false;
    }

    public bool AffectsAllies
    {
        get { return m_affectsAllies; }
    }

    public bool AffectsEnemies
    {
        get { return m_affectsEnemies; }
    }

    public AbilityBase AsAbility()
    {
        return this;
    }

    public void RefreshAura()
    {
        // Every current buff starts out as stale, the board scans drop those still valid, and
        // whatever is left is taken off its unit afterwards; e.g. with three tied buffs and two
        // targets still qualifying, one buff is removed.
        var stale = new List<AuraEffect>(m_tiedAuraBuffs);
        m_staleAuraBuffs = stale;
        RefreshAuraOnBoard(UnitInstance.Board);
        RefreshAuraOnBoard(UnitInstance.Board.BattleSimulation.GetOpposingBoard(UnitInstance.Board.BoardIndex));
        m_staleAuraBuffs = null;
        foreach (var itr in stale)
        {
            // If removal notifies back through AuraEffectRemoved, the entry is already gone and
            // the following Remove simply finds nothing.
            itr.UnitInstance.RemoveAbility(itr);
            m_tiedAuraBuffs.Remove(itr);
        }
    }

    public void ClearAura()
    {
        // Iterates over a copy because removing a buff can call back into AuraEffectRemoved and
        // shrink m_tiedAuraBuffs during the loop.
        var list = new List<AuraEffect>(m_tiedAuraBuffs);
        foreach (var itr in list)
        {
            itr.UnitInstance.RemoveAbility(itr);
        }
        m_tiedAuraBuffs.Clear();
    }

    public void AuraEffectRemoved(AbilityAuraEffectBase effect)
    {
        // Matches by reference and removes only the first matching entry.
        for (int i = 0; i < m_tiedAuraBuffs.Count; i++)
        {
            if (m_tiedAuraBuffs[i] == effect)
            {
                m_tiedAuraBuffs.RemoveAt(i);
                break;
            }
        }
    }

    public override void OnArrive()
    {
        base.OnArrive();
        RefreshAura();
    }

    public override void OnRemove()
    {
        ClearAura();
        base.OnRemove();
    }

    public override void OnDeath()
    {
        ClearAura();
        base.OnDeath();
    }

    public override void OnNewOpposingBoard(uint newOpposingBoardIndex)
    {
        base.OnNewOpposingBoard(newOpposingBoardIndex);
        RefreshAura();
    }

    public override void OnUnitMoved(UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary)
    {
        base.OnUnitMoved(unitThatMoved, newTile, oldTile, voluntary);
        RefreshAura();
    }

    public override void OnUnitSpawned(UnitInstance spawnedUnit)
    {
        base.OnUnitSpawned(spawnedUnit);
        RefreshAura();
    }

    public override void OnUnitDying(UnitInstance unit)
    {
        base.OnUnitDying(unit);
        RefreshAura();
    }

    protected virtual bool ShouldApplyAura(UnitInstance testUnit)
    {
        return true;
    }

    private void TryApplyBuff(UnitInstance target)
    {
        // The board index decides the side: a target on the owner's board uses the ally flag, any
        // other target uses the enemy flag.
        bool affects = m_affectsEnemies;
        if (target.Board.BoardIndex == UnitInstance.Board.BoardIndex)
        {
            affects = m_affectsAllies;
        }
        if (!affects)
        {
            return;
        }

        AuraEffect effectBuff = null;
        // Looks for this source's own buff on the target, so one source places at most one buff
        // per unit even when other sources of the same effect type exist.
        List<AuraEffect> abs = target.GetAbilities<AuraEffect>();
        for (int i = 0; i < abs.Count; i++)
        {
            AuraEffect ab = abs[i];
            if (ab.AuraSource == this)
            {
                effectBuff = ab;
                break;
            }
        }
        bool shouldApply = ShouldApplyAura(target);
        // A still-qualifying buff is kept by dropping it from the stale set; a buff that no longer
        // qualifies stays stale and RefreshAura removes it.
        if (effectBuff != null && shouldApply && m_staleAuraBuffs != null)
        {
            m_staleAuraBuffs.Remove(effectBuff);
        }
        if (effectBuff == null && shouldApply)
        {
            effectBuff = new AuraEffect();
            effectBuff.AuraSource = this;
            m_tiedAuraBuffs.Add(effectBuff);
            target.AddAbility(effectBuff);
        }
    }

    private void RefreshAuraOnBoard(BattleBoard board)
    {
        // Only rows 0 to 2 are scanned, and never beyond the board height; empty tiles give a null
        // unit and are skipped.
        for (uint r = 0; r < board.Height && r < 3; r++)
        {
            for (uint c = 0; c < board.Width; c++)
            {
                UnitInstance target = board.BattleSimulation.GetUnit(board.GetUnitIdOnTile(new Vector2i((int)c, (int)r)));
                if (target != null)
                {
                    TryApplyBuff(target);
                }
            }
        }
    }
}
