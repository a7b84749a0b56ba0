/*
 * Graph node that, when a unit id arrives on inUnit, looks the unit up and sends six facts about
 * it: whether it exists, whether it is alive, its tile, armor, barrier and board index. Every
 * output is sent even for an unknown id, so downstream nodes always receive a full set.
 */
using UnityEngine;

public class KragleNodeUnitInfo : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}

	public KragleNodeUnitInfo() : base(){ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		uint inUnitId = 0;
		if (socket.Name == "inUnit" && this.TryGetInputValue<uint>( "inUnit", out inUnitId ))
		{
			bool unitExists = false;
			bool unitIsAlive = false;
			// These defaults are what an unknown id reports: not alive, tile (0,0) on board 0,
			// zero armor and barrier, and board 0. outBoolExists is what tells them apart from a
			// real unit standing there.
			TilePosition unitTile = new TilePosition(0, 0, 0);
			Fx inUnitArmorAmount = 0;
			Fx inUnitBarrierAmount = 0;
			int inUnitBoardIndex = 0;
			
			UnitInstance unit = m_ability.UnitInstance.BattleSimulation.GetUnit( inUnitId );
			if (unit != null)
			{
				unitExists = true;
				unitIsAlive = unit.IsAlive;
				unitTile = unit.TilePosition;
				inUnitArmorAmount = (Fx)unit.StatsCard.ArmorAmount;
				inUnitBarrierAmount = (Fx)unit.StatsCard.BarrierAmount;
				inUnitBoardIndex = (int)unit.Board.BoardIndex;
			}

			SendValue( "outBoolExists", unitExists );
			SendValue( "outBoolAlive", unitIsAlive );
			SendValue( "outTilePosition", unitTile );
			SendValue( "outFxArmor", inUnitArmorAmount );
			SendValue( "outFxBarrier", inUnitBarrierAmount );
			SendValue( "outIntBoard", inUnitBoardIndex );
		}
	}
}
