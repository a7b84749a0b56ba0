/*
 * Moves a unit card from a start to an end local position while the effect plays, following an
 * animated tween value and copying the rotation of m_cardVoodooDoll. SetCardPositions must be
 * called before LateUpdate runs; Cleanup snaps the card to the end position with identity local
 * rotation.
 */
using UnityEngine;

public class CardDisplacedEffect : SpecialEffectBase
{

	[UnityEngine.SerializeField]
	private UnityEngine.Transform m_cardVoodooDoll;

	[UnityEngine.HideInInspector]
	public float AnimatablePositionTween;

	private UnitCard m_targetUnitCard;

	private UnityEngine.Vector3 m_targetUnitStartPosition;

	private UnityEngine.Vector3 m_targetUnitEndPosition;

	public void SetCardPositions(UnitCard targetUnitCard, UnityEngine.Vector3 targetStartPosition, UnityEngine.Vector3 targetEndPosition)
	{
		m_targetUnitCard = targetUnitCard;
		m_targetUnitStartPosition = targetStartPosition;
		m_targetUnitEndPosition = targetEndPosition;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		UnityEngine.Vector3 vector = UnityEngine.Vector3.Lerp(m_targetUnitStartPosition, m_targetUnitEndPosition, AnimatablePositionTween);
		m_targetUnitCard.transform.localPosition = vector;
		m_targetUnitCard.transform.rotation = m_cardVoodooDoll.rotation;
	}

	public override void Cleanup()
	{
		if (m_targetUnitCard != null)
		{
			m_targetUnitCard.transform.localPosition = m_targetUnitEndPosition;
			m_targetUnitCard.transform.localRotation = UnityEngine.Quaternion.identity;
		}
		m_targetUnitCard = null;
		base.Cleanup();
	}
}
