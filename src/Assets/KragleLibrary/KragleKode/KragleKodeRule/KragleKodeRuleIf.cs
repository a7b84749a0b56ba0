/// <summary>
/// Folds if, a PG group as condition and a statement into one If entity with no else branch yet.
/// </summary>
public class KragleKodeRuleIf : KragleKodeRuleFlex
{
	public KragleKodeRuleIf() : base(MakeIf, "Key", KragleKodeKeywords.If, "PG", null, "Stmt", null)
	{}

	private static KragleEntityBase MakeIf(KragleEntityBase[] inputs)
	{
		KragleEntityIf ifObj = new KragleEntityIf(inputs[1], inputs[2]);
		return ifObj;
	}
}
