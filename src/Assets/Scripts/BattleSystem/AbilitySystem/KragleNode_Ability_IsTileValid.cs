/*
 * Graph node that, when a tile position arrives on inTile, sends on outBoolValue whether that
 * tile's board exists and contains the position.
 */
using UnityEngine;

public class KragleNodeIsTileValid : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}

	public KragleNodeIsTileValid() : base(){ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == "inTile" && socket.Value is TilePosition)
		{
			TilePosition tilePosition = (TilePosition)socket.Value;
			BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard( tilePosition.boardIndex );
			// The null check short-circuits, so a tile naming an unknown board reports false
			// without calling IsWithinBounds.
			bool isValid = board != null && board.IsWithinBounds( tilePosition.Position );
			SendValue( "outBoolValue", isValid );
		}
	}
}
