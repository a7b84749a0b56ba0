/*
 * Routes each incoming trigger to one of two outputs based on the last boolean stored from
 * inValue: outTriggerTrue when it was true, otherwise outTriggerFalse. The stored value resets to
 * false on Reconstruct and Cleanup.
 */
using System;


/// <summary>
/// Kragle node: If condition is true, sends trigger on an out trigger
/// </summary>
public class KragleNodeIf : KragleNode
{
    private bool m_value;

    public KragleNodeIf()
	{
	}

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
        m_value = false;
    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == "inValue")
        {
            if (socket.Value is Boolean)
            {
                m_value = (Boolean)socket.Value;
            }
            else
            {
                // A non-boolean input counts as false and is logged as an error, so later triggers
                // go to outTriggerFalse until a real boolean arrives.
                m_value = false;
                UnityEngine.Debug.LogError("If expected a bool but got a " + socket.Value.GetType());
            }
        }
        else if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
        {
            if (m_value)
            {
                SendValue("outTriggerTrue", m_environment.TriggerValue);
            }
            else
            {
                SendValue("outTriggerFalse", m_environment.TriggerValue);
            }
        }
    }

    public override void Cleanup()
    {
        m_value = false;
        base.Cleanup();
    }
}
