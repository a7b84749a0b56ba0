/*
 * Graph node that, on the standard trigger, finds which units stand on given tiles. A single
 * inTile input yields one unit id on outUnit. An inTileList input yields one id per tile on
 * outUnitList, in tile order. Both run when both inputs are connected, and the out trigger fires
 * afterwards either way.
 */
using UnityEngine;
using System.Collections.Generic;

public class KragleNodeUnitsOnTiles : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}

	public KragleNodeUnitsOnTiles() : base(){ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
		{
			TilePosition inTile;
			List<TilePosition> inTileList;
			if (this.TryGetInputValue<TilePosition>( "inTile", out inTile ))
			{
				BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard( inTile.boardIndex );
				UnitInstance unitOnTile = m_ability.UnitInstance.BattleSimulation.GetUnit( board.GetUnitIdOnTile( inTile.Position ) );
				// Unit id 0 stands for no unit found on the tile.
				uint outUnit = unitOnTile == null ? 0 : unitOnTile.Id;
				SendValue( "outUnit", outUnit );
			}
			if (this.TryGetInputValue<List<TilePosition>>( "inTileList", out inTileList ))
			{
				List<uint> outUnitList = new List<uint>();
				for (int tileIndex = 0; tileIndex < inTileList.Count; tileIndex++)
				{
					// Each tile's board is looked up separately, so one list may mix tiles from
					// different boards.
					BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard( inTileList[tileIndex].boardIndex  );
					UnitInstance unitOnTile = m_ability.UnitInstance.BattleSimulation.GetUnit( board.GetUnitIdOnTile( inTileList[tileIndex].Position ) );
					// Empty tiles still add 0, which keeps the output list aligned with the input
					// list. For example, three tiles with a unit only on the second give [0, id,
					// 0].
					uint outUnit = unitOnTile == null ? 0 : unitOnTile.Id;
					outUnitList.Add( outUnit );
				}
				SendValue( "outUnitList", outUnitList );
			}
			
			SendValue( StandardOutTrigger, StandardTriggerValue );
		}
	}
}
