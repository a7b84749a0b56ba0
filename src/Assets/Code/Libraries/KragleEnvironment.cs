/*
 * Builds and runs a graph of nodes joined by named wires. LoadModule gets a module definition from
 * the node factory. LoadModuleIntoScope creates the module's nodes in a tree of scopes, recursing
 * into module proxy nodes, and queues their input connections. WireNodesFromScope then turns those
 * queued connections into shared wires keyed by source name. After that, PropagateWireValue pushes
 * a value along one wire to each consuming socket, which either notifies its owning node or, for
 * ownerless export sockets, raises OnKragleEvent. Wires exist only after a successful load, so
 * values propagated before one are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class KragleEnvironment
{
	////////////////////////////////////////////////////////////////////////////
	// Delegates and Events

	public delegate void KragleEvent(string eventName, object value);
	
	/// <summary>
	/// Raised with a socket name and value when a propagated value reaches a socket that has no
	/// owner node; this is how top-level module exports reach the host.
	/// </summary>
	public event KragleEvent OnKragleEvent;

	////////////////////////////////////////////////////////////////////////////
	// Protected Members

	protected KragleRecycling m_recycling;
	protected KragleNodeFactory m_nodeFactory;

	/// <summary>
	/// Every non-proxy node created by any module load, in creation order; proxy nodes are not kept
	/// here.
	/// </summary>
	protected List<KragleNode> m_allNodes;
	/// <summary>
	/// Wires keyed by source wire name; a wire is created the first time some socket subscribes to
	/// that source.
	/// </summary>
	protected Dictionary<string, KragleWire> m_dataWires;
	protected Dictionary<string, object> m_globalVariables;

	protected int m_nextNodeId;

	protected object m_triggerValue;

	////////////////////////////////////////////////////////////////////////////
	// Constructors

	public KragleEnvironment(KragleNodeFactory nodeFactory)
	{
		m_recycling = new KragleRecycling();

		m_nodeFactory = nodeFactory;
		
		m_allNodes = new List<KragleNode>();
		m_dataWires = new Dictionary<string, KragleWire>();
		m_globalVariables = new Dictionary<string, object>();

		// first two nodes are the env node and the exec node
		m_nextNodeId = 2;

		// the trigger value that is written when FireTrigger() is called, will be auto-converted based on the type on the receiving end
		m_triggerValue = new object();
	}
	
	////////////////////////////////////////////////////////////////////////////
	// Accessors

	public KragleRecycling Recycling {
		get { return m_recycling;}
		set {m_recycling = value;}
	}

	public KragleNodeFactory nodeFactory {get { return m_nodeFactory;}}

	public object TriggerValue{get { return m_triggerValue; }}

	public Dictionary<string, object> GlobalVariables { get { return m_globalVariables; } }

	////////////////////////////////////////////////////////////////////////////
	// Misc Utils

	public int CreateNodeId()
	{
		// Ids are handed out one after another: the first call returns 2, the next 3, and so on.
		int id = m_nextNodeId;
		
		m_nextNodeId++;
		
		return id;
	}

	////////////////////////////////////////////////////////////////////////////

	public void PropagateEnvironmentValue(string envName, object value)
	{
		// Environment values share the wire map under an "env." prefix, so the name "time"
		// propagates on the wire "env.time".
		PropagateWireValue("env." + envName, value);
	}
	
	public void PropagateWireValue(string wireName, object value)
	{
		KragleWire wire = null;
		// An unknown wire name is ignored: nothing is stored and no one is notified.
		if (m_dataWires.TryGetValue(wireName, out wire))
		{
			// The value is stored on the wire as well as assigned to each consumer socket.
			wire.WireValue = value;

			foreach (KragleSocketBase consumer in wire.Consumers)
			{
				consumer.Value = value;

				// Sockets created for top-level exports have a null owner, so their values go out
				// through OnKragleEvent under the socket's name instead; with no subscriber the
				// value only stays on the socket.
				if (consumer.Owner != null)
				{
					consumer.Owner.OnSocketUpdated(consumer, wireName);
				}
				else if (OnKragleEvent != null)
				{
					OnKragleEvent(consumer.Name, value);
				}
			}
		}
	}

	/// <summary>
	/// Returns true only if the module exists and it and all its submodules load; wiring runs only
	/// after a fully successful load.
	/// </summary>
	public bool LoadModule(string moduleName)
	{
		KragleModuleDefinition moduleDefinition = m_nodeFactory.GetModule(moduleName);

		if (moduleDefinition != null)
		{
			KragleScope scope = new KragleScope();

			if (this.LoadModuleIntoScope(moduleDefinition, scope))
			{
				this.WireNodesFromScope(scope);

				return true;
			}
		}
		else
		{
			Debug.LogError("Could not find Kragle module " + moduleName);
		}

		return false;
	}

	/// <summary>
	/// Fills scope with nodes for moduleDefinition and queues their input connections without
	/// resolving them; a factory failure, a duplicate name or a failing submodule logs an error and
	/// stops the load with false.
	/// </summary>
	protected bool LoadModuleIntoScope(KragleModuleDefinition moduleDefinition, KragleScope scope)
	{
		scope.ModuleDefinition = moduleDefinition;
		
		foreach (KragleNodeDefinition def in moduleDefinition.Nodes)
		{
			KragleNode node = m_nodeFactory.CreateNode(def.Type);
			
			if (node != null)
			{
				// Names must be unique within one scope; separate scopes may reuse a name.
				if (!scope.AllNodes.ContainsKey(def.Name))
				{
					node.Reconstruct(this, def);

					// wire nodes next
					foreach (KeyValuePair<string, List<string>> kv in def.InputMap)
					{
						KragleScope.ConnectionRequest request = new KragleScope.ConnectionRequest();
						request.Node = node;
						request.SocketName = kv.Key;
						// The request holds its own list, so it is not tied to the definition's
						// list.
						request.Connections = new List<string>(kv.Value); // make copy

						scope.ConnectionRequests.Add(request);
					}

					KragleNodeModuleProxy proxyNode = node as KragleNodeModuleProxy;
					
					// A proxy node stands for a whole submodule: its definition is loaded into a
					// child scope that records this scope as parent and the proxy as its node, and
					// the proxy itself is not registered as a regular node.
					if (proxyNode != null)
					{
						KragleModuleDefinition subModuleDefinition = proxyNode.ModuleDefinition;

						KragleScope subScope = new KragleScope();
						subScope.Parent = scope;
						subScope.ProxyNode = node;

						if (this.LoadModuleIntoScope(subModuleDefinition, subScope))
						{
							scope.Children.Add(subScope);
						}
						else
						{
							Debug.LogError("Could not load Kragle submodule " + def.Type);
							return false;
						}
					}
					else
					{
						scope.AllNodes.Add(def.Name, node);
						m_allNodes.Add(node);
					}
				}
				else
				{
					Debug.LogError("Duplicate node name " + def.Name);
					return false;
				}
			}
			else
			{
				Debug.LogError("Could not create node of type " + def.Type);
				return false;
			}
		}

		// Runs after every definition in this scope is created, and covers all nodes the
		// environment holds so far, not only this scope's.
		foreach (KragleNode node in m_allNodes)
		{
			node.OnEnable();
		}

		return true;
	}

	/// <summary>
	/// Connections can only be resolved once the whole scope tree exists, since a source may come
	/// from a child or an outer scope.
	/// </summary>
	protected void WireNodesFromScope(KragleScope scope)
	{
		// perform a pre-order depth-first traversal to wire everything up
		
		List<KragleScope> stack = new List<KragleScope>();

		stack.Add(scope);

		while (stack.Count > 0)
		{
			KragleScope current = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			
			// resolve wires in this scope to wire sources, whether from children, or outer scope
			foreach (KragleScope.ConnectionRequest request in current.ConnectionRequests)
			{
				// Sources from every connection listed for one socket are merged, so a socket fed
				// by connections a and b subscribes to the sources of both.
				List<string> allWireSources = new List<string>(0);

				foreach (string wireName in request.Connections)
				{
					List<string> wireSources;
					
					if (current.FindWireDataSource(wireName, out wireSources) && wireSources != null)
					{
						allWireSources.AddRange(wireSources);
					}
				}

				// A request whose connections resolve to no source gets no socket and no wire.
				if (allWireSources.Count > 0)
				{
					KragleSocketBase socket = request.Node.GetInputSocket(request.SocketName);
					
					// A node that doesn't declare the requested input socket gets one created on
					// demand, owned by that node.
					if (socket == null)
					{
						socket = new KragleSocketBase();
						socket.Name = request.SocketName;
						socket.Owner = request.Node;
						
						request.Node.AddInputSocket(socket);
					}

					foreach (string source in allWireSources)
					{
						KragleWire wire = null;
						
						// Wires are shared: every socket reading the same source joins one wire,
						// and since Consumers is a set, adding the same socket twice keeps a
						// single entry.
						if (!m_dataWires.TryGetValue(source, out wire))
						{
							wire = new KragleWire();
							m_dataWires.Add(source, wire);
						}

						wire.Consumers.Add(socket);

						socket.InboundConnections.Add(source);
					}
				}
			}

			// Children are pushed in order and popped from the end, so the last child scope is
			// wired first.
			foreach (KragleScope childScope in current.Children)
			{
				stack.Add(childScope);
			}
		}

		// Only the outermost scope turns its export connectors into outbound sockets.
		if (scope.Parent == null)
		{
			// create outbound wires for module exports that are not input sockets
			foreach (KragleConnectorDefinition connectorDef in scope.ModuleDefinition.Connectors)
			{
				List<string> exportSources;

				// Import connectors and exports whose source wire does not resolve are skipped.
				if (connectorDef.IsInput || !scope.FindWireDataSource(connectorDef.SourceWire, out exportSources))
					continue;

				// The socket has no owner, so propagation reports it through OnKragleEvent under
				// the export name; it is referenced only from the consumer sets of its wires.
				KragleSocketBase socket = new KragleSocketBase(null, connectorDef.Name);

				foreach (string source in exportSources)
				{
					KragleWire wire = null;

					if (!m_dataWires.TryGetValue(source, out wire))
					{
						wire = new KragleWire();
						m_dataWires.Add(source, wire);
					}

					wire.Consumers.Add(socket);

					socket.InboundConnections.Add(source);
				}
			}
		}
	}

	public override string ToString()
	{
		string str = "Environment:\nNodes:\n";
		
		foreach (KragleNode node in m_allNodes)
		{
			str += node.ToString() + "\n";
		}

		foreach (KeyValuePair<string, KragleWire> kv in m_dataWires)
		{
			str += kv.Key + " -> " + kv.Value.ToString() + "\n";
		}
		
		return str;
	}
	
	////////////////////////////////////////////////////////////////////////////

	protected class KragleWire
	{
		/// <summary>
		/// The last value propagated on this wire, or null before any propagation.
		/// </summary>
		public object WireValue;
		public HashSet<KragleSocketBase> Consumers;

		public KragleWire()
		{
			WireValue = null;
			Consumers = new HashSet<KragleSocketBase>();
		}

		public override string ToString()
		{
			string consumerList = "[";
			
			foreach (KragleSocketBase consumer in Consumers)
			{
				// The list starts as "[" with length 1, so a separator goes only before the second
				// and later entries: consumers a and b give "[a, b]".
				if (consumerList.Length > 1)
				{
					consumerList += ", ";
				}
				
				consumerList += consumer.ToString();
			}
			
			consumerList += "]";

			return "Wire { WireValue=" + (WireValue != null ? WireValue.ToString() : "null") + " Consumers=" + consumerList + " }";
		}
	}
}
