/*
 * Visual task that plays a wide axe slash effect from the caster toward the target and ends when
 * the effect finishes. The effect's hit event reveals the captured damage, so the damage display
 * lines up with the moment of impact rather than with the start of the task.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VisualTaskAbilitySweepAttack : VisualTaskAbilityBase
{
	private uint m_casterUnitId;
	private uint m_targetUnitId;
	public VisualTaskAbilitySweepAttack( uint taskId, uint casterUnitId, uint targetUnitId, List<uint> splashedUnitIds )
		: base( taskId )
	{
		m_casterUnitId = casterUnitId ;
		m_targetUnitId = targetUnitId ;
		m_profiledUnitId = casterUnitId;
	}

	protected override IEnumerator MainAbilityTask()
	{
		Dictionary<string, object> attackerParams = new Dictionary<string, object>();
		attackerParams.Add( "host", m_casterUnitId );
		attackerParams.Add( "target", m_targetUnitId );

		AxeSlashWideEffect axeEffect = m_simulationMaster.EffectFactory.CreateNewEffect<AxeSlashWideEffect>( "AxeSlashWideEffect" );
		// The wait is built from the effect before its data is loaded and the handler attached.
		// The coroutine resumes only once the effect is done, and MarkDone then ends the task.
		TimingFunctionBase waitForAxe = TimingFunctions.WaitForEffect( axeEffect );
		axeEffect.LoadFromData( attackerParams );
		axeEffect.OnEffectEvent += this.OnEffectEvent;
		
		yield return waitForAxe;
		
		MarkDone();
	}

	private void OnEffectEvent( string eventName )
	{
		if (eventName == "hit")
		{
			ShowAllCapturedDamage( true );
		}
	}
}
