/*
 * Outputs on outBoolValue whether the tiles on inTileA and inTileB are on the same board and
 * differ by exactly one step in x or y. A missing socket or a non-TilePosition value gives false.
 */
using UnityEngine;

/// <summary>
/// Kragle node: Whether two tiles are orthogonal neighbours on the same board
/// </summary>
public class KragleNodeIsAdjacent : KragleNode
{


    public KragleNodeIsAdjacent() {

    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Value != m_environment.TriggerValue)
        {
            bool outValue = false;

            KragleSocketBase s1 = GetInputSocket("inTileA");
            KragleSocketBase s2 = GetInputSocket("inTileB");
            if(s1 != null && s2 != null)
            {
                if(s1.Value is TilePosition && s2.Value is TilePosition)
                {
                    TilePosition p1 = (TilePosition)s1.Value;
                    TilePosition p2 = (TilePosition)s2.Value;

                    Vector2i diff = p1 - p2;
                    // For example, a horizontal neighbour gives differences of 1 and 0, sum 1,
                    // true. A diagonal neighbour sums to 2, and the same tile sums to 0; both give
                    // false.
                    outValue = ((p1.boardIndex == p2.boardIndex) && 
                                    ((Mathf.Abs(diff.x) + Mathf.Abs(diff.y)) == 1));
                }
            }
            SendValue("outBoolValue", outValue);
        }
    }
}
