/*
 * Graph node that, when an int board index arrives on inIntBoard, sends every tile of that board
 * on outTileList in row-major order, with y in the outer loop. For example, a 3x2 board gives six
 * positions: (0,0), (1,0), (2,0), (0,1), (1,1), (2,1).
 */
using UnityEngine;
using System.Collections.Generic;

public class KragleNodeBoardPositions : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}
	
	public KragleNodeBoardPositions()
		: base()
	{ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == "inIntBoard" && socket.Value is int)
		{
			// The socket holds a boxed int, so it is unboxed as int before the conversion to uint.
			uint boardIndex = (uint)(int)socket.Value;
			BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard( boardIndex );

			Vector2i dims = board.Size;
			List<TilePosition> newTileList = new List<TilePosition>();
			for (int yy = 0; yy < dims.y; yy++)
			{
				for (int xx = 0; xx < dims.x; xx++)
				{
					newTileList.Add( new TilePosition( xx, yy, boardIndex ) );
				}
			}
			SendValue( "outTileList", newTileList );
		}
	}
}
