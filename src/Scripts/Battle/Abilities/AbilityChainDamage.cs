/*
 * Chain lightning that starts at the defending unit and builds a hit order over every unit on the
 * opposing board. Each step jumps to the nearest remaining unit and picks at random among ties. It
 * sends one visual with the chain's start/end pairs. It then damages each unit in order,
 * multiplying the amount by Falloff after every hit but never letting it fall below one.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityChainDamage : AbilityBase
{
    public AbilityChainDamage()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        // Set again after base initialisation so this rule is the one in effect afterwards.
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance target = AceScripter.GetDefendingUnit(UnitInstance);

        if (target == null)
        {
            yield break;
        }

        List<UnitInstance> hitOrder = new List<UnitInstance>();
        List<UnitInstance> remainingUnits = AceScripter.GetUnitsOnBoard(AceScripter.GetOpposingBoard(m_unitInstance));
        Fx falloff = m_metaData.GetFloatVariable("Falloff");

        hitOrder.Add(target);
        // The starting unit is taken out of the pool so the walk never returns to it.
        remainingUnits.Remove(target);

        List<UnitInstance> rand = new List<UnitInstance>();
        // Greedy nearest-neighbour walk measured from the most recently hit unit by squared grid
        // distance; e.g. from (1,0), units at (1,1) and (0,0) both score 1 and one of them is
        // picked at random.
        while (remainingUnits.Count > 0)
        {
            UnitInstance last = hitOrder[hitOrder.Count - 1];
            int best = 99999;
            rand.Clear();
            for (int i = 0; i < remainingUnits.Count; i++)
            {
                Vector2i diff = remainingUnits[i].Position - last.Position;
                int test = diff.sqrMagnitude;
                if (test < best)
                {
                    rand.Clear();
                    best = test;
                    rand.Add(remainingUnits[i]);
                }
                else if (test == best)
                {
                    rand.Add(remainingUnits[i]);
                }
            }
            UnitInstance chosen = rand[AceScripter.RandomInt(rand.Count)];
            hitOrder.Add(chosen);
            remainingUnits.Remove(chosen);
            rand.Clear();
        }

        List<uint> chainStartUnits = new List<uint>();
        List<uint> chainEndUnits = new List<uint>();
        // Consecutive hit-order entries form the links, so start i is hitOrder[i] and end i is
        // hitOrder[i+1], and each list has one entry fewer than hitOrder.
        for (int i = 0; i < hitOrder.Count - 1; i++)
        {
            chainStartUnits.Add(hitOrder[i].Id);
        }
        for (int i = 1; i < hitOrder.Count; i++)
        {
            chainEndUnits.Add(hitOrder[i].Id);
        }

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_ChainLightning");
        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", target.Id);
        ks.AddParam("chainStartUnits", chainStartUnits);
        ks.AddParam("chainEndUnits", chainEndUnits);
        SendVisualTask(ks);

        // Damage is kept in Fx and truncated per hit; e.g. 20 with falloff 0.5 sends 20, 10, 5, 2
        // (from 2.5), 1 (from 1.25), and then stays at 1.
        Fx preciseDamage = m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal;
        for (int i = 0; i < hitOrder.Count; i++)
        {
            uint damageAmount = (uint)preciseDamage;
            SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, hitOrder[i]);
            preciseDamage = MathUtil.Max(preciseDamage * falloff, Fx.One);
        }

        yield break;
    }
}
