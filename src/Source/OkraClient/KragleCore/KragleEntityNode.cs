using System;
using System.Collections.Generic;
using UnityEngine;
using PlayerIOClient;

/// <summary>
/// Represents a structure of notation that can be parsed into kode and (possibly) connections to containers
/// </summary>
public class KragleEntityNode : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// Name of this node, cannot be duplicated anywhere in the module
	private string m_name;

	// Name of the node type, used to create new node instances in the entity factory
	private string m_type;

	// Key-value pairs that connect keys to expressions that can be compiled into expressions.
	// Typically represents container keys and the (possibly operated on) kode values
	private List<KeyValuePair<string, KragleEntityBase>> m_connections;

	// Lisp-like expression that can be compiled into executable code
	private KragleEntityBase m_kode;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityNode(string name, string type)
	{
		m_name = name;
		m_type = type;
		m_connections = new List<KeyValuePair<string, KragleEntityBase>>();
		m_kode = null;

		// set tags
		m_tags = 0x400u;
	}

	public string Name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public string Type
	{
		get { return m_type; }
		set { m_type = value; }
	}

	public List<KeyValuePair<string, KragleEntityBase>> Connections
	{
		get { return m_connections; }
		set { m_connections = value; }
	}

	public KragleEntityBase Kode
	{
		get { return m_kode; }
		set { m_kode = value; }
	}


	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		for(int i = 0; i < m_connections.Count; i++) {
			KeyValuePair<string, KragleEntityBase> con = m_connections[i];
			// Connection values are dereferenced here and must not be null.
			KragleEntityBase val = con.Value.generateIntermediates(rules, errorLog);
			// KeyValuePair is immutable, so the pair is rebuilt with the same key. It is stored
			// before the error check, so a failed value is still written back.
			m_connections[i] = new KeyValuePair<string, KragleEntityBase>(con.Key, val);
			if(errorLog.HasError) return this;
		}

		// Connections are processed before kode, and kode is optional.
		if(m_kode != null) {
			m_kode = m_kode.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		return this;
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "node " + m_name + " : " + m_type;
		for(int i = 0; i < m_connections.Count; i++) {
			s += "\n" + CreateIndent(indentLevel + 1) + "Set " + m_connections[i].Key;
			s += "\n" + m_connections[i].Value.DebugPrint(indentLevel + 2);
		}
		if(m_kode != null) {
			s += "\n" + CreateIndent(indentLevel + 1) + "kode";
			s += "\n" + m_kode.DebugPrint(indentLevel + 2);
		}
		return s;
	}
}
