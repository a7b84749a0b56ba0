using System.Collections.Generic;
using UnityEngine;

public class SlickMove {

	/// <summary>
	/// Cost counts steps from the start tile, and -1 marks a tile the search has not reached yet.
	/// </summary>
	private class TileNode {
		public Vector2i Tile;
		public TileNode Prev;
		public TileNode Next;
		public int Cost;
		public bool Preferred;
	}

	/// <summary>
	/// Assuming [startTile] is the unit's current position, [movementPath] contains all enemy tiles on the way
	/// </summary>
	/// <param name="movementPath">The tile path to [endTile] and including [endTile], exclude [startTile]</param>
	/// <param name="flying">If true and the last tile is empty, returns the base move cost only</param>
	/// <param name="valid">Invalid paths should have cost display hidden</param>
	/// <returns></returns>
	public static float CalculateMoveCost(BattleBoard board, List<Vector2i> movementPath, bool flying, out bool valid) {
		valid = true;

		// An empty path costs nothing and stays valid.
		if (movementPath.Count == 0) {
			return 0f;
		}

		// when kick-flying and last tile is empty, pay base cost
		bool flyKick = false;
		if (flying && movementPath.Count > 0 && board.GetUnitIdOnTile(movementPath[movementPath.Count-1]) == 0) {
			flyKick = true;
		}

		Fx cost = (Fx)0;
		if (!flyKick) {
			// iterate on all occupied tiles, skip start tile
			for (int i = 1; i < movementPath.Count; i++) {
				UnitInstance unit = board.BattleSimulation.GetUnit(board.GetUnitIdOnTile(movementPath[i]));
				if (unit != null) {
					cost += unit.StatsCard.MoveCostFinal;
					// The path is marked invalid if any occupant cannot move, but that occupant's
					// cost is still added.
					if (!unit.CanMove) {
						valid = false;
					}
				}
			}
		}

		// we always pay base cost
		// fly kick: pay to kick non-leader units out of the way AND pay for landing space
		// non-fly kick: pay for non-leader unit spaces AND pay for dest space
		UnitInstance unitToMove = board.BattleSimulation.GetUnit(board.GetUnitIdOnTile(movementPath[0]));
		// The mover is read from the first path tile, which the occupant loop above skipped; if
		// that tile is empty, only occupant costs are returned.
		if (unitToMove != null) {
			if (flyKick) {
				cost = unitToMove.StatsCard.MoveCostFinal;
			} else {
				// Example: three tiles, one occupant costing 2 at index 1, mover costing 1: 2 +
				// (3-1)*1 = 4.
				cost += (Fx)(movementPath.Count-1) * unitToMove.StatsCard.MoveCostFinal; // we pay once for empty space, and one for each unit kick
			}
		}

		return (float)cost;
	}

	/// <summary>
	/// Adjust the move history so it ends at the end tile
	/// Assumes unit is moving from startTile to endTile over enemy units in the movement path
	/// based on movement history
	/// If a contiguous route cannot be found, the path is recalculated
	/// startTile and EndTile are already paid for, not reflected in this path
	/// </summary>
	public static void AdjustPathHistory(BattleBoard board, Vector2i startTile, Vector2i endTile, List<Vector2i> pathHistory) {
		// Finding endTile already in the history is a backtrack: entries after it are dropped and
		// endTile itself is kept.
		int indx = pathHistory.IndexOf(endTile);
		// it's a back track, remove all extra history
		if (indx >= 0) {
			for (int i = pathHistory.Count - 1; i > indx; i--) {
				pathHistory.RemoveAt(i);
			}
		} else {	// it's a new history, try and find a logical path from start to end
			// The current history is passed as priorities, so the new route reuses earlier steps
			// where it can.
			List<Vector2i> path = FindPath(board, startTile, endTile, pathHistory);
			if (path.Count > 0 && path[0] == startTile && path[path.Count-1] == endTile) {
				pathHistory.Clear();
				// exclude front-most pathing history, which should be startTile
				for (int i = 1; i < path.Count; i++) {
					pathHistory.Add(path[i]);
				}
			} else {
				// On failure the history is left unchanged.
				Debug.LogError("Something weird happened, error in pathing");
			}
		}
	}

