/*
 * Overwrite-stacking keyword that cancels each intended attack whenever a roll falls below the
 * metadata ProcChance.
 */
using System.Collections;

public class AbilityKeywordScared : AbilityBase
{
    public AbilityKeywordScared()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        m_stackingRule = AbilityStackingRule.Overwrite;
    }

    public override void OnIntentToAttack(UnitInstance defender, ref bool shouldAttack)
    {
        Fx rand = AceScripter.RandomFloat();
        if (rand < m_metaData.ProcChance)
        {
            shouldAttack = false;
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        // The action does nothing; cancelling the attack is the whole effect.
        yield break;
    }
}
