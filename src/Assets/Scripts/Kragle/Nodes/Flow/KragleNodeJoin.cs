/*
 * Emits one output trigger once every inbound connection of the input trigger socket has fired.
 * Triggers are counted per connection name, so extra triggers from one connection are kept for
 * later rounds. Each emitted trigger uses up one count from every connection.
 */
using System.Collections.Generic;


/// <summary>
/// Kragle node: ANDs multiple triggers
/// </summary>
public class KragleNodeJoin : KragleNode
{
    /// <summary>
    /// Pending trigger count per connection name; a count above zero means that connection has
    /// fired and has not yet been used up.
    /// </summary>
    protected Dictionary<string, int> m_triggerCounts;

    public KragleNodeJoin()
    {
    }

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
        if (m_triggerCounts == null)
        {
            m_triggerCounts = new Dictionary<string, int>();
        }
        else
        {
            m_triggerCounts.Clear();
        }
    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        // Non-trigger values are ignored entirely and do not change any count.
        if(socket.Value == m_environment.TriggerValue)
        {
            int count;
            if (m_triggerCounts.TryGetValue(connectionName, out count))
            {
                count++;
            }
            else
            {
                count = 1;
            }
            m_triggerCounts[connectionName] = count;

            bool writeTrigger = true;
            // For example, with connections A and B, A firing twice and then B once gives A=2 and
            // B=1, so one trigger is sent and A is left at 1.
            foreach (string name in m_inTrigger.InboundConnections)
            {
                if (!m_triggerCounts.TryGetValue(name, out count) || count <= 0)
                {
                    writeTrigger = false;
                    break;
                }
            }


            if (writeTrigger)
            {
                foreach (string name in m_inTrigger.InboundConnections)
                {
                    if (m_triggerCounts.TryGetValue(name, out count))
                    {
                        m_triggerCounts[name] = count - 1;
                    }
                }

                SendValue(StandardOutTrigger, m_environment.TriggerValue);
            }
        }
    }

    public override void Cleanup()
    {
        m_triggerCounts.Clear();
        base.Cleanup();
    }
}
