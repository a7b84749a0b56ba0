/*
 * Drives the on-board visual of one battle unit, mirroring a unit from the battle simulation into
 * frame sprites, portrait materials, segmented health and action meters, status icons and Animator
 * parameters. UpdateAllInfo pulls the unit's state by id from the game board's simulation and
 * calls SetupUnitFrame, UpdateHealth, UpdateATB and UpdatePortrait. After that, Update polls the
 * simulation each frame for attack timer, haste, casting and ability charge, and eases the health
 * bleed down. Movement is layered through a stack of TweenControllers evaluated from the base one
 * up, and shared portrait materials are released in Cleanup, which also runs on destroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class UnitCard : MonoBehaviour
{
	private const float MeterStartU = 0.25f;
	private const float MeterEndU = 0.75f;
	
	/// <summary>
	/// Frame sprite chosen by element, tier and shininess in SetupUnitFrame; on a shatter clone its
	/// material is swapped for m_shatterSpriteMaterial.
	/// </summary>
	[SerializeField]
	private SpriteRenderer m_frameRenderer;

	/// <summary>
	/// Shown only while m_helperUnit is set, toggled in SetupUnitFrame.
	/// </summary>
	[SerializeField]
	private SpriteRenderer m_helperRenderer;

	/// <summary>
	/// Only one of the five tier portrait renderers is active at a time; SetupUnitFrame stores the
	/// chosen one in m_currentPortraitRenderer and hides the others.
	/// </summary>
	[SerializeField]
	private MeshRenderer m_playerPortraitRenderer;
	[SerializeField]
	private MeshRenderer m_enemyMinionPortraitRenderer;
	[SerializeField]
	private MeshRenderer m_enemyNormalPortraitRenderer;
	[SerializeField]
	private MeshRenderer m_enemyElitePortraitRenderer;
	[SerializeField]
	private MeshRenderer m_enemyBossPortraitRenderer;
	/// <summary>
	/// Receives the full-body portrait in UpdatePortrait, independent of which small portrait
	/// renderer is active.
	/// </summary>
	[SerializeField]
	private MeshRenderer m_portraitRendererBig;

	/// <summary>
	/// Elite enemies use this bar as well, both in SetupUnitFrame and in CloneForShatterCapture.
	/// </summary>
	[SerializeField]
	private SegmentedMeter m_enemyBossHealthBar;
	[SerializeField]
	private SegmentedMeter m_enemyNormalHealthBar;
	[SerializeField]
	private SegmentedMeter m_enemyMinionHealthBar;
	[SerializeField]
	private SegmentedMeter m_playerHealthBar;
	/// <summary>
	/// Active only for player units; its UV1 carries the attack timer and the attack timer plus
	/// haste as a range.
	/// </summary>
	[SerializeField]
	private SegmentedMeter m_playerActionBar;

	[SerializeField]
	private Transform m_statusEffectsRoot;

	/// <summary>
	/// Its material is instanced in Awake so that setting _MaxX for one card's cast progress does
	/// not affect other cards.
	/// </summary>
	[SerializeField]
	private SpriteRenderer m_castFillRenderer;

	// the entire main cards scale with it
	[SerializeField]
	private Vector3 m_playerScale = Vector3.one;
	[SerializeField]
	private Vector3 m_enemyMinionScale = Vector3.one;
	[SerializeField]
	private Vector3 m_enemyNormalScale = Vector3.one;
	[SerializeField]
	private Vector3 m_enemyEliteScale = Vector3.one;
	[SerializeField]
	private Vector3 m_enemyBossScale = Vector3.one;

	/// <summary>
	/// Frame sets per enemy tier, indexed by element through GetSpriteForType.
	/// </summary>
	[SerializeField]
	private ElementVariations m_enemyFramesMinion;
	[SerializeField]
	private ElementVariations m_enemyFramesNormal;
	[SerializeField]
	private ElementVariations m_enemyFramesElite;
	[SerializeField]
	private ElementVariations m_enemyFramesBoss;
	[SerializeField]
	private ElementVariations m_playerFramesNormal;
	[SerializeField]
	private ElementVariations m_playerFramesFoil;

	[SerializeField]
	private SpriteRenderer m_frameBackRenderer;

	/// <summary>
	/// Back sprites picked by tier, or for players by foil versus normal, in SetupUnitFrame.
	/// </summary>
	[SerializeField]
	private Sprite m_frameBackMinion;
	[SerializeField]
	private Sprite m_frameBackNormal;
	[SerializeField]
	private Sprite m_frameBackElite;
	[SerializeField]
	private Sprite m_frameBackBoss;
	[SerializeField]
	private Sprite m_frameBackPlayer;
	[SerializeField]
	private Sprite m_frameBackPlayerFoil;

	[SerializeField]
	private TextMeshPro m_readyToAttackLabel;

	/// <summary>
	/// In DoDestroy each piece gets a render texture of this card as its first material's texture
	/// when the death uses the shatter effect.
	/// </summary>
	[SerializeField]
	private MeshRenderer[] m_shatterPieces;
	[SerializeField]
	private Material m_shatterSpriteMaterial;
	[SerializeField]
	private Material m_shatterPortraitMaterial;
	[SerializeField]
	private Material m_shatterHealthBarMaterial;

	/// <summary>
	/// Font materials swapped onto the ready label depending on whether the unit has a valid attack
	/// target.
	/// </summary>
	[SerializeField]
	private Material m_readyToAttackTargetMaterial;
	[SerializeField]
	private Material m_readyToAttackNoTargetMaterial;
	
	/// <summary>
	/// Each renderer here gets its own material instance in Awake.
	/// </summary>
	[SerializeField]
	private MeshRenderer[] m_instantiateMaterials;

	[Serializable]
	public class ElementVariations
	{
		public Sprite Fire;
		public Sprite Water;
		public Sprite Nature;
		public Sprite Light;
		public Sprite Dark;
		
		public Sprite GetSpriteForType(DamageType dt)
		{
			if (dt == DamageType.Fire) return Fire;
			if (dt == DamageType.Water) return Water;
			if (dt == DamageType.Nature) return Nature;
			if (dt == DamageType.Light) return Light;
			if (dt == DamageType.Dark) return Dark;
			return null;
		}
	}
	
	public delegate void UnitAnimationDelegate(UnitCard unitCard);
	/// <summary>
	/// Raised from DeathAnimAlmostDone, DeathAnimDone, OnDestroy and SlamImpactAnimDone with this
	/// card as the argument; with no subscribers those calls do nothing.
	/// </summary>
	public event UnitAnimationDelegate OnDeathAlmostFinished;
	public event UnitAnimationDelegate OnDeathFinished;
	public event UnitAnimationDelegate OnDestroyed;
	public event UnitAnimationDelegate OnSlamImpactFinished;
	
	private Animator m_animator;
	private CardPortrait m_cardPortrait;
	private CardPortrait m_cardFullBodyPortrait;
	
	private Sprite m_abilityInactiveSprite;
	private Sprite m_abilityActiveSprite;

	/// <summary>
	/// Pairs a status icon renderer with an ability instance id; UpdateBuff always stores 0 as the
	/// id.
	/// </summary>
	private class StatusEffectTracker
	{
		public uint AbilityInstanceId;
		public SpriteRenderer IconRenderer;
	}
	
	/// <summary>
	/// Ordered stack of movement layers: index 0 is the base whose grounded transform starts the
	/// blend, later entries blend on top of it.
	/// </summary>
	private List<TweenController> m_tweenControllers;
	/// <summary>
	/// Tier base scale from SetupUnitFrame; tween evaluation combines it with the stacked scale
	/// instead of overwriting it.
	/// </summary>
	private Vector3 m_localScale;

	private GameBoardVisual m_gameBoard;
	public GameBoardVisual GameBoard { get { return m_gameBoard; } set { m_gameBoard = value; } }

	private SegmentedMeter m_currentHealthBar;
	private SegmentedMeter m_currentHealthBarBleed;
	private SegmentedMeter m_currentShieldBar;

	private MeshRenderer m_currentPortraitRenderer;
	private Material m_portraitMaterialInstance;

	/// <summary>
	/// Health fraction the bleed overlay eases toward; m_bleedPctCurrent may sit above it and is
	/// moved down in Update, never animated up.
	/// </summary>
	private float m_bleedTarget;
	private float m_bleedPctCurrent = 0f;
	/// <summary>
	/// Fractions of max health, already normalized by UpdateHealth so their sum is at most 1,
	/// packed into the meter color by UpdateCombinedMeters.
	/// </summary>
	private float m_healthPctCurrent;
	private float m_armorPctCurrent;
	private float m_barrierPctCurrent;
	/// <summary>
	/// Attack timer and haste as fractions, refreshed every frame in Update and by UpdateATB.
	/// </summary>
	private float m_atbPctCurrent;
	private float m_hastePctCurrent;
	
	private uint m_unitId;
	private DamageType m_unitType;
	private UnitStrengthTier m_unitTier;
	private string m_unitMetaId;
	private bool m_playerUnit = true;
	private bool m_helperUnit;
	private uint m_maxHealth;
	private uint m_currentHealth;
	private uint m_currentArmor = 0;
	private uint m_currentBarrier = 0;
	private Fx m_currentATB;
	private TilePosition m_tilePosition;
	private List<StatusEffectTracker> m_statusEffects;
	private bool m_hasBuff;
	public uint UnitId { get { return m_unitId; } set { m_unitId = value; } }
	public DamageType UnitType { get { return m_unitType; } }
	public bool HasBuff { get { return m_hasBuff; } }
	public UnitStrengthTier UnitTier { get { return m_unitTier; } }
	public string UnitMetaId { get { return m_unitMetaId; } }
	public bool IsPlayerUnit { get { return m_playerUnit; } }
	public bool IsHelperUnit { get { return m_helperUnit; } }
	public uint MaxHealth { get { return m_maxHealth; } }
	public uint CurrentHealth { get { return m_currentHealth; } }
	public uint CurrentArmor { get { return m_currentArmor; } }
	public uint CurrentBarrier { get { return m_currentBarrier; } }
	public Fx CurrentATB { get { return m_currentATB; } }
	public TilePosition TilePosition { get { return m_tilePosition; } set { m_tilePosition = value; } }

	public CardPortrait CardPortrait
	{
		get
		{
			return m_cardPortrait;
		}
		set
		{
			m_cardPortrait = value;
			UpdatePortrait();
		}
	}
	
	public CardPortrait CardFullBodyPortrait
	{
		get
		{
			return m_cardFullBodyPortrait;
		}
		set
		{
			m_cardFullBodyPortrait = value;
			UpdatePortrait();
		}
	}

	/// <summary>
	/// Resets all unit state to defaults; UpdateAllInfo fills it in from the simulation later.
	/// </summary>
	private void Awake()
	{
		m_animator = GetComponent<Animator>();
		
		m_unitId = 0;
		m_unitType = DamageType.None;
		m_unitTier = UnitStrengthTier.Normal;
		m_unitMetaId = null;
		m_playerUnit = true;
		m_helperUnit = false;
		m_maxHealth = 0;
		m_currentHealth = 0;
		m_currentArmor = 0;
		m_currentBarrier = 0;
		m_currentATB = (Fx)0;
		m_tilePosition = new TilePosition();
		m_gameBoard = null;

		// Defaults to the player meter and portrait so calls made before SetupUnitFrame have a
		// valid target.
		m_currentHealthBar = m_playerHealthBar;
		m_currentPortraitRenderer = m_playerPortraitRenderer;
		
		m_readyToAttackLabel.enableCulling = true;

		m_tweenControllers = new List<TweenController>();

		m_statusEffects = new List<StatusEffectTracker>();
		m_hasBuff = false;

		// Reading Renderer.material creates a per-renderer copy; assigning it back keeps that
		// copy, so later property changes stay local to this card.
		foreach (MeshRenderer meshRenderer in m_instantiateMaterials)
		{
			meshRenderer.material = meshRenderer.material;
		}
		
		m_castFillRenderer.material = m_castFillRenderer.material;
		// The fill window starts at half width; Update overwrites _MaxX with the cast timer
		// whenever an ability is being cast.
		m_castFillRenderer.material.SetFloat("_MinX", 0f);
		m_castFillRenderer.material.SetFloat("_MaxX", 0.5f);
		m_castFillRenderer.material.SetFloat("_MinY", 0f);
		m_castFillRenderer.material.SetFloat("_MaxY", 1f);
	}

	private void Start()
	{

	}

	/// <summary>
	/// Does nothing until GameBoard is assigned; after that it reads the unit by m_unitId each
	/// frame and skips the simulation reads if the unit no longer exists, while still advancing the
	/// bleed.
	/// </summary>
	private void Update()
	{
		if (m_gameBoard != null)
		{
			UnitInstance unit = m_gameBoard.BattleSimulation.GetUnit(m_unitId);
			if (unit != null)
			{
				m_atbPctCurrent = (float)unit.AttackTimer;
				// Haste is the meter amount scaled by action speed, the same formula UpdateAllInfo
				// passes to UpdateATB.
				m_hastePctCurrent = (float)(unit.StatsCard.HasteMeterAmount * unit.MetaData.ActionSpeed);

				var currentCastingAbility = unit.GetCurrentCastingAbility();
				// IsCasting is true only when an ability is casting and has a cast time; the fill
				// below tracks any casting ability.
				m_animator.SetBool("IsCasting", currentCastingAbility != null && currentCastingAbility.HasCastTime);

				var abilityInstance = unit.ActiveAbility;
				if (currentCastingAbility != null)
				{
					m_castFillRenderer.material.SetFloat("_MaxX", (float)currentCastingAbility.CastTimer);
				}
				
				// With no active ability the charge is reported as 0, which clears AbilityReady.
				UpdateAbilityCharge(abilityInstance != null? (float)abilityInstance.ChargeTimer : 0f);
			}
			
			if (m_bleedPctCurrent != m_bleedTarget)
			{
				if (m_bleedPctCurrent > m_bleedTarget)
				{
					// Bleed only drains: at speed 2 and a 0.016 s frame it drops 0.032 per frame
					// until it reaches the target.
					m_bleedPctCurrent = Mathf.MoveTowards(m_bleedPctCurrent, m_bleedTarget, Time.deltaTime * m_gameBoard.SimulationMaster.BattleUI.UnitCardBleedSpeed);
				}
				else
				{
					// A target above the current bleed snaps immediately, so healing shows no
					// trailing overlay.
					m_bleedPctCurrent = m_bleedTarget;
				}
			}
			
			UpdateCombinedMeters();
		}
	}

	/// <summary>
	/// Centers icons around 0 with 0.4 spacing: for three icons the x positions are -0.4, 0 and
	/// 0.4.
	/// </summary>
	private void UpdateStatusEffectIconLayout()
	{
		float spacing = 0.4f;
		for (int i = 0; i < m_statusEffects.Count; i++)
		{
			m_statusEffects[i].IconRenderer.transform.localPosition = new Vector3(-(m_statusEffects.Count - 1) * 0.5f * spacing + i * spacing, 0f, 0f);
		}
	}
	
	/// <summary>
	/// A new layer inherits the grounded transform of the top layer, or the card's current world
	/// transform with unit scale when the stack is empty, so adding it does not move the card until
	/// its TweenValue rises.
	/// </summary>
	public TweenController CreateTweenController()
	{
		var tc = new TweenController();
		tc.Host = this;
		tc.CounterRotate = Quaternion.identity;

		if (m_tweenControllers.Count > 0)
		{
			var lastTC = m_tweenControllers[m_tweenControllers.Count - 1]; 
			tc.GroundedPositionWorld = lastTC.GroundedPositionWorld;
			tc.GroundedRotationWorld = lastTC.GroundedRotationWorld;
			tc.GroundedScaleLocal = lastTC.GroundedScaleLocal;
		}
		else
		{
			tc.GroundedPositionWorld = this.transform.position;
			tc.GroundedRotationWorld = this.transform.rotation;
			tc.GroundedScaleLocal = Vector3.one;
		}
		
		m_tweenControllers.Add(tc);
		return tc;
	}
	
	/// <summary>
	/// Calls with a null controller or one whose Host is null are ignored; a controller owned by
	/// another card only logs an error.
	/// </summary>
	public void DestroyTweenController(TweenController tc)
	{
		if (tc != null && tc.Host != null)
		{
			if (tc.Host == this)
			{
				int index = m_tweenControllers.IndexOf(tc);
				if (index >= 0)
				{
					// Removing the base layer first snaps the card back to that layer's grounded
					// transform, then the remaining stack is re-evaluated from the new base.
					if (index == 0)
					{
						// reset the grounded transform back to the original since no one is controlling it
						this.transform.position = tc.GroundedPositionWorld;
						this.transform.rotation = tc.GroundedRotationWorld;
						this.transform.localScale = MathUtil.Multiply3(m_localScale, tc.GroundedScaleLocal);
					}
					
					m_tweenControllers.Remove(tc);
					EvaluateTweenStack();
				}
			}
			else
			{
				Debug.LogError("This unit does not even own the tween controller!");
			}
		}
	}

	/// <summary>
	/// Drops every layer below the given controller so it becomes index 0; a controller already at
	/// the base or not in the stack leaves the stack unchanged.
	/// </summary>
	public void SetTweenControllerAsBase(TweenController tc)
	{
		if (tc != null && tc.Host == this)
		{
			int index = m_tweenControllers.IndexOf(tc);
			if (index > 0)
			{
				m_tweenControllers.RemoveRange(0, index);
				EvaluateTweenStack();
			}
		}
	}
	
	/// <summary>
	/// Blends layer by layer from the base's grounded transform toward each layer's
	/// VoodooDollTransform by TweenValue, unclamped for position and scale; layers without a doll
	/// transform are skipped. Example: grounded x 0, layer A doll x 2 at 0.5 gives 1, then layer B
	/// doll x 4 at 1 gives 4.
	/// </summary>
	public void EvaluateTweenStack()
	{
		if (m_tweenControllers.Count > 0)
		{
			TweenController baseTC = m_tweenControllers[0];
			Vector3 stackedPos = baseTC.GroundedPositionWorld;
			Quaternion stackedRot = baseTC.GroundedRotationWorld;
			Vector3 stackedScaleLocal = baseTC.GroundedScaleLocal;
			
			for (int i = 0; i < m_tweenControllers.Count; i++)
			{
				TweenController tc = m_tweenControllers[i];
				if (tc.VoodooDollTransform != null)
				{
					float tweenVal = tc.TweenValue;
					stackedPos = MathUtil.LerpVectorNoClamp(stackedPos, tc.VoodooDollTransform.position, tweenVal);
					// CounterRotate is applied on top of the doll's rotation before blending.
					stackedRot = Quaternion.Lerp(stackedRot, tc.VoodooDollTransform.rotation * tc.CounterRotate, tweenVal);
					stackedScaleLocal = MathUtil.LerpVectorNoClamp(stackedScaleLocal, tc.VoodooDollTransform.localScale, tweenVal);
				}
			}
			
			transform.position = stackedPos;
			transform.rotation = stackedRot;
			// Stacked scale is combined with the tier scale m_localScale through
			// MathUtil.Multiply3.
			transform.localScale = MathUtil.Multiply3(m_localScale, stackedScaleLocal);
		}
	}
	
	/// <summary>
	/// Uses m_currentPortraitRenderer, so SetupUnitFrame must have picked the tier's renderer
	/// first; the CustomPortraitMesh path also needs GameBoard set.
	/// </summary>
	private void UpdatePortrait()
	{
		if (m_cardPortrait != null)
		{
			var customPortraitMesh = m_currentPortraitRenderer.GetComponent<CustomPortraitMesh>();
			if (customPortraitMesh != null)
			{
				// The new shared material is acquired before the previous one is released, and the
				// held reference is then replaced so Cleanup releases the right one.
				var renderMaterialInstance = m_gameBoard.AcquireSharedCardPortraitMaterial(m_cardPortrait.Texture);
				if(m_portraitMaterialInstance != null)
					m_gameBoard.ReleaseSharedCardPortraitMaterial(m_portraitMaterialInstance);
					
				m_portraitMaterialInstance = renderMaterialInstance;

				customPortraitMesh.ApplyMaterialAndTextureCoords(renderMaterialInstance, m_cardPortrait.TextureCoords);
			}
			else
			{
				Debug.LogWarning("CustomPortraitMesh no longer used, should find another way to batch these portraits");
				m_cardPortrait.ApplyToMaterial(m_currentPortraitRenderer.material);
			}
		}
		else
		{
			// With no portrait the texture is cleared instead of left showing the previous unit.
			m_currentPortraitRenderer.material.mainTexture = null;
		}
		
		if (m_cardFullBodyPortrait != null)
		{
			m_cardFullBodyPortrait.ApplyToMaterial(m_portraitRendererBig.material);
		}
		else
		{
			m_portraitRendererBig.material.mainTexture = null;
		}
	}

	/// <summary>
	/// Stores the element and rebuilds the frame from the simulation unit; requires GameBoard, and
	/// if the unit is gone only the stored element changes.
	/// </summary>
	public void UpdateElement(DamageType element)
	{
		m_unitType = element;
		UnitInstance unitInstance = m_gameBoard.BattleSimulation.GetUnit(m_unitId);
		if (unitInstance != null)
		{
			SetupUnitFrame(unitInstance);
		}
	}

	/// <summary>
	/// Keeps at most one status icon: it is created when a buff appears and none exists, and the
	/// first is destroyed when the buff goes away.
	/// </summary>
	public void UpdateBuff(bool hasBuff)
	{
		if (hasBuff && m_statusEffects.Count == 0)
		{
			var tracker = new StatusEffectTracker();
			tracker.AbilityInstanceId = 0;

			var iconGO = new GameObject("Status");
			tracker.IconRenderer = iconGO.AddComponent<SpriteRenderer>();
			iconGO.transform.SetParent(m_statusEffectsRoot, false);
			// Loads the DOTDebuff sprite from Resources for the icon.
			tracker.IconRenderer.sprite = Resources.Load<Sprite>("DOTDebuff");
			m_statusEffects.Add(tracker);
		}
		else if (!hasBuff && m_statusEffects.Count > 0)
		{
			DestroyObject(m_statusEffects[0].IconRenderer.gameObject);
			m_statusEffects.RemoveAt(0);
		}
		m_hasBuff = hasBuff;
	}

	public void StartPreSpawn()
	{
		m_animator.SetTrigger("DoPreSpawn");
	}

	public void DoSpawn()
	{
		// Clearing a pending DoPreSpawn trigger keeps the Animator from replaying the pre-spawn
		// after the spawn has started; the same reset precedes DoInstantSpawn and DoSlamImpact.
		m_animator.ResetTrigger("DoPreSpawn");
		m_animator.SetTrigger("DoSpawn");
	}

	public void DoInstantSpawn()
	{
		m_animator.ResetTrigger("DoPreSpawn");
		m_animator.SetTrigger("DoInstantSpawn");
	}
	
	public void DoSlamImpact()
	{
		m_animator.ResetTrigger("DoPreSpawn");
		m_animator.SetTrigger("DoSlamImpact");
	}

	/// <summary>
	/// Impacts with zero or positive y shake up, negative y shake down; Crit is set first so the
	/// chosen shake state can read it.
	/// </summary>
	public void DoImpact(Vector3 impactDirection, bool crit)
	{
		m_animator.SetBool("Crit", crit);
		
		if (impactDirection.y >= 0)
		{
			m_animator.SetTrigger("DoShakeUp");
		}
		else
		{
			m_animator.SetTrigger("DoShakeDown");
		}
	}
	
	/// <summary>
	/// Duplicates this card with local transform reset and swaps the clone's frame, portrait and
	/// health meter onto shatter materials, matched by which portrait renderer this card currently
	/// uses; the player parts are the default.
	/// </summary>
	public UnitCard CloneForShatterCapture()
	{
		var captureClone = Instantiate(gameObject) as GameObject;
		var unitClone = captureClone.GetComponent<UnitCard>();

		unitClone.UnitId = m_unitId;
		unitClone.transform.localPosition = Vector3.zero;
		unitClone.transform.localRotation = Quaternion.identity;
		unitClone.transform.localScale = Vector3.one;
		
		unitClone.m_frameRenderer.material = m_shatterSpriteMaterial;

		MeshRenderer portraitRenderer = unitClone.m_playerPortraitRenderer;
		SegmentedMeter healthMeter = unitClone.m_playerHealthBar;
		
		if (m_currentPortraitRenderer == m_enemyMinionPortraitRenderer)
		{
			portraitRenderer = unitClone.m_enemyMinionPortraitRenderer;
			healthMeter = unitClone.m_enemyMinionHealthBar;
		}
		else if (m_currentPortraitRenderer == m_enemyNormalPortraitRenderer)
		{
			portraitRenderer = unitClone.m_enemyNormalPortraitRenderer;
			healthMeter = unitClone.m_enemyNormalHealthBar;
		}
		else if (m_currentPortraitRenderer == m_enemyElitePortraitRenderer)
		{
			portraitRenderer = unitClone.m_enemyElitePortraitRenderer;
			// Elite uses the boss health bar, matching SetupUnitFrame.
			healthMeter = unitClone.m_enemyBossHealthBar;
		}
		else if (m_currentPortraitRenderer == m_enemyBossPortraitRenderer)
		{
			portraitRenderer = unitClone.m_enemyBossPortraitRenderer;
			healthMeter = unitClone.m_enemyBossHealthBar;
		}
		
		portraitRenderer.material = m_shatterPortraitMaterial;
		
		if (m_cardPortrait != null)
		{
			// The portrait is applied after assigning the shatter material so it lands on the
			// clone's material instance.
			m_cardPortrait.ApplyToMaterial(portraitRenderer.material);	
		}

		healthMeter.MeshRenderer.material = m_shatterHealthBarMaterial;
		// Full fill with a transparent color and zero UV.
		healthMeter.SetFillPercent(1f, new Color(0f, 0f, 0f, 0f), new Vector2(0, 0));

		return unitClone;
	}

	/// <summary>
	/// Enemy bosses shatter only on the last board of the battle and otherwise escape; elites
	/// always shatter; forceFlee makes any enemy use the boss escape; players and normal enemies
	/// use DoDestroy.
	/// </summary>
	public void DoDestroy(bool forceFlee)
	{
		bool useRenderTextureForShatter = false;
		RenderTexture renderTextureToUseForShatter = null;
		if (!m_playerUnit)
		{
			if (forceFlee)
			{
				m_animator.SetTrigger("DoDestroyBossEscape");
			}
			else
			{
				if (m_unitTier == UnitStrengthTier.Boss)
				{
					// With three boards, index 2 is the last board; earlier indexes make the boss
					// escape.
					bool isLastBoardInBattle = m_gameBoard.BattleSimulation.ActiveBoardIndex >= m_gameBoard.BattleSimulation.NumBoards - 1;
					if (isLastBoardInBattle)
					{
						useRenderTextureForShatter = true;
						renderTextureToUseForShatter =
							m_gameBoard.SimulationMaster.BattleCardRenderFarm.CreateRenderTextureForUnitCard(this);
						m_animator.SetTrigger("DoDestroyBoss");
					}
					else
					{
						m_animator.SetTrigger("DoDestroyBossEscape");
					}
				}
				else if (m_unitTier == UnitStrengthTier.Elite)
				{
					useRenderTextureForShatter = true;
					renderTextureToUseForShatter =
						m_gameBoard.SimulationMaster.BattleCardRenderFarm.CreateRenderTextureForUnitCard(this);
					m_animator.SetTrigger("DoDestroyElite");
				}
				else if (m_unitTier == UnitStrengthTier.Minion)
				{
					m_animator.SetTrigger("DoDestroyMinion");
				}
				else
				{
					m_animator.SetTrigger("DoDestroy");
				}
			}
		}
		else
		{
			m_animator.SetTrigger("DoDestroy");
		}

		// bring forward the Z
		transform.localPosition = MathUtil.ChangeZ(transform.localPosition, -0.2f);

		if (useRenderTextureForShatter)
		{
			if (m_shatterPieces != null && m_shatterPieces.Length > 0)
			{
				foreach (var shrapnel in m_shatterPieces)
				{
					// Every piece shows the same render texture captured from this card before the
					// animation moves it.
					shrapnel.materials[0].mainTexture = renderTextureToUseForShatter;
				}
			}
		}
	}

	public void SetBig(bool big)
	{
	}

	/// <summary>
	/// Ready drives the Animator, while HasValidAttackTarget also picks the label's font material.
	/// </summary>
	public void SetReady(bool ready, bool canAttack)
	{
		m_animator.SetBool("Ready", ready);
		m_animator.SetBool("HasValidAttackTarget", canAttack);
		
		if (m_readyToAttackLabel != null)
		{
			m_readyToAttackLabel.fontSharedMaterial = canAttack? m_readyToAttackTargetMaterial : m_readyToAttackNoTargetMaterial;
		}
	}

	/// <summary>
	/// Full refresh from the simulation; logs a warning and leaves everything unchanged when the
	/// unit id is not found.
	/// </summary>
	public void UpdateAllInfo()
	{
		UnitInstance unit = m_gameBoard.BattleSimulation.GetUnit(m_unitId);
		if (unit == null)
		{
			Debug.LogWarning("Cant update unit info, unit not found for unitId " + m_unitId);
			return;
		}

		m_unitId = unit.Id;
		m_unitType = unit.UnitTypeFinal;
		// Tier must be stored before SetupUnitFrame, which picks the enemy health bar and portrait
		// from m_unitTier.
		m_unitTier = unit.StatsCard.StrengthTier;
		m_playerUnit = unit.IsPlayerUnit;
		m_helperUnit = unit.StatsCard.Helper;
		m_maxHealth = unit.MaxHealthFinal;
		m_currentHealth = unit.CurrentHealth;
		m_currentArmor = unit.StatsCard.ArmorAmount;
		m_currentBarrier = unit.StatsCard.BarrierAmount;
		m_currentATB = unit.AttackTimer;
		m_tilePosition = unit.TilePosition;

		m_animator.SetBool("Shiny", unit.StatsCard.Shiny);

		SetupUnitFrame(unit);

		var abilityInstance = unit.ActiveAbility;
		UpdateAbilityCharge(abilityInstance != null ? (float)abilityInstance.ChargeTimer : 0f);

		UpdateATB((float)unit.AttackTimer, (float)(unit.StatsCard.HasteMeterAmount * unit.MetaData.ActionSpeed));
		// UpdateHealth divides by m_maxHealth, so max health is set above before this call.
		UpdateHealth((uint)unit.CurrentHealth, (uint)unit.StatsCard.ArmorAmount, (uint)unit.StatsCard.BarrierAmount);

		var advanceAnimationEvents = GetComponent<AdvancedAnimatorEvents>();
		if (advanceAnimationEvents != null)
		{
			// Passes the element's color to the animator event helper as the "element" variable,
			// when that component exists.
			advanceAnimationEvents.SetUserVariable("element", BattleConstants.GetTypeColor(unit.UnitTypeFinal));
		}
		
		// Runs after SetupUnitFrame so the portrait goes to the renderer chosen for the tier.
		UpdatePortrait();
	}

	/// <summary>
	/// AbilityReady becomes true only at a charge of 1 or more.
	/// </summary>
	public void UpdateAbilityCharge(float pct)
	{
		m_animator.SetBool("AbilityReady", pct >= 1f);
	}

	public void UpdateATB(float pct, float haste)
	{
		m_atbPctCurrent = pct;
		m_hastePctCurrent = haste;
		UpdateCombinedMeters();
	}

	/// <summary>
	/// Converts health, armor and barrier into fractions of max health and scales them down
	/// together if they exceed a full bar. Example: max 100 with 80, 30 and 10 sums to 1.2, giving
	/// about 0.667, 0.25 and 0.083.
	/// </summary>
	public void UpdateHealth(uint currHealth, uint currArmor, uint currBarrier)
	{
		m_currentHealth = currHealth;
		m_currentArmor = currArmor;
		m_currentBarrier = currBarrier;
		
		float hpPct = (float)currHealth / (float)m_maxHealth;
		float armorPct = (float)currArmor / (float)m_maxHealth;
		float barrierPct = (float)currBarrier / (float)m_maxHealth;
		float total = hpPct + armorPct + barrierPct;

		if (total > 1f)
		{
			float normalizedHP = hpPct / total;
			float normalizedArmor = armorPct / total;
			float normalizedBarrier = barrierPct / total;
			hpPct = normalizedHP;
			armorPct = normalizedArmor;
			barrierPct = normalizedBarrier;
		}
		
		m_bleedTarget = hpPct;
		// Taking damage keeps the bleed at its previous higher value so Update can drain it
		// visibly; the bleed never drops here.
		m_bleedPctCurrent = Mathf.Max(m_bleedPctCurrent, m_bleedTarget);
		
		m_armorPctCurrent = armorPct;
		m_barrierPctCurrent = barrierPct;
		m_healthPctCurrent = hpPct;

		if (m_playerUnit)
		{
			// Integer form of health below 40 percent: with max 500, health 199 triggers the
			// low-health tutorial event and 200 does not.
			if (m_currentHealth * 100 < m_maxHealth * 40)
			{
				m_gameBoard.SimulationMaster.TutorialManager.OnJITTutorialEvent("JITLowHealth");
			}
		}
		
		UpdateCombinedMeters();
	}
	
	/// <summary>
	/// Packs cumulative thresholds into one color: red is health, green health plus armor, blue
	/// health plus armor plus barrier, alpha the bleed. With 0.667, 0.25 and 0.083 that is 0.667,
	/// 0.917 and 1.0.
	/// </summary>
	private void UpdateCombinedMeters()
	{
		// update health and armor/barrier bars
		Color meterColor = new Color(m_healthPctCurrent,
			m_healthPctCurrent + m_armorPctCurrent,
			m_healthPctCurrent + m_armorPctCurrent + m_barrierPctCurrent,
			m_bleedPctCurrent);
		
		m_currentHealthBar.SetColor(meterColor);

		if (m_playerUnit)
		{
			m_playerActionBar.SetColor(new Color(0, 0, 0, 0));
			// The UV1 range starts at the attack timer and extends by the haste amount.
			m_playerActionBar.SetUV1(new Vector2(m_atbPctCurrent, m_atbPctCurrent + m_hastePctCurrent));
		}
	}

	/// <summary>
	/// Selects meter, portrait renderer, back sprite, frame sprite and scale for the unit's side,
	/// tier and element, then shows only the selected parts.
	/// </summary>
	public void SetupUnitFrame(UnitInstance ui)
	{
		DamageType elementType = ui.UnitTypeFinal;
		bool isPlayer = ui.IsPlayerUnit;
		bool isShiny = ui.StatsCard.Shiny;
		UnitStrengthTier tier = ui.StatsCard.StrengthTier;

		Sprite backgroundSprite = null;

		m_playerActionBar.gameObject.SetActive(isPlayer);
		// Cleared here; the next UpdateAbilityCharge sets it again.
		m_animator.SetBool("AbilityReady", false);
		
		if (isPlayer)
		{
			m_currentHealthBar = m_playerHealthBar;
			m_currentPortraitRenderer = m_playerPortraitRenderer;
			backgroundSprite = isShiny ? m_frameBackPlayerFoil : m_frameBackPlayer;
		}
		else
		{
			// Enemy meter and portrait are chosen from the stored m_unitTier, while the frame
			// sprite and scale below use the unit's own tier.
			if (m_unitTier == UnitStrengthTier.Minion)
			{
				m_currentHealthBar = m_enemyMinionHealthBar;
				m_currentPortraitRenderer = m_enemyMinionPortraitRenderer;
				backgroundSprite = m_frameBackMinion;
			}
			else if (m_unitTier == UnitStrengthTier.Normal)
			{
				m_currentHealthBar = m_enemyNormalHealthBar;
				m_currentPortraitRenderer = m_enemyNormalPortraitRenderer;
				backgroundSprite = m_frameBackNormal;
			}
			else if (m_unitTier == UnitStrengthTier.Elite)
			{
				m_currentHealthBar = m_enemyBossHealthBar;
				m_currentPortraitRenderer = m_enemyElitePortraitRenderer;
				backgroundSprite = m_frameBackElite;
			}
			else if (m_unitTier == UnitStrengthTier.Boss)
			{
				m_currentHealthBar = m_enemyBossHealthBar;
				m_currentPortraitRenderer = m_enemyBossPortraitRenderer;
				backgroundSprite = m_frameBackBoss;
			}
			else
			{
				Debug.LogError("Should not be here");
			}
		}
		
		m_frameBackRenderer.sprite = backgroundSprite;

		m_playerHealthBar.gameObject.SetActive(m_currentHealthBar == m_playerHealthBar);
		m_enemyMinionHealthBar.gameObject.SetActive(m_currentHealthBar == m_enemyMinionHealthBar);
		m_enemyNormalHealthBar.gameObject.SetActive(m_currentHealthBar == m_enemyNormalHealthBar);
		m_enemyBossHealthBar.gameObject.SetActive(m_currentHealthBar == m_enemyBossHealthBar);

		// Meters are reset to full with a transparent color; the real values arrive through
		// UpdateCombinedMeters.
		m_currentHealthBar.SetFillPercent(1f, new Color(0f, 0f, 0f, 0f), new Vector2(0, 0));
		m_playerActionBar.SetFillPercent(1f, new Color(0f, 0f, 0f, 0f), new Vector2(0, 0));

		m_helperRenderer.gameObject.SetActive(m_helperUnit);
		
		m_playerPortraitRenderer.gameObject.SetActive(m_currentPortraitRenderer == m_playerPortraitRenderer);
		m_enemyMinionPortraitRenderer.gameObject.SetActive(m_currentPortraitRenderer == m_enemyMinionPortraitRenderer);
		m_enemyNormalPortraitRenderer.gameObject.SetActive(m_currentPortraitRenderer == m_enemyNormalPortraitRenderer);
		m_enemyElitePortraitRenderer.gameObject.SetActive(m_currentPortraitRenderer == m_enemyElitePortraitRenderer);
		m_enemyBossPortraitRenderer.gameObject.SetActive(m_currentPortraitRenderer == m_enemyBossPortraitRenderer);

		Vector3 scale = Vector3.one;
		if (isPlayer)
		{
			m_frameRenderer.sprite = (isShiny ? m_playerFramesFoil : m_playerFramesNormal).GetSpriteForType(elementType);
			scale = m_playerScale;
		}
		else
		{
			if (tier == UnitStrengthTier.Minion)
			{
				m_frameRenderer.sprite = m_enemyFramesMinion.GetSpriteForType(elementType);
				scale = m_enemyMinionScale;
			}
			else if (tier == UnitStrengthTier.Normal)
			{
				m_frameRenderer.sprite = m_enemyFramesNormal.GetSpriteForType(elementType);
				scale = m_enemyNormalScale;
			}
			else if (tier == UnitStrengthTier.Elite)
			{
				m_frameRenderer.sprite = m_enemyFramesElite.GetSpriteForType(elementType);
				scale = m_enemyEliteScale;
			}
			else if (tier == UnitStrengthTier.Boss)
			{
				m_frameRenderer.sprite = m_enemyFramesBoss.GetSpriteForType(elementType);
				scale = m_enemyBossScale;
			}
			else
			{
				Debug.LogWarning("Could not find frame for unit tier " + tier);
			}
		}

		// The tier scale is stored as well as applied, so later tween evaluations keep it.
		m_localScale = scale;
		transform.localScale = scale;
	}

	private void DeathAnimAlmostDone()
	{
		if (OnDeathAlmostFinished != null) OnDeathAlmostFinished(this);
	}
	
	private void DeathAnimDone()
	{
		if (OnDeathFinished != null) OnDeathFinished(this);
	}
	
	private void SlamImpactAnimDone()
	{
		if (OnSlamImpactFinished != null) OnSlamImpactFinished(this);
	}
	
	private void PlayScorchDecalAnimationCB()
	{
		// Spawns the ExplosionScorch effect under the game board at this card's position moved to
		// Z layer 0.
		var scorchEffect = m_gameBoard.SimulationMaster.EffectFactory.CreateNewEffect<SpecialEffectBase>("ExplosionScorch");
		
		scorchEffect.transform.SetParent(m_gameBoard.transform, false);
		scorchEffect.transform.localPosition = m_gameBoard.MoveLocalPointToZLayer(transform.localPosition, 0f);
	}

	private void OnDestroy()
	{
		if (OnDestroyed != null) OnDestroyed(this);
		// Clearing the event after raising it keeps its subscribers from being held by a destroyed
		// card.
		OnDestroyed = null;
		Cleanup();
	}

	/// <summary>
	/// Releases the shared portrait material and disposes both portraits; fields are nulled so a
	/// second call does nothing.
	/// </summary>
	public void Cleanup()
	{
		if(m_portraitMaterialInstance != null)
		{
			m_gameBoard.ReleaseSharedCardPortraitMaterial(m_portraitMaterialInstance);
			m_portraitMaterialInstance = null;
		}
		
		if (m_cardPortrait != null)
		{
			m_cardPortrait.Dispose();
			m_cardPortrait = null;
		}
		
		if (m_cardFullBodyPortrait != null)
		{
			m_cardFullBodyPortrait.Dispose();
			m_cardFullBodyPortrait = null;
		}
	}
	
	/// <summary>
	/// One layer in a card's tween stack; it only affects the card through EvaluateTweenStack.
	/// </summary>
	public class TweenController
	{
		public UnitCard Host;
		public Vector3 GroundedPositionWorld;
		public Quaternion GroundedRotationWorld;
		public Vector3 GroundedScaleLocal;
		/// <summary>
		/// Transform the layer blends toward; while null the layer is skipped during evaluation.
		/// </summary>
		public Transform VoodooDollTransform;
		public Quaternion CounterRotate;
		/// <summary>
		/// Blend weight toward the doll transform; 0 keeps the layers below, 1 follows the doll,
		/// and values outside that range extrapolate position and scale.
		/// </summary>
		public float TweenValue;

		/// <summary>
		/// Removes this layer from its host's stack; a null host makes this a no-op.
		/// </summary>
		public void Release()
		{
			if (Host != null)
			{
				Host.DestroyTweenController(this);
			}
		}
		
		/// <summary>
		/// Makes this layer the base by dropping every layer below it.
		/// </summary>
		public void TakeExclusiveControl()
		{
			if (Host != null)
			{
				Host.SetTweenControllerAsBase(this);
			}
		}
	}
}
