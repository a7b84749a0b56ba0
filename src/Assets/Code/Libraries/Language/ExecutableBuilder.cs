/*
 * Translates a parsed tree of entities into a list of module definitions. The root must be an
 * expression whose elements are all modules. Each module's imports and exports become connectors,
 * and its nodes become node definitions. Any unexpected element or failing node makes the whole
 * result null rather than a partial list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExecutableBuilder 
{
	public ExecutableBuilder() { }
	
	public static List<KragleModuleDefinition> GenerateKragleModules(KragleEntityBase root)
	{
		List<KragleModuleDefinition> output = new List<KragleModuleDefinition>();
		KragleEntityExpression rootExpr = root as KragleEntityExpression;
		
		// A null or non-expression root gives null; an expression with no elements gives an empty
		// list.
		if (rootExpr == null)
			return null;

		// enumerate all our top-level statements, and create a definition structure based on the ones we find
		for (int i = 0; i < rootExpr.Elements.Count; i++)
		{
			KragleEntityModule module = rootExpr.Elements[i] as KragleEntityModule;
			
			if (module != null)
			{
				KragleModuleDefinition moduleDef = GenerateModule(module);

				if (moduleDef != null)
				{
					output.Add(moduleDef);
				}
				else
				{
					return null;
				}
			}
			else
			{
				Debug.LogError("Compile error - unexpected non-module element " + i + "in:\n" + rootExpr.DebugPrint(0));
				return null;
			}
		}

		return output;
	}

	private static KragleModuleDefinition GenerateModule(KragleEntityModule moduleElement)
	{
		KragleModuleDefinition module = new KragleModuleDefinition();
		
		module.Name = moduleElement.Name;

		for (int i = 0; i < moduleElement.Imports.Count; i++)
		{
			// Imports become input connectors carrying only a name.
			KragleConnectorDefinition conn = new KragleConnectorDefinition();

			conn.IsInput = true;
			conn.Name = moduleElement.Imports[i];

			module.Connectors.Add(conn);
		}

		for (int i = 0; i < moduleElement.Exports.Count; i++)
		{
			// Exports are name and source pairs: the key names the outbound connector and the
			// value is the wire it reads.
			KragleConnectorDefinition conn = new KragleConnectorDefinition();
			
			conn.IsInput = false;
			conn.Name = moduleElement.Exports[i].Key;
			conn.SourceWire = moduleElement.Exports[i].Value;

			module.Connectors.Add(conn);
		}

		for (int i = 0; i < moduleElement.Nodes.Count; i++)
		{
			KragleEntityNode nodeExpr = moduleElement.Nodes[i] as KragleEntityNode;

			if (nodeExpr != null)
			{
				KragleNodeDefinition node = GenerateNode(nodeExpr);
				
				if (node != null)
				{
					module.Nodes.Add(node);
				}
				else
				{
					return null;
				}
			}
			else
			{
				Debug.LogError("Non-Node found in module node list!");
				return null;
			}
		}
		
		return module;
	}

	private static KragleNodeDefinition GenerateNode(KragleEntityNode nodeElement)
	{
		KragleNodeDefinition node = new KragleNodeDefinition();
		
		node.Name = nodeElement.Name;
		node.Type = nodeElement.Type;
		
		for (int i = 0; i < nodeElement.Connections.Count; i++)
		{
			string name    = nodeElement.Connections[i].Key;
			KragleEntityBase content = nodeElement.Connections[i].Value;
			
			// A wire list maps the input socket to all listed wires, a token flagged as a wire
			// maps it to that single wire, and any other token becomes a string property. Because
			// entries are assigned by name, a later connection with the same name replaces an
			// earlier one. Any other entity kind fails the node and thus the whole module.
			if (content is KragleEntityWireList)
			{
				KragleEntityWireList wireList = content as KragleEntityWireList;
				node.InputMap[name] = new List<string>(wireList.Wires); // make copy
			}
			else if (content is KragleEntityToken)
			{
				string token = (content as KragleEntityToken).Token;
				
				if ((content.Tags & KragleKodeTags.ENTITY_WIRE) != 0)
				{
					// straight wire connection, like node a.b = someNode.wire; make a wire list for it
					node.InputMap[name] = new List<string>(new string[]{token});
				}
				else
				{
					// its just a property set, like node a.b = "something"
					node.Properties[name] = token;
				}
			}
			else
			{
				Debug.LogError("Invalid node wire/property " + name + " value type: " + content.DebugPrint(0));
				return null;
			}
		}

		node.KodeStatement = nodeElement.Kode;
		
		return node;
	}
}
