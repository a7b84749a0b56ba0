/// <summary>
/// A damage-absorbing pool attached to a unit. AddShieldStrength raises the current value toward
/// MaxShieldValue. AbsorbDamage drains the pool and returns the damage left over, and removes this
/// ability from its unit when the pool empties if RemoveOnDepletion is set. ShieldLifetime is only
/// stored and exposed by this class, and Tick does nothing.
/// </summary>
public class AbilityShieldBase : AbilityBase
{
	protected uint m_currentShieldValue;
	protected uint m_maxShieldValue;
	protected bool m_removeOnDepletion;
	
	protected Fx m_shieldLifetime;

	public AbilityShieldBase() : base()
	{
		m_currentShieldValue = 0;
		// The cap starts at 2000000000 until a caller sets MaxShieldValue.
		m_maxShieldValue = 2000000000;
		m_removeOnDepletion = true;
		m_shieldLifetime = 2000000000;
	}
	
	
	public uint CurrentShieldValue
	{
		set { m_currentShieldValue = value; }
		get { return m_currentShieldValue; }
	}
	
	
	public uint MaxShieldValue
	{
		set { m_maxShieldValue = value; }
		get { return m_maxShieldValue; }
	}
	
	
	public bool RemoveOnDepletion
	{
		set { m_removeOnDepletion = value; }
		get { return m_removeOnDepletion; }
	}
	
	
	public Fx ShieldLifetime
	{
		set { m_shieldLifetime = value; }
		get { return m_shieldLifetime; }
	}
	
	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}


	public override void UpdateStats(UnitStatsCard statsCard)
	{
		base.UpdateStats(statsCard);
	}


	public override void Tick(Fx deltaTimeInSeconds)
	{
	}

	
	public void AddShieldStrength(uint shieldAmount)
	{
		if (m_currentShieldValue < m_maxShieldValue)
		{
			// Moves toward the cap without passing it; e.g. 80 current, 100 max and 50 added gives
			// 100. Stats are then refreshed so the unit reflects the new value.
			m_currentShieldValue = MathUtil.MoveTowards(m_currentShieldValue, m_maxShieldValue, shieldAmount);
			m_unitInstance.RefreshStats();
		}
	}


	public void RemoveShield()
	{
		m_unitInstance.RemoveAbility(this);
	}
	
	
	public override uint AbsorbDamage(uint damage, ref DamagePacket originalDamagePacket)
	{
		uint shieldPreRoll = m_currentShieldValue;
		// e.g. a shield of 30 against 50 damage drops to 0 and lets 20 through, while against 10
		// damage it drops to 20 and lets 0 through.
		uint shieldPostRoll = MathUtil.MoveTowards(m_currentShieldValue, 0, damage);
		uint shieldDelta = shieldPreRoll - shieldPostRoll;
		
		uint damageOutgoing = damage - shieldDelta;
	
		m_currentShieldValue = shieldPostRoll;
		
		// Since the value is unsigned, this only holds when the shield is exactly zero.
		if (m_currentShieldValue <= 0 && m_removeOnDepletion == true)
		{
			RemoveShield();
		}
		
		return damageOutgoing;
	}
}
