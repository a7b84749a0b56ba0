/*
 * Creates runtime nodes by type name and keeps a registry of module definitions that can
 * themselves serve as node types. Scripts are parsed by KragleModuleParser and registered under
 * their module names. CreateNode checks the fixed built-in names first, then wraps a registered
 * module in a KragleNodeModuleProxy, and otherwise logs and falls back to a plain KragleNode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KragleNodeFactory
{
	protected Dictionary<string, KragleModuleDefinition> m_modules;

	public KragleNodeFactory()
	{
		m_modules = new Dictionary<string, KragleModuleDefinition>();
	}

	/// <summary>
	/// Returns true only when parsing produced no ErrorOutput. A null script or a parse error is
	/// logged and leaves the registry unchanged.
	/// </summary>
	public bool AddModulesFromScript(string scriptSourceCode) {

		var definitions = new List<KragleModuleDefinition>();
		if (scriptSourceCode != null) {
			KragleModuleParser.ErrorOutput outError;
			var moduleDefinitions = KragleModuleParser.ParseKragleModules (scriptSourceCode, out outError);

			if(outError == null)
			{
				definitions.AddRange(moduleDefinitions);
				AddModules (moduleDefinitions);
				return true;
			}
			else
			{
				Debug.LogError(outError);
			}

		} else {
			Debug.LogError ("Could not load kragle scripts");
		}


		return false;
	}

	public void AddModules(List<KragleModuleDefinition> modules)
	{
		// The first module registered under a name wins. Later duplicates, including ones from the
		// same script, are logged and skipped.
		foreach(KragleModuleDefinition module in modules)
		{
			if (!m_modules.ContainsKey(module.Name)) {
				m_modules.Add(module.Name, module);
			} else {
				Debug.LogError("Duplicate module " + module.Name);
			}
		}
	}

	public KragleModuleDefinition GetModule(string name)
	{
		KragleModuleDefinition module;
		// Unknown names return null rather than throwing.
		if (m_modules.TryGetValue (name, out module)) {
			return module;
		}

		return null;
	}

    public virtual KragleNode CreateNode(string type)
    {
        // Built-in names take precedence, so a module named If or Gate can't be reached through
        // CreateNode. Node and JoinOr both give a plain KragleNode, whose default handler passes
        // on a trigger, while Join and JoinAnd share KragleNodeJoin.
        switch(type)
        {
            case "Node":
            case "JoinOr":
                return new KragleNode();
            case "Join":
            case "JoinAnd":
                return new KragleNodeJoin();
            case "ListSelect":
                return new KragleNodeListSelect();
            case "ForEach":
                    return new KragleNodeForEach();
            case "If":
                    return new KragleNodeIf();
            case "Equals":
                    return new KragleNodeEquals();
            case "Queue":
                    return new KragleNodeQueue();
            case "PositionInfo":
                    return new KragleNodePositionInfo();
            case "IsAdjacent":
                    return new KragleNodeIsAdjacent();
            case "CreateTile":
                    return new KragleNodeCreateTile();
            case "FilterPositions":
                    return new KragleNodeFilterPositions();
            case "EmptyList":
                    return new KragleNodeEmptyList();
            case "Gate":
                    return new KragleNodeGate();
            case "Kode":
                    return new KragleNodeKode();
        }
        KragleModuleDefinition module;

        if (m_modules.TryGetValue(type, out module))
        {
            // Each call makes a new proxy, but all proxies for one type share the same registered
            // definition object.
            return new KragleNodeModuleProxy ()
            {
                ModuleDefinition = module
            };
        }

        Debug.LogError("Could not create node of type " + type + ". Creating a default node instead");
        // Unknown types still return a node, so callers get a non-null result. That node only has
        // the base trigger-forwarding behaviour.
        return new KragleNode();
    }
}
