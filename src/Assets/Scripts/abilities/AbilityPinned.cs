/// <summary>
/// Stops the unit from moving by forcing CanMoveModifier off on its stats card after the base
/// update, every time stats are rebuilt.
/// </summary>
public class AbilityPinned : AbilityBase
{
	public AbilityPinned() : base()
	{
	}
	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}
	
	public override void UpdateStats(UnitStatsCard statsCard)
	{
		base.UpdateStats(statsCard);
		
		statsCard.CanMoveModifier = false;
	}
}
