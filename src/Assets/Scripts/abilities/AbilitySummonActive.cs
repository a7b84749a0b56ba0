/*
 * Summons when activated, but only while the caster's own board has at least one empty tile. The
 * summoning itself runs as a separate triggered delegate through the inherited ExecuteSummons.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilitySummonActive : AbilitySummonBase
{
	public AbilitySummonActive() : base()
	{
		m_activationRule = AbilityActivationRule.Custom;
	}
	
	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}
	
	
	public override string GenerateContextualDescription()
	{
		return Localization.Instance.Get(m_metaData.StrInBattleDescription);
	}
	
	
	public override bool CanActivateAbility()
	{
		return AceScripter.GetNumEmptyPositions(m_unitInstance.Board) > 0; 
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		// Queues the summon without announcing it, and this action then ends at once.
		PushAbilityTriggeredDelegate(ExecuteSummons(), false);
		yield break;
	}
	
	
	protected override IEnumerator MainAbilityActionFailed()
	{
		// A failed activation does nothing.
		yield break;
	}
	

}
