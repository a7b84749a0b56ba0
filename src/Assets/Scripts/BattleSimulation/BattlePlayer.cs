/*
 * Holds one player's synced counters (hit streak, action points, super points) and a flag for the
 * real player, plus simple AI that issues at most one command per call. CheckAI acts only while
 * the simulation's top task is a real-time phase. It walks the board's units in order, and for
 * each unit it tries a charged ability, then an attack on a valid target, then a short sideways
 * move toward a column with an enemy. It returns as soon as one command is issued.
 * BattleSimulation must be assigned before CheckAI, which dereferences it.
 */
using System.Collections.Generic;
using UnityEngine;

// A BattlePlayer represents the data that is synced in the simulation via actions for each player.
// There are 2 BattlePlayers instantiated, but only one is 'real' - the specific one that corresponds to the current
// player's inputs.
public class BattlePlayer {

	// Instance Variables

	private uint m_playerIndex;
	private uint m_hitStreak;
	private Fx m_actionPoints;
	private Fx m_superPoints;
	private bool m_isRealPlayer;

	private BattleSimulation m_battleSimulation;

	// Constructor
	public BattlePlayer() {
		m_playerIndex = 0;
		m_hitStreak = 0;
		// Action points start at BattleConstants.InitialCharges, while super points start at zero.
		m_actionPoints = BattleConstants.InitialCharges;
		m_superPoints = (Fx)0;
		m_isRealPlayer = false;
		m_battleSimulation = null;
	}

	// Player Index
	public uint PlayerIndex {
		get { return m_playerIndex; }
		set { m_playerIndex = value; }
	}

	// Hit Streak
	public uint HitStreak {
		get { return m_hitStreak; }
		set { m_hitStreak = value; }
	}

	// Action Points
	public Fx ActionPoints {
		get { return m_actionPoints; }
		set { m_actionPoints = value; }
	}

	// Super Points
	public Fx SuperPoints {
		get { return m_superPoints; }
		set { m_superPoints = value; }
	}

	// Is Real Player
	public bool IsRealPlayer {
		get { return m_isRealPlayer; }
		set { m_isRealPlayer = value; }
	}

	// Battle Simulation
	public BattleSimulation BattleSimulation {
		get { return m_battleSimulation; }
		set { m_battleSimulation = value; }
	}

	// AI
	public bool CheckAI(uint boardIndex) {
		// Commands are issued through the real-time phase's DoUnitAttack and DoUnitMoveAlongPath,
		// so no other top task allows AI action.
		BattleTaskPhaseRealTime topTaskAsRealTimePhase = m_battleSimulation.TopTask as BattleTaskPhaseRealTime;
		if (topTaskAsRealTimePhase == null) {
			return false;
		}
		BattleBoard playerBoard = m_battleSimulation.GetBoard(boardIndex);
		List<uint> allUnits = playerBoard.Units;
		for (int i = 0; i < allUnits.Count; ++i) {
			UnitInstance curUnit = m_battleSimulation.GetUnit(allUnits[i]);
			List<AbilityBase> abilities = curUnit.ActiveAbilities;
			for (int j = 0; j < abilities.Count; j++) {
				AbilityBase curAbility = abilities[j];
				// The first ability that is charged, activatable and castable by an idle unit is
				// started, and the call ends there.
				if (curAbility.IsChargeReady &&
					curAbility.CanActivateAbility() &&
					(curUnit.CanAbility && !curUnit.IsCastingAbility)) {
					curUnit.StartCastingActiveAbility(curAbility.AbilityInstanceId);
					return true;
				}
			}
			// If we can't do anything else, then let's try to attack.
			if (curUnit.CanAttack && curUnit.AttackReady) {
				if (curUnit.HasValidAttackTarget()) {
					UnitInstance attackTarget = curUnit.FindAttackTarget(m_battleSimulation.GetOpposingBoard(boardIndex));
					topTaskAsRealTimePhase.DoUnitAttack(curUnit.Id, attackTarget.Id);
					return true;
				} else if (curUnit.CanMove) {
					BattleBoard opposingBoard = m_battleSimulation.GetOpposingBoard(boardIndex);
					List<UnitInstance> enemyUnits = m_battleSimulation.ScriptHelpers.GetUnitsOnBoard(opposingBoard);

					bool foundTarget = false;
					int moveTargetCol = -1;
					int moveStartCol = curUnit.Position.x;
					// Checks the columns at distance 1 on both sides, then distance 2, and stops
					// at the first distance with an enemy. For example, a unit at x=3 with enemies
					// only in column 1 finds nothing in columns 2 and 4, then targets column 1.
					for (int xDelta = 1; xDelta < 3 && !foundTarget; xDelta++) {
						int neg = moveStartCol - xDelta;
						int pos = moveStartCol + xDelta;

						bool negHasEnemy = false;
						bool posHasEnemy = false;

						List<UnitInstance> enemiesNeg = m_battleSimulation.ScriptHelpers.FilterUnitsInSameCol(enemyUnits, neg);
						List<UnitInstance> enemiesPos = m_battleSimulation.ScriptHelpers.FilterUnitsInSameCol(enemyUnits, pos);
						negHasEnemy = enemiesNeg.Count > 0;
						posHasEnemy = enemiesPos.Count > 0;

						if (negHasEnemy && posHasEnemy) {
							// When both sides hold enemies, bit 3 of the RNG seed picks the side
							// without drawing a random number, so the result is fixed for a given
							// seed.
							moveTargetCol = (m_battleSimulation.BattleRNG.Seed & 8) == 0 ? neg : pos;
						} else {
							moveTargetCol = negHasEnemy ? neg : posHasEnemy ? pos : moveTargetCol;
						}

						foundTarget = negHasEnemy || posHasEnemy;
					}
					if (foundTarget) {
						List<Vector2i> moveEvents = new List<Vector2i>();
						int xDir = MathUtil.Sign(moveTargetCol - moveStartCol);
						// The path runs from the unit's own tile up to the target and then appends
						// the target. From x=3 to column 1 this gives (3,y), (2,y), (1,y).
						for (int x = curUnit.Position.x; x != moveTargetCol; x += xDir) {
							moveEvents.Add(new Vector2i(x, curUnit.Position.y));
						}
						moveEvents.Add(new Vector2i(moveTargetCol, curUnit.Position.y));

						// Make sure we can actually move down the path.
						bool validPath = true;
						// Any tile holding a unit that cannot move blocks the path. The unit's own
						// tile passes because CanMove was already checked.
						foreach (Vector2i v in moveEvents) {
							UnitInstance unitOnTile = m_battleSimulation.GetUnit(curUnit.Board.GetUnitIdOnTile(v));
							if (unitOnTile != null && !unitOnTile.CanMove) {
								validPath = false;
								break;
							}
						}

						if (validPath) {
							topTaskAsRealTimePhase.DoUnitMoveAlongPath(curUnit.Id, moveEvents);
							return true;
						}
					}
				}
			}
		}
		// No unit on the board could cast, attack or move.
		return false;
	}

	// Get Sync Hash
	public SyncHash GetSyncHash() {
		// Every field, including the real-player flag, is added, so a difference in any of them
		// changes the hash.
		SyncHash syncHash = new SyncHash(0);
		syncHash += m_playerIndex;
		syncHash += m_hitStreak;
		syncHash += m_actionPoints;
		syncHash += m_superPoints;
		syncHash += m_isRealPlayer;
		return syncHash;
	}
}
