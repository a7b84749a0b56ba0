/*
 * Animates one unit card along a multi-tile path with rounded corners. Start turns the move events
 * into a tile list and sets the card's logical tile to the final tile at once. It then builds one
 * TweenSegment per tile: to the tile centre, then on to the midpoint toward the next tile, bending
 * where the legs meet at a right angle. Update advances by the card move speed and steps past
 * finished segments, playing a step sound and queueing a reverse VisualTaskMoveUnit for any
 * swapped unit. It positions the card within the current segment, and at the end snaps it,
 * requests a pause, sends a tutorial event and marks done.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class VisualTaskMoveUnitAlongPath : AbstractVisualTask
{
	/// <summary>
	/// BendStart and BendEnd are distances along the segment where the curve replaces the corner at
	/// PointB; TotalLength is the distance actually travelled through the segment.
	/// </summary>
	private class TweenSegment
	{
		public Vector3 PointA;
		public Vector3 PointB;
		public Vector3 PointC;
		public float TotalLength;
		
		public float LengthAB;
		public float LengthBC;
		public float BendStart;
		
		public float BendEnd;
		
		public float LengthSkippedByBendOnAB;
		public float LengthSkippedByBendOnBC;
        public bool PlaySound;
	}

	private uint m_unitId;
	private List<UnitMoveEvent> m_path;
	private List<TweenSegment> m_tweenSegments;
	private UnitCard m_mainCard;
	
	private float m_tweenTotalDistance;
	private float m_tweenSegmentDistance;
	private Vector3 m_tweenVelocity;
	private Vector3 m_tweenAcceleration;
	
	private int m_currentSegment;
	
	public VisualTaskMoveUnitAlongPath(uint unitId, List<UnitMoveEvent> path)
	{
		m_unitId = unitId;
		m_path = path;
		
		m_tweenSegments = new List<TweenSegment>();
	}
	
	public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		// Besides whatever the base allows, straight single moves may run alongside, such as the
		// swap moves this task queues.
		return base.CanWorkAlongsideTask(otherVisualTask) || otherVisualTask.GetType().Equals(typeof(VisualTaskMoveUnit));
	}
	
	public override void Start()
	{
		m_mainCard = m_simulationMaster.GameBoard.GetUnitCard(m_unitId);
		uint boardIndex = m_mainCard.TilePosition.boardIndex;
		
		List<Vector2i> path = new List<Vector2i>();
		
		for (int i = 0; i < m_path.Count; i++)
		{
			path.Add(m_path[i].StartTile);
		}
	
		// Set the final location
		path.Add(m_path[m_path.Count - 1].EndTile);
		// The logical tile changes to the final tile at once; the card's visuals catch up over the
		// tween.
		m_mainCard.TilePosition = new TilePosition(m_path[m_path.Count - 1].EndTile, boardIndex);
		
		// Moving points use this z; only the very first start and the very last end sit at z 0.
		float softenZ = -0.2f;
		
		GameBoardVisual gameBoard = m_simulationMaster.GameBoard;
		// Bend size cap: a quarter of the distance between tiles (0,0) and (1,0).
		float softenRow = (gameBoard.GetLocalPositionForTile(boardIndex, new Vector2i(0, 0)) - gameBoard.GetLocalPositionForTile(boardIndex, new Vector2i(1, 0))).magnitude * 0.25f;
		
		Vector3 prevSoft = Vector3.zero;
		for (int i = 0; i < path.Count; i++)
		{
			Vector3 point = gameBoard.GetLocalPositionForTile(boardIndex, path[i]);
			// The next tile's position, or this tile itself on the last step, used for the
			// midpoint below.
			Vector3 nextNormal = i < path.Count - 1 ? gameBoard.GetLocalPositionForTile(boardIndex, path[i + 1]) : point;
			
			Vector3 normalA;
			if (i == 0)
			{
				normalA = MathUtil.ChangeZ(point, 0.0f);
			}
			else
			{
				// Each segment starts where the previous one ended, so consecutive segments join
				// without a gap.
				normalA = prevSoft;
			}
			Vector3 softA = MathUtil.ChangeZ(point, softenZ);
			
			Vector3 normalC;
			Vector3 softC;
			if (i == path.Count - 1)
			{
				normalC = MathUtil.ChangeZ(point, 0.0f);
				softC = normalC;
			}
			else
			{
				// The midpoint between this tile and the next; for example, tiles at x 0 and x 2
				// give x 1.
				softC = MathUtil.ChangeZ((point + nextNormal) * 0.5f, softenZ);
				normalC = softC;
			}
			
			prevSoft = softC;
			
			float lengthAB = (softA - normalA).magnitude;
			float lengthBC = (softC - softA).magnitude;
			
			TweenSegment segment = new TweenSegment();
			segment.PointA = normalA;
			segment.PointB = softA;
			segment.PointC = softC;
			segment.LengthAB = lengthAB;
			segment.LengthBC = lengthBC;
			// The last segment only settles onto the final tile, so it plays no step sound.
			segment.PlaySound = i < path.Count - 1;

			// Only a right angle at B gets a rounded bend; any other angle keeps a sharp corner
			// with BendStart equal to BendEnd. For example, legs of 1 and 1 with a cap of 0.5 give
			// a bend of 0.5, an arc of about 0.785, and a total of 1 + 1 - 1 + 0.785 = 1.785.
			if (Mathf.Approximately(Vector3.Dot(segment.PointA - segment.PointB, segment.PointC - segment.PointB), 0.0f))
			{
				float bendSize = Mathf.Min(lengthAB, Mathf.Min(lengthBC, softenRow));
				// A quarter circle's length, πr/2, replaces the straight pieces of length bendSize
				// cut from each leg.
				float bendArcSize = (bendSize * Mathf.PI) *0.5f;
				
				segment.BendStart = lengthAB - bendSize;
				segment.BendEnd = segment.BendStart + bendArcSize;
				segment.TotalLength = lengthAB + lengthBC - (bendSize * 2.0f) + bendArcSize;
				
				segment.LengthSkippedByBendOnAB = bendSize;
				segment.LengthSkippedByBendOnBC = bendSize;
			}
			else
			{
				segment.BendStart = lengthAB;
				segment.BendEnd = lengthAB;
				segment.TotalLength = lengthAB + lengthBC;
				
				segment.LengthSkippedByBendOnAB = 0.0f;
				segment.LengthSkippedByBendOnBC = 0.0f;
			}
			
			m_tweenSegments.Add(segment);
		}
		
		// The first step's sound plays here; later steps play theirs when Update enters their
		// segment.
		GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MoveSound);
	}
	
	public override void Update()
	{
		// Distance covered this frame; for example, speed 5 at 0.02 seconds gives 0.1.
		float dist = Time.deltaTime * m_simulationMaster.CardMoveSpeed;

		m_tweenSegmentDistance += dist;
		m_tweenTotalDistance += dist;
		
		Vector3 tweenBendAB = Vector3.zero;
		Vector3 tweenBendBC = Vector3.zero;
		
		TweenSegment tweenSegment = null;
		
		if (m_currentSegment < m_tweenSegments.Count)
		{
			tweenSegment = m_tweenSegments[m_currentSegment];
			// The points on AB and BC where the bend leaves one leg and joins the other.
			tweenBendAB = Vector3.Lerp(tweenSegment.PointA, tweenSegment.PointB, tweenSegment.BendStart / tweenSegment.LengthAB);
			tweenBendBC = Vector3.Lerp(tweenSegment.PointB, tweenSegment.PointC, tweenSegment.LengthSkippedByBendOnBC / tweenSegment.LengthBC);
		}
		
		while (m_currentSegment < m_tweenSegments.Count)
		{
			tweenSegment = m_tweenSegments[m_currentSegment];
			
			// Leftover distance carries into the next segment, so one long frame can cross several
			// segments.
			if (m_tweenSegmentDistance >= tweenSegment.TotalLength)
			{
				m_tweenSegmentDistance -= tweenSegment.TotalLength;
				m_currentSegment++;
				if (m_currentSegment < m_tweenSegments.Count)
				{
					tweenSegment = m_tweenSegments[m_currentSegment];
					
					if (tweenSegment.PlaySound)
					{
						GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MoveSound);
					}

					tweenBendAB = Vector3.Lerp(tweenSegment.PointA, tweenSegment.PointB, tweenSegment.BendStart / tweenSegment.LengthAB);
					tweenBendBC = Vector3.Lerp(tweenSegment.PointB, tweenSegment.PointC, tweenSegment.LengthSkippedByBendOnBC / tweenSegment.LengthBC);
					
					// Handle swaps
					int path_index = m_currentSegment - 1;
					if (path_index < m_path.Count)
					{
						// The step whose segment was just completed sends any swapped unit back
						// from that step's end tile to its start tile.
						UnitMoveEvent full_move = m_path[path_index];
						if (full_move.SwappedUnitId != 0)
						{
							m_simulationMaster.EnqueueVisualTask(new VisualTaskMoveUnit(full_move.SwappedUnitId, full_move.EndTile, full_move.StartTile, MoveReason.ForceSwap));
						}
					}
				}
			}
			else
			{
				float currentDist = m_tweenSegmentDistance;
				Vector3 final = Vector3.zero;
				// The segment has three parts: straight along AB up to BendStart, the bend, then
				// straight along BC after BendEnd.
				if (currentDist <= tweenSegment.BendStart)
				{
					final = Vector3.Lerp(tweenSegment.PointA, tweenBendAB, currentDist / (tweenSegment.BendStart));
				}
				else if (currentDist >= tweenSegment.BendEnd)
				{
					final = Vector3.Lerp(tweenBendBC, tweenSegment.PointC, (currentDist - tweenSegment.BendEnd) / (tweenSegment.TotalLength - tweenSegment.BendEnd));
				}
				else
				{
					float t = (currentDist - tweenSegment.BendStart) / (tweenSegment.BendEnd - tweenSegment.BendStart);
					
					if (Mathf.Approximately(Vector3.Dot(tweenSegment.PointA - tweenSegment.PointB, tweenSegment.PointC - tweenSegment.PointB), 0.0f))
					{
						// Quadratic Bézier with PointB as its control point, running from the bend
						// start on AB to the bend end on BC.
						final = (1.0f - t) * (1.0f - t) * tweenBendAB + 2.0f * (1.0f - t) * t * tweenSegment.PointB + t * t * tweenBendBC;
					}
					else
					{
						final = Vector3.Lerp(tweenBendAB, tweenBendBC, t);
					}
				}
				
				m_mainCard.transform.localPosition = final;
				
				break;
			}
		}
		
		if (m_currentSegment >= m_tweenSegments.Count)
		{
			if (m_tweenSegments.Count > 0)
			{
				// Snaps to the last point and resets rotation once every segment is passed.
				m_mainCard.transform.localPosition = m_tweenSegments[m_tweenSegments.Count - 1].PointC;
				m_mainCard.transform.localRotation = Quaternion.identity;
			}
			
			// Passes a 0.7 second brief pause to the simulation master before reporting the move.
			m_simulationMaster.SetBriefPauseTime(0.7f);
			
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventUnitMoved", m_unitId);
			MarkDone();
		}
	}
}
