using System;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Ordered list of entities. generateIntermediates first turns bracket groups into nested
/// expressions, then applies the operator rules to the flat list.
/// </summary>
public class KragleEntityExpression : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// Ordered list of tokens, operators, and custom explicit entities
	private List<KragleEntityBase> m_elements;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityExpression()
	{
		m_elements = new List<KragleEntityBase>();
		m_tags = KragleKodeTags.ENTITY_EXPRESSIONV;
	}
	
	public List<KragleEntityBase> Elements
	{
		get { return m_elements; }
		set { m_elements = value; }
	}


	///////////////////////////////////////////////////////////////////
	// From KragleEntityBase

	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		List<KragleEntityBase> intermediates = new List<KragleEntityBase>();

		// Group characters aggregate elements earlier in the expression
		// This pass processes in order from left to right
		int groupTokenIndexStart = -1;
		// Stack of open group tokens. groupTokenIndexStart only records the outermost opener.
		List<string> tokenGroupStack = new List<string>();
		for(int i = 0; i < m_elements.Count; i++) {
			KragleEntityBase e = m_elements[i];

			// Found a group opener/closer!
			if(e is KragleEntityToken) {
				KragleEntityToken et = e as KragleEntityToken;
				// Only tokens carrying tag bit 0x20 are checked as openers or closers. Other
				// tokens pass through as plain elements.
				if((et.Tags & 0x20u) != 0x0) {
					// Found an opener
					if(KragleKodeUtil.IsGroupOpener(et.Token)) {
						tokenGroupStack.Add(et.Token);
						// Inner openers are only pushed and do not move the start index.
						if(tokenGroupStack.Count == 1) groupTokenIndexStart = i;
					} else if(KragleKodeUtil.IsGroupCloser(et.Token)) {		// Found a closer (not opener)
						// Unmatched closer
						if(tokenGroupStack.Count <= 0) {
							errorLog.ReportError("Unmatched closer "+et.Token);
							return this;
						} else {
							// Does the closer fully match the opener?
							if(!KragleKodeUtil.IsGroupMatching(tokenGroupStack[tokenGroupStack.Count - 1], et.Token)) {
								errorLog.ReportError("Closer "+et.Token+" does not match opener "+tokenGroupStack[tokenGroupStack.Count - 1]);
								return this;
							} else {
								// Remove stack and process all operators
								tokenGroupStack.RemoveAt(tokenGroupStack.Count - 1);
								// Only closing the outermost group builds a new expression. Inner
								// pairs are copied into it and grouped when that expression runs
								// its own pass. Example: "( a ( b ) )" gives one group holding "a
								// ( b )", which in turn yields a group holding "b".
								if(tokenGroupStack.Count == 0) {
									KragleEntityExpression group = new KragleEntityExpression();

									// Add elements in the group to their own expression entity
									// All entities, except the opener and closer tokens, get added
									// to the new expression
									for(int groupElement = groupTokenIndexStart + 1; groupElement < i; groupElement++) {
										group.Elements.Add(m_elements[groupElement]);
									}
									// Add any special tags for this group
									if(et.Token == ")") {
										// The closer's bits decide the final redirect below. ")"
										// sets 0x8000 and "}" sets 0x14000, both of which overlap
										// the mask 0x18000; "]" sets 0x20000, which does not.
										group.Tags |= 0x8000u;
									} else if(et.Token == "]") {
										group.Tags |= 0x20000u;
									} else if(et.Token == "}") {
										group.Tags |= 0x14000u;
									}
									// Generate this expression's intermediates
									group.generateIntermediates(rules, errorLog);

									// Add the new grouped expression to the new list for this expression's elements
									intermediates.Add(group);

									if(errorLog.HasError) return this;
								}
							}
						}
					} else {		// For anything outside of a group
						// Elements inside an open group are skipped here. They are copied into the
						// group when its closer arrives.
						if(tokenGroupStack.Count == 0) {
							intermediates.Add(e);
						}
					}
				} else if(tokenGroupStack.Count == 0) {
					intermediates.Add(e);
				}
			} else if(tokenGroupStack.Count == 0) {
				intermediates.Add(e);
			}
		}

		// Unmatched opener
		if(tokenGroupStack.Count > 0) {
			// Reports the innermost opener that is still open.
			errorLog.ReportError("Unmatched opener "+tokenGroupStack[tokenGroupStack.Count - 1]);
			return this;
		}

		// Context passes
		// Processes operators
		m_elements = intermediates;

		// Loop over all the rulesets until every operator has been resolved.
		// Some operators should be done first as ops further down the order of rules might 
		// need the result of operators higher up the rules.
		// For example: "4 + 5 * 6".   (4 + 5) * 6 -or- 4 + (5 * 6)
		// The whole rule is also processed once for each operator to avoid order of operation issues.
		//   For example: "a = 5 + b", if the assign operator's turn comes up first, evaluating left to right,
		//                then it will never see the + operator
		for(int o = 0; o < rules.Rules.Count; o++) {			// Loop over every op in the rules
			KragleKodeRulePrioritySet currentRuleSet = rules.Rules[o];		// Get the rule to process

			// reset boundaries and direction
			int start = (currentRuleSet.Direction > 0) ? 0 : m_elements.Count - 1;
			int direction = (currentRuleSet.Direction > 0) ? 1 : -1;
			int end = m_elements.Count - 1 - start + direction;

			// traverse boundaries until we find this operator
			for(int opIndex = start; opIndex != end; opIndex = opIndex + direction) {
				for(int rule = 0; rule < currentRuleSet.Rules.Count; rule++) {
					KragleKodeRuleBase r = currentRuleSet.Rules[rule];

					// operator found at opIndex
					int intIndex;
					// TryApplyRule may rewrite m_elements. intIndex is where the resulting entity
					// now sits.
					if(r.TryApplyRule(m_elements, opIndex, out intIndex)) {
						// process the value in element m_elements[intIndex].   May throw errors
						KragleEntityBase intermediate = m_elements[intIndex];
						m_elements[intIndex] = intermediate.generateIntermediates(rules, errorLog);
						if(errorLog.HasError) {
							return this;
						}
						// Scanning resumes at the new entity, because the list has changed.
						opIndex = intIndex;
						// -1 becomes 0 after the loop increment, so every rule in this priority
						// set is tried again.
						rule = -1;			// restart rule loop since we did an operation
					}
				}
			}
		}

		// If _all_ of the operators resolved to 1 element, then this expression is now
		// just a value and should be returned as such
		uint redirectTags = 0x18000u;
		// Only expressions whose tags overlap 0x18000 collapse to their single element. ")" and
		// "}" groups do; "]" groups and untagged expressions do not.
		if(m_elements.Count == 1 && (m_tags & redirectTags) != 0x0) {
			return m_elements[0];
		}

		// Return modified self
		return this;
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// Each remaining element compiles to one statement, in order. Any element error aborts the
		// whole list.
		List<KragleExecutableBase> list = new List<KragleExecutableBase>();
		for(int i = 0; i < m_elements.Count; i++) {
			list.Add(m_elements[i].GenerateExecutable(errorLog));
			if(errorLog.HasError) return null;
		}

		return new KragleExecutableStatementList(list);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "Expression tags=" + m_tags.ToString("X") + "";
		for(int i = 0; i < m_elements.Count; i++) {
			s += "\n" + m_elements[i].DebugPrint(indentLevel + 1);
		}
		return s;
	}
}
