/// <summary>
/// Slows the unit by subtracting the metadata "SlowPct" from ActionSpeedBonusPct on every stats
/// update. With m_removeOnDepletion false, the slow is not removed on depletion. Instead it removes
/// itself once the unit finishes an attack, so it lasts until the next completed attack.
/// </summary>
public class AbilitySlowed : AbilityShieldBase
{
	private Fx m_slowPct;

	public AbilitySlowed() : base()
	{
		m_slowPct = Fx.Zero;
		m_removeOnDepletion = false;
	}

	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
		m_slowPct = abilityMetaData.GetFloatVariable("SlowPct");
	}
	
	
	public override string GenerateContextualDescription()
	{
		return "ToDo: Description of " + GetType();
	}
	
	
	public override void UpdateStats(UnitStatsCard statsCard)
	{
		base.UpdateStats(statsCard);
		
		statsCard.ActionSpeedBonusPct -= m_slowPct;
	}


	public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
	{
		base.OnAttackFinish(defender, finalDamageDealt, skirmishParameters, scores);
		
		m_unitInstance.RemoveAbility(this);
	}
}
