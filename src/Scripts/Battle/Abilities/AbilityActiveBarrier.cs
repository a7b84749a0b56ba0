/*
 * Grants the owning unit a Barrier keyword ability whose strength is the metadata health ratio
 * times the unit's final maximum health.
 */
using System.Collections;

public class AbilityActiveBarrier : AbilityBase
{
    public AbilityActiveBarrier() { }

    protected override IEnumerator MainAbilityAction()
    {
        Fx barrierValue = m_metaData.HealthRatio * (Fx)m_unitInstance.MaxHealthFinal;
        var ab = AceScripter.CreateAbility<AbilityKeywordBarrier>("Barrier");
        ab.BarrierValue = barrierValue;
        m_unitInstance.AddAbility(ab);

        yield break;
    }
}
