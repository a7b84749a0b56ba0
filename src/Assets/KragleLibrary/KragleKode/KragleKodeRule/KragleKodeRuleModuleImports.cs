/*
 * Appends an import: Module, import and a Name leave the same module with the name added to
 * Imports, so several imports are absorbed one after another.
 */
using UnityEngine;

//module someModule import SetAlpha

public class KragleKodeRuleModuleImports : KragleKodeRuleFlex
{
	public KragleKodeRuleModuleImports() : base(AppendModuleImport, "Module", null, "Key", KragleKodeKeywords.Import, "Name", null)
	{}

	private static KragleEntityBase AppendModuleImport(KragleEntityBase[] inputs)
	{
		KragleEntityModule module = (inputs[0] as KragleEntityModule);
		KragleEntityToken import = (inputs[2] as KragleEntityToken);

		module.Imports.Add(import.Token);
		return module;
	}
}
