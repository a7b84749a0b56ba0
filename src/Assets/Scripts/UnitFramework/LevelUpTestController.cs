/*
 * Plays a scripted fuse or level-up sequence. Ingredient cards fly one after another from their
 * on-screen positions into a central unit, and each arrival makes the central unit pulse.
 * SetIngredientCards and SetSourceUnitCards place the cards from viewport positions. StartLevelUp
 * then snapshots starting positions and colors, so placement has to come first. Update runs a
 * three-state machine: Active moves the materials, Cooldown lets the Animator trigger and the last
 * pulse play out, and Inactive does nothing. Other objects register a target object and a method
 * name for the slide, shake, UI and completion hooks, which are delivered with SendMessage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LevelUpTestController : BaseShellScreen 
{
	[SerializeField] private Camera m_camera;

	public LevelUpTestBaseUnit mainObject;
	public List<FuseMaterialObject> materialObjects;

	public Color[] elementColors;


	public float startDuration = 1.0f;
	public float endDuration = 1.0f;

	public float startDelay = 1.0f;
	public float endDelay = 1.0f;

	public float animationCoolDownDuration = 2.0f;

	public string animatorTrigger = string.Empty;

	private enum LevelUpState
	{
		Active,
		Cooldown,
		Inactive
	}

	/// <summary>
	/// Starts Inactive, so Update does no sequence work until StartLevelUp is called.
	/// </summary>
	private LevelUpState m_state = LevelUpState.Inactive;

	/// <summary>
	/// Start of the current phase. It is reset when entering Active and again when entering
	/// Cooldown.
	/// </summary>
	private float m_startTime;

	private GameObject m_screenShakeObject;
	private string m_screenShakeFunction;

	private GameObject m_finishLevelSlideObject;
	private string m_finishLevelSlideFunction;

	private GameObject m_startLevelSlideObject;
	private string m_startLevelSlideFunction;

	private GameObject m_animationCompleteObject;
	private string m_animationCompleteFunction;

	private GameObject m_hideUIObject;
	private string m_hideUIFunction;

	private GameObject m_showUIObject;
	private string m_showUIFunction;

	public AudioClip[] fuseMaterialStartSounds = new AudioClip[0];
	public AudioClip[] fuseMaterialEndSounds = new AudioClip[0];


	/// <summary>
	/// The Animator stays off during the scripted phase and is re-enabled only when the last
	/// material lands. Initialize reads each material's current position and color, so the cards
	/// must already be placed.
	/// </summary>
	public void StartLevelUp()
	{
		GetComponent<Animator>().enabled = false;

		mainObject.Initialize();

		for (int i = 0; i < materialObjects.Count; i++)
		{
			materialObjects[i].Initialize();
		}

		m_state = LevelUpState.Active;

		m_startTime = Time.time;
	}

	protected override void Update()
	{
		base.Update();

		if (m_state == LevelUpState.Active)
		{

			mainObject.Update();

			// Material i begins at the sum of delays 0..i. It moves until its own delay has
			// passed, then lands. For example, with startDelay 1, endDelay 2 and three materials,
			// the delays are 1, 1.5 and 2, and the start times are 1, 2.5 and 4.5.
			float timeDiff = Time.time - m_startTime;

			for (int i = 0; i < materialObjects.Count; i++)
			{
				float startTime = GetStartTime(i);

				if (timeDiff < startTime)
				{
					continue;
				}

				// The `active` check makes landing run once per material, because CleanUp hides
				// mainArt.
				if (timeDiff > startTime + GetDelayAt(i))
				{
					if (materialObjects[i].active)
					{
						materialObjects[i].CleanUp();

						mainObject.Pulse();

						// The first landing starts the level slide hook.
						if (i == 0)
						{	
							StartLevelSlide();
						}


						// The sequence ends at the last slot or at the first following slot with
						// no unit assigned. The short-circuit keeps i + 1 in range.
						if (i == (materialObjects.Count - 1) || !materialObjects[i + 1].hasUnit)
						{
							m_state = LevelUpState.Cooldown;
							
							GetComponent<Animator>().enabled = true;
							GetComponent<Animator>().SetTrigger(animatorTrigger);

							m_startTime = Time.time;
						}
					}
				}
				else
				{
                    // t can exceed 1 when the duration is shorter than the delay.
                    // FuseMaterialObject clamps it, so the card then waits at its target.
                    float t = (timeDiff - startTime) / GetDurationAt(i);
                    materialObjects[i].Update(t);
				}
			}

		}else if (m_state == LevelUpState.Cooldown)
		{
			mainObject.Update();

			// The central unit keeps updating so that a pulse still running can finish. It is
			// cleaned up after animationCoolDownDuration.
			if ((Time.time - m_startTime) > animationCoolDownDuration)
			{
				mainObject.CleanUp();
				
				m_state = LevelUpState.Inactive;
			}
		}
	}

	/// <summary>
	/// Duration is interpolated linearly from startDuration for the first material to endDuration
	/// for the last.
	/// </summary>
	private float GetDurationAt(int i)
	{
		return startDuration + (endDuration - startDuration) * GetPercentAt(i);
	}

	private float GetDelayAt(int i)
	{
		return startDelay + (endDelay - startDelay) * GetPercentAt(i);
	}

	/// <summary>
	/// The loop includes j == i, so even the first material waits for its own delay before moving.
	/// </summary>
	private float GetStartTime(int i)
	{
		float startTime = 0.0f;

		for (int j = 0; j <= i; j++)
		{
			startTime += GetDelayAt(j);
		}
		
		return startTime;
	}

	private float GetPercentAt(int i)
	{
		// Maps index 0 to 0 and the last index to 1. With four materials, index 2 gives 2/3.
		return i / ((float) materialObjects.Count - 1.0f);
	}

	/// <summary>
	/// The hook methods below forward to the object and method name registered through the matching
	/// Set method. If nothing is registered, they only log a warning.
	/// </summary>
	public void ScreenShake()
	{
		if (m_screenShakeObject != null)
		{
			m_screenShakeObject.SendMessage(m_screenShakeFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call ScreenShake on a null object.");
		}
	}
	
	public void AnimationComplete()
	{
		if (m_animationCompleteObject != null)
		{
			m_animationCompleteObject.SendMessage(m_animationCompleteFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call AnimationComplete on a null object.");
		}
	}

	public void StartLevelSlide()
	{
		if (m_startLevelSlideObject != null)
		{
			m_startLevelSlideObject.SendMessage(m_startLevelSlideFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call StartLevelSlide on a null object.");
		}
	}

	public void FinishLevelSlide()
	{
		if (m_finishLevelSlideObject != null)
		{
			m_finishLevelSlideObject.SendMessage(m_finishLevelSlideFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call FinishLevelSlide on a null object.");
		}
	}

	public void HideUI()
	{
		if (m_hideUIObject != null)
		{
			m_hideUIObject.SendMessage(m_hideUIFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call HideUI on a null object.");
		}
	}

	public void ShowUI()
	{
		if (m_showUIObject != null)
		{
			m_showUIObject.SendMessage(m_showUIFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call ShowUI on a null object.");
		}
	}

	public void SetAnimationComplete(GameObject obj, string function)
	{
		m_animationCompleteObject = obj;
		m_animationCompleteFunction = function;
	}

	public void SetStartLevelSlide(GameObject obj, string function)
	{
		m_startLevelSlideObject = obj;
		m_startLevelSlideFunction = function;
	}

	public void SetFinishLevelSlide(GameObject obj, string function)
	{
		m_finishLevelSlideObject = obj;
		m_finishLevelSlideFunction = function;
	}

	public void SetScreenShake(GameObject obj, string function)
	{
		m_screenShakeObject = obj;
		m_screenShakeFunction = function;
	}
	
	public void SetHideUI(GameObject obj, string function)
	{
		m_hideUIObject = obj;
		m_hideUIFunction = function;
	}
	
	public void SetShowUI(GameObject obj, string function)
	{
		m_showUIObject = obj;
		m_showUIFunction = function;
	}

	/// <summary>
	/// Slots beyond units.Count are hidden and flagged as having no unit, which also ends the
	/// sequence early in Update. viewportPositions needs an entry for every unit.
	/// </summary>
	public void SetIngredientCards(List<InventoryUnitDataDB> units, List<Vector3> viewportPositions)
	{
		for (int i = 0; i < materialObjects.Count; i++)
		{
			FuseMaterialObject materialObject = materialObjects[i];
			InventoryUnitDataDB unit = null;
			
			if (i < units.Count)
			{
				materialObject.hasUnit = true;
				unit = units[i];
				materialObject.animTransform.parent.gameObject.SetActive(true);
				Vector3 mPointToRay = viewportPositions[i];
				// The card's parent is placed at the point that
				// GameUtil.GetRayIntersectionAtZPlane returns for the camera ray through the
				// viewport point and 0f.
				Ray cameraRay = m_camera.ViewportPointToRay(mPointToRay);
				Vector3 pos = GameUtil.GetRayIntersectionAtZPlane(cameraRay, 0f);
				materialObject.animTransform.parent.position = pos;
				UnitMetaData unitMeta = DataLibrary.Instance.GetUnitMeta(unit.UnitMetaId);
				// The color is chosen by casting the unit type to an index, so elementColors must
				// have an entry for every type value used.
				Color colorForUnitType = elementColors[(int)unitMeta.UnitType];
				Debug.Log("unit metaid: " + unit.UnitMetaId);

				materialObject.color = colorForUnitType;

				if (materialObject.unitCardController != null)
				{
					materialObject.unitCardController.AsyncTarget = this;
					materialObject.unitCardController.UnitMetaData = unitMeta;
				}

				// A start sound is assigned only when a clip exists at this index. Otherwise the
				// slot keeps whatever clip it already had.
				if (i < fuseMaterialStartSounds.Length)
				{
					materialObject.fuseMaterialStartSound = fuseMaterialStartSounds[i];
				}

				if (i < fuseMaterialEndSounds.Length)
				{
					materialObject.fuseMaterialEndSound = fuseMaterialEndSounds[i];
				}
				else if(fuseMaterialEndSounds.Length > 0)
				{
					materialObject.fuseMaterialEndSound = fuseMaterialEndSounds[0];
				}
			}
			else
			{
				materialObject.hasUnit = false;
				Debug.Log("disable orbit object: " + materialObject.animTransform);
				materialObject.animTransform.parent.gameObject.SetActive(false);
				materialObject.fuseMaterialStartSound = null;
				materialObject.fuseMaterialEndSound = null;
			}
		}
	}

	public void SetSourceUnitCards(UnitMetaData sourceUnit, Vector3 sourceViewportPosition)
	{
		Vector3 mPointToRay = sourceViewportPosition;
		Ray cameraRay = m_camera.ViewportPointToRay(mPointToRay);
		Vector3 pos = GameUtil.GetRayIntersectionAtZPlane(cameraRay, 0f);
		mainObject.mainObject.position = pos;
		
		EvolveAnimationUnit unit = mainObject.mainObject.GetComponentInChildren<EvolveAnimationUnit>();
		
		unit.AsyncTarget = this;
		unit.UnitMetaData = sourceUnit;
	}

	/// <summary>
	/// The back key skips the sequence by firing the finish-slide and completion hooks at once.
	/// Every other key goes to the base screen.
	/// </summary>
	public override void ActionKey(string key)
	{
		if (key == "ButtonBack")
		{
			Debug.Log("animation back key");
			FinishLevelSlide();
			AnimationComplete();
		}
		else
		{
			base.ActionKey(key);
		}
	}
}

//
// Helper Classes
//

[Serializable]
public class LevelUpTestBaseUnit
{
	/// <summary>
	/// Pulse targets: alpha fades to 0× the original, main scale starts at 1.2× and returns to 1×,
	/// and glow scale grows toward 1.5× the original.
	/// </summary>
	const float TARGET_ALPHA = 0.0f;
	const float TARGET_MAIN_SCALE = 1.2f;
	const float TARGET_GLOW_SCALE = 1.5f;

	public float pulseDuration = 1.5f;
	
	private bool m_pulsing = false;
	private float m_startTime;

	private float m_startAlpha;
	private float m_originalAlpha;

	private float m_startMainScale;
	private float m_originalMainScale;
	
	private float m_startGlowScale;
	private float m_originalGlowScale;

	private bool m_startTimeWasSet = false;

	[SerializeField] private Transform m_mainObject;
	[SerializeField] private ShakeController m_shakeObject;
	[SerializeField] private SpriteRenderer m_glowObject;
	public EvolveAnimationUnit unitCardController;

	private float alpha
	{
		get
		{
			return m_glowObject.color.a;
		}
		set
		{
			m_glowObject.color = new Color(m_glowObject.color.r, m_glowObject.color.g, m_glowObject.color.b, value);
		}
	}

	private float mainScale
	{
		get
		{
			return m_mainObject.localScale.x;
		}
		set
		{
			m_mainObject.localScale = new Vector3(value, value, value);
		}
	}

	private float glowScale
	{
		get
		{
			return m_glowObject.transform.localScale.x;
		}
		set
		{
			m_glowObject.transform.localScale = new Vector3(value, value, value);
		}
	}

	public Vector3 position
	{
		get
		{
			return m_mainObject.position;
		}
	}

	public Transform mainObject
	{
		get
		{
			return m_mainObject;
		}
	}


	/// <summary>
	/// Records the resting alpha and scales that Pulse and Update ease back to, so it must run
	/// before the first Pulse.
	/// </summary>
	public void Initialize()
	{
		m_originalAlpha = alpha;
		m_originalMainScale = mainScale;
		m_originalGlowScale = glowScale;

		m_glowObject.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restarts the pulse from a 1.2× main scale whenever it is called. The glow scale starts from
	/// its current value, which equals the original once a previous pulse has finished.
	/// </summary>
	public void Pulse()
	{
		m_shakeObject.Shake();

		m_pulsing = true;
		
		alpha = m_originalAlpha;
		m_startAlpha = alpha;
		
		m_startMainScale = TARGET_MAIN_SCALE * m_originalMainScale;
		m_startGlowScale = glowScale;
		
		m_glowObject.gameObject.SetActive(true);
		
		m_startTime = Time.time;
	}

	public void SetStartTime()
	{
		m_startTime = Time.time;
		m_startTimeWasSet = true;
	}

	public bool startTimeWasSet
	{
		get
		{
			return m_startTimeWasSet;
		}
	}

	public void Update()
	{
		if (m_pulsing)
		{
			float t = Mathf.Clamp((Time.time - m_startTime) / pulseDuration, 0.0f, 1.0f);

			if (t < 1.0f)
			{
				// The sine ease-out moves quickly at first. For example, at t = 0.5 the factor is
				// about 0.707, so a main scale of 1.2 with an original of 1 becomes about 1.059.
				float tScale = Mathf.Sin((t * Mathf.PI) / 2.0f);

				alpha = m_startAlpha + (TARGET_ALPHA * m_originalAlpha - m_startAlpha) * tScale;
				
				mainScale = m_startMainScale + (m_originalMainScale - m_startMainScale) * tScale;
				
				glowScale = m_startGlowScale + (TARGET_GLOW_SCALE * m_originalGlowScale - m_startGlowScale) * tScale;
			}
			else
			{
				// At the end, all values snap back to the originals and the glow is hidden.
				m_pulsing = false;

				alpha = m_originalAlpha;
				mainScale = m_originalMainScale;
				glowScale = m_originalGlowScale;

				m_glowObject.gameObject.SetActive(false);
			}
		}
	}

	public void CleanUp()
	{
		m_glowObject.gameObject.SetActive(false);
	}
}

[Serializable]
public class FuseMaterialObject
{
	public float zArc = -2.0f;

	public Transform animTransform;
	public GameObject mainArt;

	public Transform target;
	
	public ParticleSystem trail;
	public Color color;
	
	public EvolveAnimationUnit unitCardController;
	
	private Vector3 m_originalPosition;

	public AudioClip fuseMaterialStartSound;
	public AudioClip fuseMaterialEndSound;

	private bool m_playedSound = false;

	public bool hasUnit = false;
	
	public void Initialize()
	{
		// This position is the flight origin, so the card must already be placed when this runs.
		m_originalPosition = animTransform.position;
		mainArt.SetActive(true);
		trail.startColor = color;
		trail.enableEmission = false;
		trail.gameObject.SetActive(true);
	}

	public void Update(float t)
	{
		// The start sound plays only on the first Update call.
		if(!m_playedSound)
		{
			if(fuseMaterialStartSound != null)
			{
				AudioSource.PlayClipAtPoint(fuseMaterialStartSound, animTransform.position);
			}
			m_playedSound = true;
		}


		t = Mathf.Clamp(t, 0.0f, 1.0f);

		Vector3 newPos = m_originalPosition + (target.position - m_originalPosition) * t;
		// The card follows a straight line toward the target, with a sine bump on z. At t = 0.5
		// with zArc = -2, z is offset by -2, and at t = 0 and t = 1 there is no offset.
		newPos.z += Mathf.Sin(Mathf.PI * t) * zArc;

		animTransform.position = newPos;

		trail.enableEmission = true;
	}

	public void CleanUp()
	{
		if(fuseMaterialEndSound != null)
		{
			AudioSource.PlayClipAtPoint(fuseMaterialEndSound, animTransform.position);
		}
		// Snaps the card onto the target before it is hidden. Update turns emission on, so
		// emission is switched off again afterwards.
		Update(1.0f);
		mainArt.SetActive(false);
		trail.enableEmission = false;
	}

	/// <summary>
	/// This is false after CleanUp. Update relies on it to land each material only once.
	/// </summary>
	public bool active
	{
		get
		{
			return mainArt.activeSelf;
		}
	}
}
