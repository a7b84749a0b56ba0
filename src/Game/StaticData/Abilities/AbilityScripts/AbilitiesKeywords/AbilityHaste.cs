/// <summary>
/// Fills a meter from the Duration variable when added to a unit; its stats update is empty and
/// doesn't call the base version.
/// </summary>
public class AbilityHaste : AbilityBase
{
    protected Fx m_hasteMeter;

    public AbilityHaste()
    {
        m_hasteMeter = 0;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();

        m_hasteMeter = m_metaData.GetFloatVariable("Duration");
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {

    }
}
