using UnityEngine;


/// <summary>
/// A node that splits a tile position into its x, y and board parts
/// </summary>
public class KragleNodePositionInfo : KragleNode
{    
    /// <summary>
    /// Default constructor, does nothing
    /// </summary>
    public KragleNodePositionInfo() : base()
    {
    }

    /// <summary>
    /// Event handler for when a wire has been updated with a new piece of data
    /// </summary>
    /// <param name="socket">Socket that updated</param>
    /// <param name="connectionName">Internal hash name of connection</param>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == "inTile")
        {
            TilePosition gridPos;
            // Nothing is sent when no TilePosition can be read from the input.
            if(TryGetInputValue<TilePosition>("inTile", out gridPos))
            {
                SendValue("outIntX", gridPos.x);
                SendValue("outIntY", gridPos.y);
                // boardIndex goes out as its uint type, while x and y go out as they are stored.
                SendValue("outIntBoard", gridPos.boardIndex);
            }
        }
    }
}