	/// <summary>
	/// Returns the direct path, or the path to destination, preferring the given path in order
	/// Path is sorted in order from start to end, path is the sorted list of tiles to travel
	/// </summary>
	public static List<Vector2i> FindPath(BattleBoard board, Vector2i startTile, Vector2i endTile, List<Vector2i> priorities) {
		// Returns null when either tile is out of bounds; otherwise an empty list means no route.
		List<Vector2i> openNeighbors = null;
		
		if (!board.IsWithinBounds(startTile) || !board.IsWithinBounds(endTile)) {
			Debug.LogError("Invalid start/end " + startTile + " " + endTile);
		} else {
			openNeighbors = findPathHelper(board, startTile, endTile, priorities);
		}
	    return openNeighbors;	
	}
	
	private static List<Vector2i> findPathHelper(BattleBoard board, Vector2i startTile, Vector2i endTile, List<Vector2i> priorities) {
		// The grid is at most 3x3 from the origin and indexed [y, x], so start, end and every
		// neighbour must fall inside it.
		Vector2i searchRadius = new Vector2i(Mathf.Min((int)board.Width, 3), Mathf.Min((int)board.Height, 3));
		
	    TileNode[,] tiles = new TileNode[searchRadius.y, searchRadius.x];
		for (int y = 0; y < searchRadius.y; y++) {
			for (int x = 0; x < searchRadius.x; x++) {
				TileNode tnode = new TileNode();
				tnode.Tile = new Vector2i(x, y);
				tnode.Cost = -1;
				tnode.Prev = null;
				tnode.Next = null;
				tnode.Preferred = false;
				tiles[y,x] = tnode;
			}
		}
	  	
	    TileNode start = tiles[startTile.y, startTile.x];
	    TileNode end = tiles[endTile.y, endTile.x];
	    
	    // Breadth-first search: every step costs 1, so the first time end is dequeued its cost is
	    // the fewest steps.
	    LinkedList<TileNode> q = new LinkedList<TileNode>();
	    start.Cost = 0;
	    start.Preferred = true;
	    q.AddLast(start);
	    
	    List<TileNode> neighborsToAdd = new List<TileNode>();
	    while (q.Count > 0) {
	        TileNode tnode = q.First.Value;
	        q.RemoveFirst();
	        
	        if (tnode == end) {
	            break;	
	        }
	        
	        List<Vector2i> openNeighbors = board.FindValidNeighbors(tnode.Tile);
	        
	        // two phase add
	        // first phase, collect all neighbors that are "valid" before adding to search queue
	        neighborsToAdd.Clear();
            foreach (Vector2i candidate in openNeighbors) {
	            TileNode candidateTile = tiles[candidate.y, candidate.x];
	            
	            if (candidateTile.Cost < 0 || candidateTile.Cost > tnode.Cost + 1) {
	                candidateTile.Cost = tnode.Cost + 1;
	                candidateTile.Prev = tnode;
	                
	                // if a candidate cell is set to be preferred, insert into the first the to-add list
	                // second phase will be to add preferred cells first
	                if (priorities.Contains(candidateTile.Tile)) {
	                    // Inserting at index 0 reverses preferred tiles among themselves:
	                    // preferred A then B are queued as B, A.
	                    neighborsToAdd.Insert(0, candidateTile);
	                } else {
	                    neighborsToAdd.Add(candidateTile);
	                }
	            }
	        }
	        // second phase, add all cells, with preferred being added first
	        for (int i = 0; i < neighborsToAdd.Count; i++) {
	            // This is a linear scan of the queue; it keeps a tile from being queued twice when
	            // its cost drops again.
	            if (!q.Contains(neighborsToAdd[i])) {
	                q.AddLast(neighborsToAdd[i]);
	            }
	        }
	    }
	    
	    List<Vector2i> path = new List<Vector2i>();
	    // will be null if we cannot reach tile
	    if (end.Prev != null) {
	        for (		TileNode curr = end; 
	        			curr != null; 
	        			curr = curr.Prev) {
	            // Walking Prev back from end and inserting at the front yields start-to-end order.
	            path.Insert(0, curr.Tile);
	        }
	        // sanity check, path should include the start tile
	        // this is programmer error
	        if (path[0] != start.Tile) {
	            Debug.LogError("Error in pathing!");
	        }
	    }
	    
	    return path;
	}
}
