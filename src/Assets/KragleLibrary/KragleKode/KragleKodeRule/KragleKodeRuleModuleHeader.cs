/*
 * Starts a module: module followed by a Name becomes a new module entity, which later rules extend
 * with imports, exports and nodes.
 */
using UnityEngine;

public class KragleKodeRuleModuleHeader : KragleKodeRuleFlex
{
	public KragleKodeRuleModuleHeader() : base(CreateModuleHeader, "Key", KragleKodeKeywords.Module, "Name", null)
	{}

	private static KragleEntityBase CreateModuleHeader(KragleEntityBase[] inputs)
	{
		KragleEntityToken moduleName = (inputs[1] as KragleEntityToken);
		
		KragleEntityModule module = new KragleEntityModule(moduleName.Token);
		return module;
	}
}
