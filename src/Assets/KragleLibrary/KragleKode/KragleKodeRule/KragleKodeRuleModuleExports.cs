/*
 * Adds an export to a module: Module, export, a Name and a Wire become the same module with the
 * pair of name and wire text appended to Exports, so more clauses can follow.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleModuleExports : KragleKodeRuleFlex
{
	public KragleKodeRuleModuleExports() : base(AppendModuleExport, "Module", null, "Key", KragleKodeKeywords.Export, "Name", null, "Wire", null)
	{}

	private static KragleEntityBase AppendModuleExport(KragleEntityBase[] inputs)
	{
		KragleEntityModule module = (inputs[0] as KragleEntityModule);
		KragleEntityToken exportName = (inputs[2] as KragleEntityToken);
		KragleEntityToken wire = (inputs[3] as KragleEntityToken);

		module.Exports.Add(new KeyValuePair<string, string>(exportName.Token, wire.Token));
		return module;
	}
}
