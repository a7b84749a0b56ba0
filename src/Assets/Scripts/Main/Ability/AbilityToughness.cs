/*
 * Gives its unit a regenerating armor shield sized from the unit's maximum health. OnAdd sets the
 * armor cap and a regen rate. MainAbilityAction either refills the unit's linked
 * AbilityKeywordArmor or creates one and remembers its instance id. Every incoming hit restarts a
 * cooldown in ModifyIncomingDamage, and Tick regenerates armor only after that cooldown runs out.
 * On each new opposing board, CheckArmorRefill fires the ability again if the armor is missing or
 * below full.
 */
using UnityEngine;
using System.Collections;

public class AbilityToughness : AbilityBase
{
    protected Fx m_armorValue; // Armor given up on when triggered
    protected Fx m_maxArmorValue; // Maximum Armor Percent: If 50% of 10k is armor max the amount of armor I can take will be 50% of max unit health
    /// <summary>
    /// Instance id of the armor ability this class created; it stays 0 until MainAbilityAction adds
    /// one, and CheckArmorRefill treats 0 as no armor.
    /// </summary>
    protected uint m_existingArmorId;

    protected Fx m_regenRate;
    /// <summary>
    /// Seconds left before regen resumes; each incoming hit sets it back to CooldownInSecs.
    /// </summary>
    protected Fx m_timeUntilRegen;

    public AbilityToughness()
    {
        m_armorValue = 0;
        m_maxArmorValue = 0;
        m_existingArmorId = 0;
        m_timeUntilRegen = 0;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();

        m_maxArmorValue = m_metaData.HealthRatio * m_unitInstance.MaxHealthFinal; // use max health for regen purposes
        m_armorValue = m_maxArmorValue;

        // For example, 500 max armor with RegenTime 10 gives 50 armor per second.
        m_regenRate = m_maxArmorValue / m_metaData.GetFloatVariable("RegenTime"); // regenerates to full armor over RegenTime
    }

    public override void OnNewOpposingBoard(uint newOpposingBoardIndex)
    {
        CheckArmorRefill();
    }

    public override void Tick(Fx deltaTimeInSeconds)
    {
        if (m_timeUntilRegen > 0)
        {
            m_timeUntilRegen -= deltaTimeInSeconds;
        }
        else
        {
            // The armor is found again on each regen Tick, so nothing happens while the unit has
            // no linked armor ability.
            AbilityKeywordArmor ab = m_unitInstance.GetAbility<AbilityKeywordArmor>(null, 0, m_abilityInstanceId );
            if( ab != null )
            {
                // Clamped so that regen never pushes the armor past m_maxArmorValue.
                ab.ArmorValue = MathUtil.Min(ab.ArmorValue + m_regenRate * deltaTimeInSeconds, m_maxArmorValue);
            }
        }
    }

    //Called on a new opposing board because there could be a new enemy to fight
    private void CheckArmorRefill()
    {
        AbilityKeywordArmor ab = null;
        if( m_existingArmorId != 0 )
        {
            ab = m_unitInstance.GetAbility<AbilityKeywordArmor>(null, m_existingArmorId, m_abilityInstanceId);
        }
        
        // m_armorValue equals the cap after OnAdd, so any partly depleted armor triggers a full
        // refill.
        if (ab == null || ab.ArmorValue < m_armorValue)
        {
            Activate();
        }
    }

    public override void ModifyIncomingDamage(ref DamagePacket damagePacket, UnitInstance attacker)
{
        // The damage packet is left unchanged; the hit only delays regeneration.
        m_timeUntilRegen = m_metaData.GetFloatVariable("CooldownInSecs");
    }

    protected override IEnumerator MainAbilityAction()
    {
        VisualTaskKragleScript visuals = new VisualTaskKragleScript(this.GetCurrentTaskId(), "vfx_Toughness");
        visuals.AddParam("caster", this.UnitInstance.Id);
        this.SendVisualTask(visuals);

        AbilityKeywordArmor ab = m_unitInstance.GetAbility<AbilityKeywordArmor>(null, 0, m_abilityInstanceId);
        if( ab != null )
        {
            ab.ArmorValue = m_armorValue;
        }
        else
        {
            // RemoveOnDepletion is false, so the armor ability stays on the unit at zero and can
            // be refilled later.
            ab = AceScripter.CreateAbility<AbilityKeywordArmor>("Armor");
            ab.SourceUnitInstanceId = m_unitInstance.Id;
            ab.SourceAbilityInstanceId = m_abilityInstanceId;
            ab.ArmorValue = m_armorValue;
            ab.RemoveOnDepletion = false;
            m_unitInstance.AddAbility(ab);
            m_existingArmorId = ab.AbilityInstanceId;
        }
        yield break;
    }
}
