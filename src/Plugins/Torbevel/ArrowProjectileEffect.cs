/*
 * Moves an arrow in a straight line from a start to an end point at a given speed, playing a
 * launch sound on Reconstruct and an impact sound shortly before arrival. SetCourse must run
 * before Update so the path and duration are set; Update then advances time, places the arrow and
 * finishes the effect at the end.
 */
using UnityEngine;

public class ArrowProjectileEffect : SpecialEffectBase
{

	[UnityEngine.SerializeField]
	private UnityEngine.AudioClip m_arrowLaunchedSound;

	[UnityEngine.SerializeField]
	private UnityEngine.AudioClip m_arrowImpactSound;

	[UnityEngine.SerializeField]
	private float m_timeBeforeImpactToPlaySound;

	private UnityEngine.Vector3 m_startPos;

	private UnityEngine.Vector3 m_endPos;

	private float m_totalTime;

	private float m_currentTime;

	public override void Reconstruct()
	{
		base.Reconstruct();
		GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_arrowLaunchedSound);
	}

	public void SetCourse(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float speed)
	{
		m_startPos = start;
		m_endPos = end;
		m_currentTime = 0f;
		UnityEngine.Vector3 vector = m_endPos - m_startPos;
		m_totalTime = vector.magnitude / speed;
		base.transform.localPosition = m_startPos;
		// Atan2 gives the travel angle from +X in degrees; subtracting 90 turns local +Y along the
		// path, e.g. travel straight up (0,1) gives 90 - 90 = 0.
		base.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Atan2(vector.y, vector.x) * 180f / 3.1415927f - 90f);
	}

	protected override void Update()
	{
		base.Update();
		float currentTime = m_currentTime;
		m_currentTime = UnityEngine.Mathf.Min(m_totalTime, m_currentTime + UnityEngine.Time.deltaTime);
		float value = 1f;
		// A zero-length path gives total time 0, so the arrow jumps to the end and finishes on the
		// first frame.
		if (m_totalTime > 0f)
		{
			value = m_currentTime / m_totalTime;
		}
		float num = m_totalTime - m_timeBeforeImpactToPlaySound;
		// Fires once, on the frame whose step crosses the threshold; with total 2 s and lead 0.5 s
		// it plays as time passes 1.5 s.
		if (currentTime < num && num <= m_currentTime)
		{
			GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_arrowImpactSound);
		}
		base.transform.localPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Lerp(m_startPos.x, m_endPos.x, value), UnityEngine.Mathf.Lerp(m_startPos.y, m_endPos.y, value), UnityEngine.Mathf.Lerp(m_startPos.z, m_endPos.z, value));
		if (value >= 0.999f)
		{
			finishEffect();
		}
	}
}
