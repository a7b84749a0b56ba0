/*
 * Graph node that lists the neighbours of a tile. When a tile position arrives on its inTile
 * socket, it sends on outTileList every tile of that tile's board whose Manhattan distance from it
 * is exactly one. OwnerAbility must be set first, because the board is found through that
 * ability's unit and battle simulation.
 */
using UnityEngine;
using System.Collections.Generic;

public class KragleNodeAdjacentPositions : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}

	public KragleNodeAdjacentPositions()
		: base()
	{ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == "inTile" && socket.Value is TilePosition)
		{
			TilePosition tilePosition = (TilePosition)socket.Value;
			BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard( tilePosition.boardIndex );
			
			Vector2i dims = board.Size;
			List<TilePosition> newTileList = new List<TilePosition>();
			for (int yy = 0; yy < dims.y; yy++)
			{
				for (int xx = 0; xx < dims.x; xx++)
				{
					// For input (2,3) on a 5x5 board, the scan in row-major order yields (2,2),
					// (1,3), (3,3), (2,4). A corner tile yields only two tiles, and the input tile
					// itself (distance 0) is never included.
					int manhattanDistance = Mathf.Abs(xx - tilePosition.x) + Mathf.Abs(yy - tilePosition.y);
					if (manhattanDistance == 1)
					{
						newTileList.Add( new TilePosition( xx, yy, board.BoardIndex ) );
					}
				}
			}
			
			SendValue( "outTileList", newTileList );
		}
	}
}
