/*
 * Defines the grammar as an ordered list of levels, each a KragleKodeRulePrioritySet holding rules
 * and a Direction of 1 or -1. Levels run from literals and wires, through postfix, prefix and
 * binary operators in the usual C-like precedence, to assignment, fire, control flow, separators,
 * nodes and modules. Several later rules match only entities that earlier levels build.
 */
using System.Collections.Generic;

public class KragleKodeRulePrioritySet
{	
	public List<KragleKodeRuleBase> Rules = new List<KragleKodeRuleBase>();
	/// <summary>
	/// Direction defaults to 1; the rule set sets -1 for the prefix, assignment and if/else/while
	/// levels.
	/// </summary>
	public int Direction = 1;

	public KragleKodeRulePrioritySet()	{ }
	public KragleKodeRulePrioritySet(int dir) { Direction = dir; }
}

public class KragleKodeRuleSet
{
	private List<KragleKodeRulePrioritySet> m_rules = new List<KragleKodeRulePrioritySet>();

	public KragleKodeRuleSet()
	{
		//0
		KragleKodeRulePrioritySet ruleset = new KragleKodeRulePrioritySet(1);
		// Level 0 builds wires, wire lists and decimal literals, the Wire, WList and Lit entities
		// that NodeValue and ModuleExports later require.
		ruleset.Rules.Add(new KragleKodeRuleWire());
		ruleset.Rules.Add(new KragleKodeRuleWireList());
		ruleset.Rules.Add(new KragleKodeRuleFxLiteral());
		ruleset.Rules.Add(new KragleKodeRuleFxLiteralNoLead());
		m_rules.Add(ruleset);

		//1
		ruleset = new KragleKodeRulePrioritySet(1);
		// Level 1 holds postfix ++ and -- on LVals, calls on a Name or a member, and member
		// access.
		ruleset.Rules.Add(new KragleKodeRulePostfixOperator("LVal", "++"));
		ruleset.Rules.Add(new KragleKodeRulePostfixOperator("LVal", "--"));
		ruleset.Rules.Add(new KragleKodeRuleFunction());
		ruleset.Rules.Add(new KragleKodeRuleMember());
		m_rules.Add(ruleset);
		
		//2
		ruleset = new KragleKodeRulePrioritySet(-1);
		// At level 2, ++, --, ! and ~ apply even after a value, while + and - do not, so after an
		// RVal those two are left to the binary rules of level 5.
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("++", "LVal", true));
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("--", "LVal", true));
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("+", "RVal", false));
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("-", "RVal", false));
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("!", "RVal", true));
		ruleset.Rules.Add(new KragleKodeRulePrefixOperator("~", "RVal", true));
		m_rules.Add(ruleset);
		
		//3
		ruleset = new KragleKodeRulePrioritySet(1);
		//empty
		m_rules.Add(ruleset);

		//4
		ruleset = new KragleKodeRulePrioritySet(1);
		// Levels 4 to 13 follow C-like binary precedence, from * / % down to ||, each taking RVal
		// operands.
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "*", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "/", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "%", "RVal"));
		m_rules.Add(ruleset);

		//5
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "+", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "-", "RVal"));
		m_rules.Add(ruleset);

		//6
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "<<", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", ">>", "RVal"));
		m_rules.Add(ruleset);

		//7
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "<", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", ">", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "<=", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", ">=", "RVal"));
		m_rules.Add(ruleset);

		//8
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "==", "RVal"));
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "!=", "RVal"));
		m_rules.Add(ruleset);

		//9
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "&", "RVal"));
		m_rules.Add(ruleset);

		//10
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "^", "RVal"));
		m_rules.Add(ruleset);

		//11
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "|", "RVal"));
		m_rules.Add(ruleset);

		//12
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "&&", "RVal"));
		m_rules.Add(ruleset);

		//13
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("RVal", "||", "RVal"));
		m_rules.Add(ruleset);

		//14
		ruleset = new KragleKodeRulePrioritySet(-1);
		// Assignment needs an LVal on the left and sits below every other operator; FireValue and
		// NodeValue look for the binary operator it produces.
		ruleset.Rules.Add(new KragleKodeRuleBinaryOperator("LVal", "=", "RVal"));
		m_rules.Add(ruleset);

		//15
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add( new KragleKodeRuleFireTrigger());
		ruleset.Rules.Add( new KragleKodeRuleFireValue());
		m_rules.Add(ruleset);

		//16
		ruleset = new KragleKodeRulePrioritySet(-1);
		// Else needs an If entity, which KragleKodeRuleIf in this same level builds from if, a PG
		// group and a statement.
		ruleset.Rules.Add(new KragleKodeRuleIf());
		ruleset.Rules.Add(new KragleKodeRuleElse());
		ruleset.Rules.Add(new KragleKodeRuleWhile());
		m_rules.Add(ruleset);
		
		//17
		ruleset = new KragleKodeRulePrioritySet(1);
		// Separators are removed at this level, after expressions are built, so NodeValue can find
		// each assignment directly after its Node.
		ruleset.Rules.Add(new KragleKodeRuleComma());
		m_rules.Add(ruleset);
			
		//18
		ruleset = new KragleKodeRulePrioritySet(1);
		ruleset.Rules.Add(new KragleKodeRuleNodeHeader());
		ruleset.Rules.Add(new KragleKodeRuleNodeValue());
		m_rules.Add(ruleset);

		//19
		ruleset = new KragleKodeRulePrioritySet(1);
		// Level 19 starts a module, then appends imports, exports and nodes to it one clause at a
		// time.
		ruleset.Rules.Add(new KragleKodeRuleModuleHeader());
		ruleset.Rules.Add(new KragleKodeRuleModuleImports());
		ruleset.Rules.Add(new KragleKodeRuleModuleExports());
		ruleset.Rules.Add(new KragleKodeRuleModuleNodes());
		m_rules.Add(ruleset);

	}

	public List<KragleKodeRulePrioritySet> Rules { get { return m_rules; } }
}
