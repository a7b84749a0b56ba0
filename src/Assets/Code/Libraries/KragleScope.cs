using System.Collections.Generic;

/// <summary>
/// The nodes of one loaded module. A module used as a node inside another module
/// gets a child scope, reached through its proxy node.
/// Wire names: "node.output" for a node of this scope or an export of a child module,
/// "env.name" for a value the host propagates, "module.name" or a bare "name" for an import of this module.
/// </summary>
public class KragleScope
{
	public class ConnectionRequest
	{
		public KragleNode Node;
		public string SocketName;
		public List<string> Connections;
	}

	private KragleScope m_parent;
	private List<KragleScope> m_children;
	private Dictionary<string, KragleNode> m_allNodes;
	private KragleModuleDefinition m_moduleDefinition;
	private KragleNode m_proxyNode;
	private List<ConnectionRequest> m_connectionRequests;

	public KragleScope()
	{
		m_parent = null;
		m_children = new List<KragleScope>();
		m_allNodes = new Dictionary<string, KragleNode>();
		m_moduleDefinition = null;
		m_proxyNode = null;
		m_connectionRequests = new List<ConnectionRequest>();
	}

	public KragleScope Parent
	{
		get { return m_parent; }
		set { m_parent = value; }
	}

	public List<KragleScope> Children
	{
		get { return m_children; }
	}

	public Dictionary<string, KragleNode> AllNodes
	{
		get { return m_allNodes; }
	}

	public KragleModuleDefinition ModuleDefinition
	{
		get { return m_moduleDefinition; }
		set { m_moduleDefinition = value; }
	}

	public KragleNode ProxyNode
	{
		get { return m_proxyNode; }
		set { m_proxyNode = value; }
	}

	public List<ConnectionRequest> ConnectionRequests
	{
		get { return m_connectionRequests; }
	}

	// Splits "node.output" into its two parts; false if the name has no dot.
	public static bool GetWireNameComponents(string wireName, out string nodePart, out string propertyPart)
	{
		int dot = wireName.IndexOf('.');
		if (dot <= 0 || dot == wireName.Length - 1)
		{
			nodePart = null;
			propertyPart = null;
			return false;
		}

		nodePart = wireName.Substring(0, dot);
		propertyPart = wireName.Substring(dot + 1);
		return true;
	}

	// Resolves a wire name used in this scope to the names of the environment wires that carry its data.
	public bool FindWireDataSource(string wireName, out List<string> wireSources)
	{
		wireSources = null;

		string nodePart;
		string propertyPart;
		if (!GetWireNameComponents(wireName, out nodePart, out propertyPart))
		{
			nodePart = "module";
			propertyPart = wireName;
		}

		if (nodePart == "env")
		{
			wireSources = new List<string> { "env." + propertyPart };
			return true;
		}

		if (nodePart == "module")
		{
			if (m_parent == null)
			{
				wireSources = new List<string> { "env." + propertyPart };
				return true;
			}

			wireSources = new List<string>();
			foreach (ConnectionRequest request in m_parent.ConnectionRequests)
			{
				if (request.Node == m_proxyNode && request.SocketName == propertyPart)
				{
					foreach (string connection in request.Connections)
					{
						List<string> sources;
						if (m_parent.FindWireDataSource(connection, out sources))
						{
							wireSources.AddRange(sources);
						}
					}
				}
			}
			return wireSources.Count > 0;
		}

		KragleNode node;
		if (m_allNodes.TryGetValue(nodePart, out node))
		{
			wireSources = new List<string> { node.InstanceId + "." + propertyPart };
			return true;
		}

		foreach (KragleScope child in m_children)
		{
			if (child.ProxyNode.Name != nodePart)
			{
				continue;
			}

			foreach (KragleConnectorDefinition connector in child.ModuleDefinition.Connectors)
			{
				if (!connector.IsInput && connector.Name == propertyPart)
				{
					return child.FindWireDataSource(connector.SourceWire, out wireSources);
				}
			}
		}

		return false;
	}
}
