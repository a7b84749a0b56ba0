/*
 * Graph node that, on the standard trigger, deals ability damage from the owner ability's unit to
 * a target unit and reports the amount the damage call returns. Damage defaults to the metadata
 * DpsRatio times the unit's final DPS, unless an inFxDamage input overrides it.
 */
using UnityEngine;

public class KragleNodeSendDamage : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}

	public KragleNodeSendDamage() : base(){ }
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
		{
			Fx damageToDeal = m_ability.MetaData.DpsRatio * m_ability.UnitInstance.StatsCard.DPSFinal;
			uint inUnitId = 0;
			Fx inFxDamage;
			if (this.TryGetInputValue<Fx>( "inFxDamage", out inFxDamage ))
			{
				damageToDeal = inFxDamage;
			}
			// Stays 0 when there is no target input or the id matches no unit. In both cases
			// outFxDamageDealt and the out trigger are still sent.
			Fx wasDamageActuallyDealt = 0;
			if (this.TryGetInputValue<uint>( "inUnitTarget", out inUnitId ))
			{
				UnitInstance unitTarget = m_ability.UnitInstance.BattleSimulation.GetUnit( inUnitId );
				if (unitTarget != null)
				{
					// Damage is converted to uint and typed by the caster's final unit type. It is
					// sent as ability-sourced with streak scaling on, no attribution string and
					// attribution -1.
					wasDamageActuallyDealt = (Fx)m_ability.SendDamageToEnemy( (uint)damageToDeal, m_ability.UnitInstance.UnitTypeFinal, DamageSource.Ability, unitTarget, true, null, -1 );
				}
			}

			SendValue( "outFxDamageDealt", wasDamageActuallyDealt );
			SendValue( StandardOutTrigger, StandardTriggerValue );
		}
	}
}
