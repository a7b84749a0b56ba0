/*
 * Graph node that reports on outBoolValue whether a unit holds an ability with a given id. The
 * unit id and ability id are kept in fields as they arrive, so an update on either socket
 * re-checks using the last known value of the other. The ability id can also be seeded from the
 * node's property when the node is enabled.
 */
using UnityEngine;
using System;

public class KragleNodeHasAbility : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}
	
	private uint m_unitId;
	private string m_abilityId;
	
	public KragleNodeHasAbility() : base(){ }
	
	public override void OnEnable()
	{
		base.OnEnable();
		// Seeds the ability id from the property, so an update on inUnit alone is enough to
		// produce a result.
		TryGetStringProperty( "ability", out m_abilityId );
	}
	
	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		bool shouldReevaluate = false;
		
		uint inUnitId = 0;
		if (socket.Name == "inUnit" && this.TryGetInputValue<uint>( "inUnit", out inUnitId ))
		{
			m_unitId = inUnitId;
			shouldReevaluate = true;
		}
		
		string abilityId = null;
		if (socket.Name == "ability" && this.TryGetInputValue<string>( "ability", out abilityId ))
		{
			m_abilityId = abilityId;
			shouldReevaluate = true;
		}
		
		if (shouldReevaluate)
		{
			bool unitHasAbility = false;
			UnitInstance unit = m_ability.UnitInstance.BattleSimulation.GetUnit(m_unitId);
			// A missing unit or an empty ability id still sends false rather than skipping the
			// output. Before any unit arrives, m_unitId is 0.
			if (unit != null && !String.IsNullOrEmpty(m_abilityId))
			{
				unitHasAbility = unit.GetAbility<AbilityBase>( m_abilityId, 0u, 0u ) != null;
			}
			
			SendValue( "outBoolValue", unitHasAbility );
		}
	}
}
