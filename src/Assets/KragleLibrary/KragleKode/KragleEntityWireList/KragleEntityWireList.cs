/*
 * Holds a plain list of wire names as one parse entity tagged WList and RVal; it needs no further
 * lowering, so generateIntermediates returns it unchanged, and DebugPrint prints each name on its
 * own deeper-indented line.
 */
using System.Collections.Generic;

public class KragleEntityWireList : KragleEntityBase
{
	private List<string> m_wires;

	public KragleEntityWireList()
	{
		m_wires = new List<string>();
		m_tags = 8192u | 8u;
	}

	public List<string> Wires
	{
		get { return m_wires; }
		set { m_wires = value; }
	}

	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		return this;
	}

	public override string DebugPrint(int indentLevel)
	{
		string res = CreateIndent(indentLevel) + "WireList";
		for (int i = 0; i < m_wires.Count; i++)
		{
			res += "\n" + CreateIndent(indentLevel + 1) + m_wires[i];
		}

		return res;
	}
}
