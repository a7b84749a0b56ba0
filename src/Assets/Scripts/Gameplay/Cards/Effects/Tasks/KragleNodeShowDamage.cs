/*
 * Graph node that collects unit ids arriving on its "target" socket, kept per incoming wire, and
 * on its standard input trigger asks the owner task to show the captured damage and health-change
 * events for each of those units before passing the trigger on.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleNodeShowDamage : KragleNode
{
	protected VisualTaskKragleScript m_ownerTask;
	protected SimulationMaster m_simulationMaster;

	protected Dictionary<string, List<uint>> m_unitIds;
	
	public KragleNodeShowDamage()
	{
		m_ownerTask = null;
		m_simulationMaster = null;
		m_unitIds = null;
	}
	
	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}
	
	public VisualTaskKragleScript OwnerTask
	{
		get { return m_ownerTask; }
		set { m_ownerTask = value; }
	}

	public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
	{
		base.Reconstruct(environment, definition);
		m_unitIds = new Dictionary<string, List<uint>>();
	}

	public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
	{
		// Each update replaces that wire's list, so a wire keeps only its latest value, while
		// different wires add up side by side.
		if (socket.Name == "target")
		{
			List<uint> ids;
			if (m_unitIds.TryGetValue(connectionName, out ids))
			{
				ids.Clear();
			}
			else
			{
				ids = new List<uint>();
				m_unitIds.Add(connectionName, ids);
			}

			if (socket.Value is uint)
			{
				ids.Add((uint)socket.Value);
			}
			else if (socket.Value is List<uint>)
			{
				ids.AddRange((List<uint>)socket.Value);
			}
			else
			{
				Debug.LogError("Invalid input type " + socket.Value.GetType() + ". Expecting uint or List<uint>");
			}
		}
		else if ((socket.Value == m_environment.TriggerValue) && (socket.Name == StandardInTrigger))
		{
			foreach (KeyValuePair<string, List<uint>> kvp in m_unitIds)
			{
				foreach (uint id in kvp.Value)
				{
					// For each unit, damage events are shown before health changes.
					m_ownerTask.ShowAllCapturedEventsForUnit(id, BattleEvent.Type.UnitTookDamage);
					m_ownerTask.ShowAllCapturedEventsForUnit(id, BattleEvent.Type.UnitHealthChanged);
				}
			}
			SendValue(StandardOutTrigger, m_environment.TriggerValue);
		}
	}

	public override void Cleanup()
	{
		m_unitIds = null;
		base.Cleanup();
	}
}
