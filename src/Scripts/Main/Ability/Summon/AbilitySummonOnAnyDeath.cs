/*
 * Chance-based summon that reacts to the death of another unit. OnUnitDying checks the dying unit
 * and the free space on the board before activating. MainAbilityAction then hands the base class's
 * ExecuteSummons to PushAbilityTriggeredDelegate instead of running it inline.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//This ability summons a random valid unit on an empty tile after any other unit dies
public class AbilitySummonOnAnyDeath : AbilitySummonBase
{
    protected Fx m_chance;
    
    public AbilitySummonOnAnyDeath()
    {
        
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_vfxKragleScript = "vfx_SoulSummon";

        // Read once at init; each death that passes the other checks activates the ability when
        // RandomFloat returns less than this value.
        m_chance = m_metaData.GetFloatVariable("Chance");
    }

    public override string GenerateContextualDescription()
    {
        return Localization.Instance.Get(m_metaData.StrInBattleDescription);
    }

    /// <summary>
    /// Replaces the base handler without calling it, so the base removal of dying summon ids does
    /// not run here.
    /// </summary>
    public override void OnUnitDying(UnitInstance unit)
    {
        if (unit != m_unitInstance && AceScripter.RandomFloat() < m_chance)
        {
            // Deaths of units carrying AbilityTemporary never trigger a summon, and activation
            // needs at least one empty tile on the owner's board.
            if (unit.GetAbility<AbilityTemporary>() == null)
            {
                if (AceScripter.GetPositionsThatAreEmpty(m_unitInstance.Board).Count > 0)
                {
                    this.Activate();
                }
            }
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        this.PushAbilityTriggeredDelegate(ExecuteSummons(), false);
        yield break;
    }
}
