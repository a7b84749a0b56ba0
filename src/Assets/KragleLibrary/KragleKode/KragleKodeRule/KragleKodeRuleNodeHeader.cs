/*
 * Builds a node from node, a Name, a colon and a second Name; the first name becomes the role type
 * and the second the node name.
 */
using UnityEngine;

public class KragleKodeRuleNodeHeader : KragleKodeRuleFlex
{
	public KragleKodeRuleNodeHeader() : base(CreateNodeHeader, "Key", KragleKodeKeywords.Node, "Name", null, "Ctrl", ":", "Name", null)
	{}

	private static KragleEntityBase CreateNodeHeader(KragleEntityBase[] inputs)
	{
		KragleEntityToken roleType = inputs[1] as KragleEntityToken;
		KragleEntityToken nodeName = inputs[3] as KragleEntityToken;

		KragleEntityNode node = new KragleEntityNode(roleType.Token, nodeName.Token);
		return node;
	}
}
