/*
 * Forwards a trigger from the standard input to the standard output only while an enabled flag is
 * set. Enable and disable triggers set or clear the flag, or a boolean input assigns it.
 */
using System;


/// <summary>
/// Kragle node: Passes triggers through while enabled
/// </summary>
public class KragleNodeGate : KragleNode
{
    private bool m_enabled;

    public KragleNodeGate() {

    }
    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
        // The gate starts closed on every reconstruct, so triggers are dropped until something
        // enables it.
        m_enabled = false;
    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if(socket.Name == StandardInTrigger)
        {
            if(socket.Value == m_environment.TriggerValue && m_enabled)
            {
                SendValue(StandardOutTrigger, m_environment.TriggerValue);
            }
        }
        else if(socket.Name == "inTriggerEnable")
        {
            if (socket.Value == m_environment.TriggerValue)
            {
                m_enabled = true;
            }
        }
        else if (socket.Name == "inTriggerDisable")
        {
            if (socket.Value == m_environment.TriggerValue)
            {
                m_enabled = false;
            }
        }
        else if(socket.Name == "inBoolEnabled")
        {
            // Non-boolean values on this socket are ignored, so the current open or closed state
            // stays as it was.
            if(socket.Value is Boolean)
            {
                m_enabled = (Boolean)socket.Value;
            }
        }
    }
}
