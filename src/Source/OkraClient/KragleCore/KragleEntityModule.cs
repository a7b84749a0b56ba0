using System.Collections.Generic;
using UnityEngine;
using PlayerIOClient;


/// <summary>
/// Represents a collection of kode nodes and kode objects to be quickly moved
/// around independantly from the rest of the project.
/// </summary>
public class KragleEntityModule : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// Name of this module, used in source files
	private string m_name;

	// List of module names to import
	private List<string> m_imports;

	private List<KeyValuePair<string, string>> m_exports;

	// Nodes and Kode that compile to self contained objects in this module
	private List<KragleEntityBase> m_nodes;

	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityModule(string name)
	{
		// There is no GenerateExecutable override, so compiling a module directly logs the base
		// class error.
		m_name = name;
		m_imports = new List<string>();
		m_exports = new List<KeyValuePair<string, string>>();
		m_nodes = new List<KragleEntityBase>();

		// set tags
		m_tags = 0x800u;
	}

	public string Name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public List<string> Imports
	{
		get { return m_imports; }
		set { m_imports = value; }
	}

	public List<KeyValuePair<string, string>> Exports
	{
		get { return m_exports; }
		set { m_exports = value; }
	}

	public List<KragleEntityBase> Nodes
	{
		get { return m_nodes; }
		set { m_nodes = value; }
	}


	/// <summary>
	/// Only nodes go through the pass; imports and exports are plain strings. The loop stops at the
	/// first error, so later nodes stay unprocessed.
	/// </summary>
	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		for(int i = 0; i < m_nodes.Count; i++) {
			m_nodes[i] = m_nodes[i].generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		return this;
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "module " + m_name;
		int i;
		for(i = 0; i < m_imports.Count; i++) {
			s += "\n" + CreateIndent(indentLevel + 1) + "import " + m_imports[i];
		}
		for(i = 0; i < m_exports.Count; i++) {
			s += "\n" + CreateIndent(indentLevel + 1) + "export " + m_exports[i].Key + " @"+ m_exports[i].Value;
		}
		for(i = 0; i < m_nodes.Count; i++) {
			s += "\n" + m_nodes[i].DebugPrint(indentLevel + 1);
		}
		return s;
	}
}
