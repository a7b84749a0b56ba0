/*
 * Slides one unit card in a straight line between two tiles on its current board. Start sets the
 * card's logical tile to the destination at once and derives a duration from distance over the
 * master's card move speed. Each Update advances a 0-to-1 progress value by frame time, eases it,
 * places the card, and marks done at 1. Only other tasks of exactly this type may run alongside
 * it.
 */
using UnityEngine;
using System;

public class VisualTaskMoveUnit : AbstractVisualTask
{
	private uint m_unitId;
	private Vector2i m_oldPosition;
	private Vector2i m_newPosition;
	
	private Vector3 m_startPosition;
	private Vector3 m_endPosition;
	private UnitCard m_unitCard;
	private float m_tween;
	private float m_baselineTime;
	
	public VisualTaskMoveUnit(uint unitId, Vector2i oldPosition, Vector2i newPosition, MoveReason reason)
	{
		m_unitId = unitId;
		m_oldPosition = oldPosition;
		m_newPosition = newPosition;
	}

	public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		return otherVisualTask.GetType().Equals(typeof(VisualTaskMoveUnit));
	}
	
	public override void Start()
	{
		m_unitCard = m_simulationMaster.GameBoard.GetUnitCard(m_unitId);

		uint boardIndex = m_unitCard.TilePosition.boardIndex;
		m_startPosition = m_simulationMaster.GameBoard.GetLocalPositionForTile(boardIndex, m_oldPosition);
		m_endPosition = m_simulationMaster.GameBoard.GetLocalPositionForTile(boardIndex, m_newPosition);
		
		// The tile changes before the animation begins, so board lookups see the unit at its
		// destination while it is still moving.
		m_unitCard.TilePosition = new TilePosition(m_newPosition, boardIndex);

		m_tween = 0.0f;
		// Duration in seconds; for example, a distance of 2 at speed 4 gives 0.5.
		m_baselineTime = (m_startPosition - m_endPosition).magnitude / m_simulationMaster.CardMoveSpeed;
	}
	
	public override void Update()
	{
		// Clamped to 1, so the final frame lands exactly on the end position.
		m_tween = Mathf.Clamp01(m_tween + (Time.deltaTime / m_baselineTime));
		// Smoothstep, 3t² minus 2t³, which starts and ends at zero speed; for example, progress
		// 0.25 gives 0.15625.
		float t = -2.0f * m_tween * m_tween * m_tween + 3.0f * m_tween * m_tween;
		
		Vector3 newPos = m_startPosition * (1.0f - t) + m_endPosition * t;
		if (m_unitCard != null)
		{
			m_unitCard.transform.localPosition = newPos;
		}
		
		if (m_tween >= 1.0f)
		{
			MarkDone();
		}
	}
}
