/*
 * Moves an action-point collect particle effect from a unit's screen position toward the AP
 * display. SetSource fixes both endpoints in UI-camera space, and each LateUpdate places the
 * particles along that line according to AnimatablePositionTween.
 */
using UnityEngine;


public class APCollectEffect : SpecialEffectBase
{
	[SerializeField]
	private ParticleSystem m_particleSystem;

	[HideInInspector]
	public float AnimatablePositionTween;

	Vector3 m_startPosition;
	Vector3 m_endPosition;


	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
	}

	public override void Reconstruct()
	{
		base.Reconstruct();
	}

	/// <summary>
	/// Both points are projected to the screen with the battle camera, then placed 10 units along
	/// the UI camera's ray through that screen point, so the particles cover the same screen spots.
	/// </summary>
	public void SetSource(Vector3 worldSpacePos)
	{
		//get pos of stuff

		Camera battleCamera = m_simulationMaster.BattleCamera;
		Camera uiCamera = m_simulationMaster.UIEffectsCamera;

		ActionChargeDisplay apDisplay = m_simulationMaster.BattleUI.APDisplay;

		Vector3 screenInitialUnit = battleCamera.WorldToScreenPoint(worldSpacePos);
		Vector3 screenEndTarget = battleCamera.WorldToScreenPoint(apDisplay.transform.position);

		Ray initialUIRay = uiCamera.ScreenPointToRay(screenInitialUnit);
		Ray targetUIRay = uiCamera.ScreenPointToRay(screenEndTarget);

		Vector3 startUIPos = initialUIRay.origin + initialUIRay.direction * 10f;
		Vector3 endUIPos = targetUIRay.origin + targetUIRay.direction * 10f;

		m_startPosition = startUIPos;
		m_endPosition = endUIPos;
	}

	protected override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// A tween of 0 puts the particles at the unit and 1 at the AP display. The field is public and
	/// is not set in this class.
	/// </summary>
	protected override void LateUpdate()
	{
		base.LateUpdate();

		Vector3 lerpedPosition = Vector3.Lerp(m_startPosition, m_endPosition, this.AnimatablePositionTween);
		this.m_particleSystem.transform.position = lerpedPosition;
	}

	void OnDoneAnimationCB()
	{
		finishEffect();
	}

	public override void Cleanup()
	{
		base.Cleanup();
	}
}
