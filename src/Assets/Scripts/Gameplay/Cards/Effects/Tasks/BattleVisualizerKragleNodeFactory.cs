/*
 * Creates battle-visualizer node types by name, handing each the factory's current
 * SimulationMaster and, where the node takes one, the owner task; any other type is left to the
 * base factory.
 */
using UnityEngine;

public class BattleVisualizerKragleNodeFactory : KragleNodeFactory
{
	private SimulationMaster m_simulationMaster;
	private VisualTaskKragleScript m_ownerTask;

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

	public override KragleNode CreateNode(string type)
	{
		// Both values are assigned at creation, so the properties must be set before nodes are
		// created; later changes reach only new nodes.
		if (type == "Kode")
		{
			return new KragleNodeVisualsKode { SimulationMaster = m_simulationMaster, OwnerTask = m_ownerTask };
		}
		if (type == "SpecialEffect")
		{
			return new KragleNodeSpecialEffect { SimulationMaster = m_simulationMaster };
		}
		if (type == "ShowDamage")
		{
			return new KragleNodeShowDamage { SimulationMaster = m_simulationMaster, OwnerTask = m_ownerTask };
		}
		if (type == "Delay")
		{
			return new KragleNodeDelay { SimulationMaster = m_simulationMaster, OwnerTask = m_ownerTask };
		}
		if (type == "UnitExists")
		{
			return new KragleNodeUnitExists { SimulationMaster = m_simulationMaster };
		}
		return base.CreateNode(type);
	}
}
