using System;


/// <summary>
/// A node that joins x, y and board parts into a tile position
/// </summary>
public class KragleNodeCreateTile : KragleNode
{
    /// <summary>
    /// Default constructor, does nothing
    /// </summary>
    public KragleNodeCreateTile() : base()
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
            object x, y, board;
            if (TryGetInputObject("inIntX", out x) && TryGetInputObject("inIntY", out y) && TryGetInputObject("inIntBoard", out board))
            {
                SendValue("outTile", new TilePosition(Convert.ToInt32(x), Convert.ToInt32(y), Convert.ToUInt32(board)));
            }
            SendValue(StandardOutTrigger, m_environment.TriggerValue);
        }
    }
}
