/*
 * Absorbs a Node directly after a Module into that module's Nodes, leaving the module in place for
 * the next node.
 */
using UnityEngine;

public class KragleKodeRuleModuleNodes : KragleKodeRuleFlex
{
	public KragleKodeRuleModuleNodes() : base(AppendModuleNode, "Module", null, "Node", null)
	{}

	private static KragleEntityBase AppendModuleNode(KragleEntityBase[] inputs)
	{
		KragleEntityModule module = (inputs[0] as KragleEntityModule);
		KragleEntityNode node = (inputs[1] as KragleEntityNode);
		
		module.Nodes.Add(node);
		return module;
	}
}
