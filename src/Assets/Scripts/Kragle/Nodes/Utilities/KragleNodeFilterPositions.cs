/*
 * On any non-trigger update, filters the list from inTileList and sends a new list on outTileList.
 * A tile is kept when its x matches a column filter and its y matches a row filter. Each filter
 * comes from a node property if set, otherwise from an input value of the same name.
 */
using System.Collections.Generic;
/// <summary>
/// Kragle node: Filter Positions
/// </summary>
public class KragleNodeFilterPositions : KragleNode
{


    public KragleNodeFilterPositions() {

    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Value != m_environment.TriggerValue)
        {
            KragleSocketBase posSocket = GetInputSocket("inTileList");
            // If the input is missing or is not a List<TilePosition>, nothing is sent.
            if (posSocket != null && posSocket.Value is List<TilePosition>)
            {
                List<TilePosition> inputTiles = (List<TilePosition>)posSocket.Value;

                // -1 means no filter. Any negative value, from either source, also turns off
                // filtering on that axis.
                int filterCol = -1;
                int filterRow = -1;
                int val;
                if (TryGetIntProperty("col", out val)) 
                {
                    filterCol = val;
                }
                else if (TryGetInputValue<int>("col", out val)) 
                {
                    filterCol = val;
                }

                if (TryGetIntProperty("row", out val))
                {
                    filterRow = val;
                }
                else if (TryGetInputValue<int>("row", out val))
                {
                    filterRow = val;
                }

                List<TilePosition> outputTiles = new List<TilePosition>();

                for(int i = 0; i < inputTiles.Count; i++)
                {
                    // For example, with col 2 and no row filter, the input (2,0), (3,1), (2,5)
                    // gives the output (2,0), (2,5).
                    if(filterCol >= 0 && filterCol != inputTiles[i].x)
                    {
                        continue;
                    }
                    if (filterRow >= 0 && filterRow != inputTiles[i].y)
                    {
                        continue;
                    }

                    outputTiles.Add(inputTiles[i]);
                }
                

                SendValue("outTileList", outputTiles);
            }
        }
    }
}
