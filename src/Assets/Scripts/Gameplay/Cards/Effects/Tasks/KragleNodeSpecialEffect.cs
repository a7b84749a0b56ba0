/*
 * Graph node that spawns a special effect from its "prefab" property when triggered, initializes
 * it from the node's inputs and properties, and relays later triggers and typed values to it. The
 * effect's nearly-finished, finished and named events go back out as triggers under the matching
 * output names. Cleanup unsubscribes from the effect, and OnFinished drops the reference so later
 * input is only logged.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleNodeSpecialEffect : KragleNode
{
	protected SimulationMaster m_simulationMaster;
	protected SpecialEffectBase m_specialEffect;

	public KragleNodeSpecialEffect()
	{
		m_simulationMaster = null;
		m_specialEffect = null;
	}

	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}

	public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
	{
		base.Reconstruct(environment, definition);
		m_specialEffect = null;
	}

	public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
	{
		if (socket.Value == m_environment.TriggerValue)
		{
			if (socket.Name == StandardInTrigger)
			{
				string prefab;
				if (TryGetStringProperty("prefab", out prefab))
				{
					m_specialEffect = m_simulationMaster.EffectFactory.CreateNewEffect<SpecialEffectBase>(prefab);
					if (m_specialEffect != null)
					{
						var specialEffectInitData = ExportAllInputsAndProperties();
						m_specialEffect.LoadFromData(specialEffectInitData);
						m_specialEffect.OnEffectNearlyFinished += OnNearlyFinished;
						m_specialEffect.OnEffectFinished += OnFinished;
						m_specialEffect.OnEffectEvent += OnEvent;
					}
					else
					{
						Debug.LogError("[KragleRuntime] Could not create effect with prefab " + prefab);
					}
				}
				else
				{
					Debug.LogError("[KragleRuntime] Could not find prefab property");
				}

				// The output trigger fires at once, whether or not the effect was created, and
				// without waiting for it to finish.
				SendValue(StandardOutTrigger, m_environment.TriggerValue);
			}
			else if (m_specialEffect != null)
			{
				// Any other trigger name is passed to the effect as a named trigger.
				m_specialEffect.HandleTrigger(socket.Name);
			}
			else
			{
				Debug.LogWarning("Unhandled trigger " + socket.Name + " from wire " + connectionName + " on node " + m_instanceId + " named " + m_name);
			}
		}
		else
		{
			// Unit ids and board positions are not forwarded at runtime; they reach the effect
			// only through the initial export.
			if ((socket.Value is uint) || (socket.Value is TilePosition) || (socket.Value is Vector2i))
			{
				// ignore these
			}
			else if (m_specialEffect != null)
			{
				if (socket.Value is int)
				{
					m_specialEffect.HandleIntParam(socket.Name, (int)socket.Value);
				}
				else if (socket.Value is bool)
				{
					m_specialEffect.HandleBoolParam(socket.Name, (bool)socket.Value);
				}
				else if (socket.Value is float)
				{
					m_specialEffect.HandleFloatParam(socket.Name, (float)socket.Value);
				}
				else if (socket.Value is Fx)
				{
					// Fx values are converted and delivered as floats.
					m_specialEffect.HandleFloatParam(socket.Name, (float)(Fx)socket.Value);
				}
				else if (socket.Value is string)
				{
					// Strings call a method named after the socket on the effect's GameObject; a
					// missing receiver is ignored.
					m_specialEffect.gameObject.SendMessage(socket.Name, (string)socket.Value, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					Debug.LogWarning("Unable to handle value " + socket.Value + " of type " + socket.Value.GetType() + " on socket " + socket.Name + " from wire " + connectionName + " on node " + m_instanceId + " named " + m_name);
				}
			}
			else
			{
				Debug.LogWarning("Unhandled value " + socket.Value + " on socket " + socket.Name + " from wire " + connectionName + " on node " + m_instanceId + " named " + m_name);
			}
		}
	}

	public override void Cleanup()
	{
		// unsubscribe from events
		if (m_specialEffect != null)
		{
			m_specialEffect.OnEffectFinished -= OnFinished;
			m_specialEffect.OnEffectNearlyFinished -= OnNearlyFinished;
			m_specialEffect.OnEffectEvent -= OnEvent;
			m_specialEffect = null;
		}
		
		base.Cleanup();
	}

	protected Dictionary<string, object> ExportAllInputsAndProperties()
	{
		Dictionary<string, object> result = new Dictionary<string, object>();

		// Inputs are added before properties, so on a name clash the input wins; null and trigger
		// values are left out.
		foreach (KragleSocketBase inputBase in m_inputs)
		{
			if (!result.ContainsKey(inputBase.Name))
			{
				if ((inputBase.Value != null) && (inputBase.Value != StandardTriggerValue))
				{
					result.Add(inputBase.Name, inputBase.Value);
				}
			}
		}

		foreach (KeyValuePair<string, string> kvp in m_properties)
		{
			if (!result.ContainsKey(kvp.Key))
			{
				result.Add(kvp.Key, kvp.Value);
			}
		}

		return result;
	}

	private void OnNearlyFinished()
	{
		SendValue("nearlyFinished", StandardTriggerValue);
	}
	
	private void OnFinished()
	{
		SendValue("finished", StandardTriggerValue);
		// With the reference gone, later triggers and values fall through to the warning branches.
		m_specialEffect = null;
	}
	
	private void OnEvent(string eventName)
	{
		SendValue(eventName, StandardTriggerValue);
	}
}
