/*
 * Graph node that, on the standard trigger, rolls the battle simulation's random generator against
 * a chance and branches on the result. The chance defaults to the owner ability's metadata
 * ProcChance. A connected chance input overrides it; failing that, the chance property does.
 */
using UnityEngine;

public class KragleNodeRollChance : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}
	
	public KragleNodeRollChance() : base(){ }

	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
		{
			Fx procChance = m_ability.MetaData.ProcChance;
			Fx inChance;
			if (this.TryGetInputValue<Fx>("chance", out inChance))
			{
				procChance = inChance;
			}
			else
			{
				float floatChance;
				if (TryGetFloatProperty("chance", out floatChance))
				{
					procChance = (Fx)floatChance;
				}
			}

			// Roll!
			Fx dieRoll = m_ability.UnitInstance.BattleSimulation.BattleRNG.NextFx();
			// The comparison is strictly less-than, so a roll of 0.25 against a chance of 0.25
			// fails.
			bool didProc = dieRoll < procChance;
			// Outputs are sent in order: roll value, bool, branch trigger, then the standard out
			// trigger. Nodes listening to the triggers therefore receive the values before either
			// trigger.
			SendValue( "outFxValue", dieRoll );
			SendValue( "outBoolProc", didProc );
			if (didProc)
			{
				SendValue( "outTriggerTrue", StandardTriggerValue );
			}
			else
			{
				SendValue( "outTriggerFalse", StandardTriggerValue );
			}
			SendValue( StandardOutTrigger, StandardTriggerValue );
		}
	}
}
