/*
 * Graph node that, on the standard trigger, builds a visual task that runs a named script module
 * and sends it through the owner ability. It then copies each non-trigger input value onto the
 * task as a parameter named after its socket. Values arriving on other sockets afterwards keep
 * being added to the current task until inTriggerFreeze locks it. The next trigger replaces the
 * task and unlocks it.
 */
using UnityEngine;

public class KragleNodeSendVisuals : KragleNode
{
	/// <summary>
	/// Task from the latest trigger. It is null until the first trigger, so values arriving before
	/// then are not recorded anywhere.
	/// </summary>
	private VisualTaskKragleScript m_currentKragleTask;
	/// <summary>
	/// Set by inTriggerFreeze, so later input changes stop reaching the task already sent.
	/// </summary>
	private bool m_locked = false;
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}
	
	public KragleNodeSendVisuals() : base(){ }

	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
		{
			string scriptModule;
			if (!TryGetStringProperty( "script", out scriptModule ))
			{
				Debug.LogError( "No module found! How can you show visuals without a script?" );
			}
			m_currentKragleTask = new VisualTaskKragleScript( m_ability.UnitInstance.BattleSimulation.CurrentTaskId, scriptModule );
			m_locked = false;
			m_ability.SendVisualTask( m_currentKragleTask );
			
			// Sockets holding the trigger value are skipped, so only data inputs become
			// parameters.
			foreach (KragleSocketBase inputSocket in m_inputs)
			{
				if (inputSocket.Value != StandardTriggerValue)
				{
					m_currentKragleTask.AddParam( inputSocket.Name, inputSocket.Value );
				}
			}

			SendValue( StandardOutTrigger, StandardTriggerValue );
		}
		else if (socket.Name == "inTriggerFreeze" && socket.Value == m_environment.TriggerValue)
		{
			m_locked = true;
		}
		else if (socket.Name != StandardInTrigger && socket.Value != m_environment.TriggerValue && m_currentKragleTask != null && !m_locked )
		{
			m_currentKragleTask.AddParam( socket.Name, socket.Value );
		}
	}
}
