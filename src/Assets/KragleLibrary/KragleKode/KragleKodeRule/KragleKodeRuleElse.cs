/// <summary>
/// Folds If, else and a statement into the same If entity, with the statement stored as its IfFalse
/// branch.
/// </summary>
public class KragleKodeRuleElse : KragleKodeRuleFlex
{
	public KragleKodeRuleElse() : base(MakeElse, "If", null, "Key", KragleKodeKeywords.Else, "Stmt", null)
	{}
	
	private static KragleEntityBase MakeElse(KragleEntityBase[] inputs)
	{
		KragleEntityIf ifObj = inputs[0] as KragleEntityIf;
		ifObj.IfFalse = inputs[2];
		return ifObj;
	}
}
