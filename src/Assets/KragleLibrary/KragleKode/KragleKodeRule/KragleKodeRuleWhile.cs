/// <summary>
/// Folds while, a PG group as condition and a statement into one loop entity.
/// </summary>
public class KragleKodeRuleWhile : KragleKodeRuleFlex
{
	public KragleKodeRuleWhile() : base(MakeWhile, "Key", KragleKodeKeywords.While, "PG", null, "Stmt", null)
	{}

	private static KragleEntityBase MakeWhile(KragleEntityBase[] inputs)
	{
		KragleEntityWhile whileObj = new KragleEntityWhile(inputs[1], inputs[2]);
		return whileObj;
	}
}
