/*
 * Runs one attack as a minigame. Start finds the attacker and defender, fills a score array of
 * NumAttacks entries with Miss, and launches the attacker's minigame style with this task as
 * listener. Each scored hit is stored and sent to the simulation as a score command. The damage
 * and health events that belong to this task are passed on to the minigame as clones. Damage
 * number tasks that start for the defender get direction, crit and type from the stored scores. If
 * the minigame can't be launched, every attack is scored Good and the task ends at once.
 */
using System;
using UnityEngine;

public class VisualTaskAttackUnit : AbstractVisualTask, MiniGameListener
{
	uint m_taskId;
	uint m_attackerId;
	uint m_defenderId;
	SkirmishParameters m_skirmishParameters;
	int m_completedScores;
	int m_hitStreakTier;
	/// <summary>
	/// One score per attack, in order; sized in Start and null before then.
	/// </summary>
	TimingScore[] m_scores;
	
	/// <summary>
	/// Counts the damage number tasks set up so far, so the nth number uses the nth attack's score.
	/// </summary>
	int m_numDamageNumbers;
	
	BaseMinigame m_minigame;
	
	public VisualTaskAttackUnit(uint taskId, uint attackerId, uint defenderId, SkirmishParameters skirmishParameters)
		: base()
	{
		m_taskId = taskId;
		m_attackerId = attackerId;
		m_defenderId = defenderId;
		m_skirmishParameters = skirmishParameters;
		m_completedScores = 0;
		
		m_profiledUnitId = attackerId;
		m_attackFade = true;
		
		m_hitStreakTier = -1;
		m_scores = null;
		
		m_numDamageNumbers = 0;
		m_minigame = null;
	}
	
