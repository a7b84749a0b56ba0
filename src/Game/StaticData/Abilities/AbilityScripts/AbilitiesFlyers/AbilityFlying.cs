/// <summary>
/// Marks its host as flying by setting the stats card flag on every stats update, after the base
/// class's changes.
/// </summary>
public class AbilityFlying : AbilityBase
{
    public AbilityFlying()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        base.UpdateStats(statsCard);

        statsCard.IsFlying = true;
    }
}
