/// <summary>
/// Turns fire followed by a Name into a fire entity for that wire name with no value, e.g. fire
/// done.
/// </summary>
public class KragleKodeRuleFireTrigger : KragleKodeRuleFlex
{
	public KragleKodeRuleFireTrigger() : base(FireTrigger, "Key", KragleKodeKeywords.Fire, "Name", null)
	{}

	private static KragleEntityBase FireTrigger(KragleEntityBase[] inputs)
	{
		KragleEntityToken wire = inputs[1] as KragleEntityToken;
		KragleEntityFireWire fire = new KragleEntityFireWire(wire.Token, null);
		return fire;
	}
}
