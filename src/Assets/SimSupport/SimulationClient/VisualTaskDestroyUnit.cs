/*
 * Plays a unit's death after a delay. Update counts RemainingDelay down, then starts a destroyed
 * effect and the card's death. The task stops blocking when the death is almost finished, so the
 * queue can move on. It ends when the death finishes or the card is destroyed, and both paths
 * remove the card from the board. If there is no card, the id is removed from the board and the
 * task ends at once.
 */
using UnityEngine;

public class VisualTaskDestroyUnit : AbstractVisualTask
{
	public const float InitialDelay = 0.5f;
	public const float StaggerDelay = 0.15f;

	uint m_unitId;
	bool m_forceFlee;
	
	float m_remainingDelay;
	
	bool m_started;
	
	
	public VisualTaskDestroyUnit(uint unitId, bool forceFlee)
		: base()
	{
		m_unitId = unitId;
		m_forceFlee = forceFlee;
		m_remainingDelay = 0.0f;
		m_started = false;
	}

	public float RemainingDelay
	{
		get { return m_remainingDelay; }
		set { m_remainingDelay = value; }
	}

	public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		if(otherVisualTask is VisualTaskDestroyUnit)
		{
			// Another destroy task may run alongside if both share a positive grouping id, or if
			// this one has stopped blocking.
			return (((m_groupingId > 0) && (m_groupingId == otherVisualTask.GroupingId)) || (!m_blocking));
		}
		return true;
	}
	
	private void DoStart()
	{
		UnitCard unitToDestroy = this.SimulationMaster.GameBoard.GetUnitCard(m_unitId);
		if(unitToDestroy != null)
		{
			SpecialEffectBase deathEffect = m_simulationMaster.EffectFactory.CreateNewEffect<SpecialEffectBase>("Destroyed");
			deathEffect.transform.parent = m_simulationMaster.GameBoard.transform;
			// The effect sits at the card's board position with z set to -0.4.
			deathEffect.transform.localPosition = MathUtil.ChangeZ(unitToDestroy.transform.localPosition, -0.4f);
			unitToDestroy.OnDeathFinished += this.DeathAnimDone;
			unitToDestroy.OnDeathAlmostFinished += this.DeathAnimAlmostDone;
			unitToDestroy.OnDestroyed += this.CardDestroyed;
			unitToDestroy.DoDestroy(m_forceFlee);
		}
		else
		{
			// The card is already gone, so the id is only cleared from the board and the task ends
			// without any animation.
			m_simulationMaster.GameBoard.DestroyUnitCard(m_unitId);
			this.MarkDone();
		}
	}
	
	public override void Update()
	{
		if(!m_started)
		{
			// The delay starts at zero unless a caller sets RemainingDelay, so by default the
			// death begins on the first Update.
			m_remainingDelay -= Time.deltaTime;
			if(m_remainingDelay <= 0.0f)
			{
				m_started = true;
				DoStart();
			}
		}
	}
	
	private void DeathAnimAlmostDone(UnitCard unitCard)
	{
		m_simulationMaster.TutorialManager.OnTutorialEvent("eventUnitDied", m_unitId);
		// Only this handler unsubscribes here; the other two are still needed to end the task.
		unitCard.OnDeathAlmostFinished -= this.DeathAnimAlmostDone;
		
		m_simulationMaster.SetBriefPauseTime(0.7f);
		// Dropping the block and re-checking the queue lets waiting tasks start before the death
		// animation is over.
		m_blocking = false;
		m_simulationMaster.CheckVisualTaskQueue();
	}
	
	private void DeathAnimDone(UnitCard unitCard)
	{
		// Whichever of the finish and destroyed callbacks comes first removes all three handlers,
		// so the other can't run a second time.
		unitCard.OnDeathFinished -= this.DeathAnimDone;
		unitCard.OnDeathAlmostFinished -= this.DeathAnimAlmostDone;
		unitCard.OnDestroyed -= this.CardDestroyed;
		m_simulationMaster.GameBoard.DestroyUnitCard(m_unitId);
		this.MarkDone();
	}
	
	private void CardDestroyed(UnitCard unitCard)
	{
		unitCard.OnDeathFinished -= this.DeathAnimDone;
		unitCard.OnDeathAlmostFinished -= this.DeathAnimAlmostDone;
		unitCard.OnDestroyed -= this.CardDestroyed;
		m_simulationMaster.GameBoard.DestroyUnitCard(m_unitId);
		this.MarkDone();
	}
}
