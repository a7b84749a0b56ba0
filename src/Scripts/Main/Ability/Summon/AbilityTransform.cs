/*
 * Replaces the unit with a randomly chosen unit type when the ability fires. InitWithMetaData
 * stores the DesiredTier text. OnAdd parses TransformUnitIDs into m_listUnitMetaID and converts
 * the tier. MainAbilityAction passes one random entry and that tier to TransformIntoNewUnit, so
 * OnAdd must have run before the first activation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilityTransform : AbilityBase
{
    protected List<UnitMetaData> m_listUnitMetaID;
    protected uint m_spawnedUnitID;
    protected string m_xlsDesiredTier;
    protected UnitStrengthTier m_desiredTier;

    public AbilityTransform()
        : base()
    {
        m_listUnitMetaID = new List<UnitMetaData>();
        m_spawnedUnitID = 0;
        m_xlsDesiredTier = string.Empty;
        m_desiredTier = UnitStrengthTier.Normal;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_xlsDesiredTier = abilityMetaData.GetStringVariable("DesiredTier");
    }

    public override void OnAdd()
    {
        string unitIds = MetaData.GetStringVariable("TransformUnitIDs");

        m_listUnitMetaID = AceScripter.BreakdownStringIntoListOfUnitMetaData(unitIds);
        // Converted once here; every later activation reuses the same tier.
        m_desiredTier = AceScripter.ConvertStringToStrengthTier(m_xlsDesiredTier);
    }

    public override string GenerateContextualDescription()
    {
        return Localization.Instance.Get(m_metaData.StrInBattleDescription);
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitMetaData meta = AceScripter.ChooseRandomUnitMetaData(m_listUnitMetaID);
        this.UnitInstance.TransformIntoNewUnit(meta, m_desiredTier);

        yield break;
    }
}
