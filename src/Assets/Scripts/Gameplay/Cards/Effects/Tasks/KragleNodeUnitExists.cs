/*
 * Graph node that, when triggered, checks whether the unit id on its "unit" input has a card on
 * the game board and fires "outTriggerTrue" or "outTriggerFalse".
 */
using UnityEngine;

public class KragleNodeUnitExists : KragleNode
{
	protected SimulationMaster m_simulationMaster;

	public KragleNodeUnitExists()
	{
		m_simulationMaster = null;
	}

	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}

	public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
	{
		if ((socket.Value == m_environment.TriggerValue) && (socket.Name == StandardInTrigger))
		{
			uint unitId;
			
			bool unitExists = false;
			// If the input cannot be read, the unit counts as absent.
			if (TryGetInputValue<uint>("unit", out unitId))
			{
				unitExists = m_simulationMaster.GameBoard.GetUnitCard(unitId) != null;
			}
			
			if (unitExists)
			{
				SendValue("outTriggerTrue", m_environment.TriggerValue);
			}
			else
			{
				SendValue("outTriggerFalse", m_environment.TriggerValue);
			}
		}
	}
}
