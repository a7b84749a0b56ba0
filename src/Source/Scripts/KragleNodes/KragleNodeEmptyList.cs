using System.Collections.Generic;


/// <summary>
/// A node that sends out a new empty list each time it is triggered.
/// The "type" property picks the element type: int (default), tile or unit.
/// </summary>
public class KragleNodeEmptyList : KragleNode
{
    /// <summary>
    /// Default constructor, does nothing
    /// </summary>
    public KragleNodeEmptyList() : base()
    {
    }

    /// <summary>
    /// Event handler for when a wire has been updated with a new piece of data
    /// </summary>
    /// <param name="socket">Socket that updated</param>
    /// <param name="connectionName">Internal hash name of connection</param>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
        {
            string type;
            TryGetStringProperty("type", out type);

            System.Collections.IList list;
            if (type == "tile")
            {
                list = new List<TilePosition>();
            }
            else if (type == "unit")
            {
                list = new List<uint>();
            }
            else
            {
                list = new List<int>();
            }

            SendValue("outList", list);
            SendValue(StandardOutTrigger, m_environment.TriggerValue);
        }
    }
}