	public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		// Extremely special case: during attacks, still allow anims to happen...
		return (typeof(VisualTaskDamageNumber).IsAssignableFrom(otherVisualTask.GetType()) || typeof(VisualTaskTutorialDialog).IsAssignableFrom(otherVisualTask.GetType()));
	}
	
	public override void AnotherTaskStarted(AbstractVisualTask otherTask)
	{
		VisualTaskDamageNumber asDamageTask = otherTask as VisualTaskDamageNumber;
		if(asDamageTask != null)
		{
			UnitInstance defender = m_simulationMaster.BattleSimulation.GetUnit(m_defenderId);
			// Only positive damage on the defender is set up, at most one number per attack slot.
			if(asDamageTask != null && asDamageTask.TargetUnitId == m_defenderId &&
				defender != null && asDamageTask.Damage > 0 && m_numDamageNumbers < m_scores.Length)
			{
				// Crits show only on non-player defenders whose matching score was Perfect.
				bool showCrit = defender.IsPlayerUnit ? false : (m_scores[m_numDamageNumbers] == TimingScore.Perfect);
				int displayOffset = m_numDamageNumbers;
				Vector3 direction = new Vector3(0f, 0f, 0f);
				if(defender.IsPlayerUnit)
				{
					// first is just based on what the defenders position is, not based on how many attacks we've done:
					direction = new Vector3(0f, -1f, 0f);
				}
				else
				{
					direction = new Vector3(0f, 1f, 0f);
					// Every enemy number except the last one alternates sideways. With 3 attacks,
					// offsets 0 and 1 get x of -1 and 1, and offset 2 goes straight up.
					if(displayOffset < (m_skirmishParameters.NumAttacks - 1))
						direction.x = ((displayOffset % 2) == 0) ? -1 : 1;
				}

				asDamageTask.SetAttackParams(direction, showCrit, 
					m_hitStreakTier, m_skirmishParameters.TypeEffectiveness, m_skirmishParameters.DamageType);
				++m_numDamageNumbers;
			}
		}
	}
	
	public override bool HandleBattleEvent(BattleEvent battleEvent)
	{
		// Matching damage and health events are consumed even when there is no minigame; unrelated
		// events return false without asking the base class.
		if(battleEvent.ParentTaskId == m_taskId)
		{
			if(battleEvent.EventType == BattleEvent.Type.UnitTookDamage)
			{
				if(battleEvent.UnitTookDamage_UnitId != m_defenderId)
				{
					Debug.LogWarning("Somehow a unit other than the defender took damage during an attack!");
				}
				if(m_minigame != null)
				{
					m_minigame.OnVisualDamageEvent(battleEvent.Clone());
				}
				return true;
			}
			else if(battleEvent.EventType == BattleEvent.Type.UnitHealthChanged)
			{
				if(battleEvent.UnitHealthChanged_UnitId != m_defenderId)
				{
					Debug.LogWarning("Somehow a unit other than the defender had health changed during an attack!");
				}
				if(m_minigame != null)
				{
					m_minigame.OnVisualHealthEvent(battleEvent.Clone());
				}
				return true;
			}
		}
		return false;
	}
	
	public override void Start()
	{
		UnitInstance attacker = m_simulationMaster.BattleSimulation.GetUnit(m_attackerId);
		UnitInstance defender = m_simulationMaster.BattleSimulation.GetUnit(m_defenderId);
		
		bool miniGameExpected = false;
		if(attacker != null && defender != null)
		{
			UnitCard attackerCard = m_simulationMaster.GameBoard.GetUnitCard(attacker.Id);
			UnitCard defenderCard = m_simulationMaster.GameBoard.GetUnitCard(defender.Id);

			// The streak tier is read once from the owner's hit streak here and applies to every
			// damage number of this attack.
			m_hitStreakTier = BattleConstants.CalculateTierForHitStreak(attacker.Owner.HitStreak);
			m_scores = new TimingScore[m_skirmishParameters.NumAttacks];
			for(int i = 0; i < m_scores.Length; ++i)
				m_scores[i] = TimingScore.Miss;
			
			if(attackerCard != null && defenderCard != null)
			{
				MinigameManager mgm = m_simulationMaster.MinigameManager;
				
				m_minigame = mgm.FindMinigameStyle(attacker.MetaData.MinigameStyle);

				// Stays false if either card is missing or the launch fails, which leads to the
				// fallback below.
				miniGameExpected = mgm.LaunchMinigame(m_minigame, m_skirmishParameters, this);
			}
		}
		
		if(!miniGameExpected)
		{
			// We couldn't find units, but we want this to ALWAYS work for now, so every attack is scored as Good.
			Debug.LogWarning("Attacker and/or defender not found, short-circuiting attack scores");
			// Sends one Good score per attack so the simulation still gets NumAttacks scores.
			for(uint i = 0; i < m_skirmishParameters.NumAttacks; ++i)
			{
				m_simulationMaster.RunCommand(CommandTokenUtil.CreateScoreToken(m_attackerId, TimingScore.Good));
			}
			MarkDone();
		}
	}
	
	public override void Update()
	{
	}
	
	public void OnMinigameStarted(BaseMinigame minigame)
	{
		
	}
	
	public void OnMinigameScored(BaseMinigame minigame, TimingScore score)
	{
		// Scores beyond NumAttacks are neither stored nor sent.
		if(m_completedScores < m_skirmishParameters.NumAttacks)
		{
			m_scores[m_completedScores] = score;
			++m_completedScores;
			m_simulationMaster.RunCommand(CommandTokenUtil.CreateScoreToken(m_attackerId, score));
		}
	}
	
	public void OnMinigameFinished(BaseMinigame minigame)
	{
		m_simulationMaster.SetBriefPauseTime(0.7f);
		m_simulationMaster.BattleUI.SetActionPoints(m_simulationMaster.BattleSimulation.GetPlayer(m_simulationMaster.LocalPlayerIndex).ActionPoints);
		UnitCard unit = m_simulationMaster.GameBoard.GetUnitCard(m_attackerId);
		if(unit != null && unit.IsPlayerUnit)
		{
			m_simulationMaster.MinigamesSeen++;
			// The counter goes up before the checks. A value of 1 or less queues battleMovement, 2
			// and 3 queue nothing, 4 and 5 queue elements, and 6 or more queue both elements and
			// battleAbilities each time.
			if(m_simulationMaster.MinigamesSeen >= 4)
			{
				m_simulationMaster.EnqueueVisualTask(new VisualTaskTutorialPopup("elements"));
				if(m_simulationMaster.MinigamesSeen >= 6)
				{
					m_simulationMaster.EnqueueVisualTask(new VisualTaskTutorialPopup("battleAbilities"));
					
				}
			}
			else if(m_simulationMaster.MinigamesSeen <= 1)
			{
				m_simulationMaster.EnqueueVisualTask(new VisualTaskTutorialPopup("battleMovement"));
			}
		}
		
		MarkDone();
	}
}
