using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Interface for the game board visual, which manages the visual process for both
/// sides of the battleboard, which consist of a number of "tiles" a unit can be placed on.
/// 
/// Some points of note:
/// - Tile 0,0 is Front Left for Player, Back Left for Enemy (from the Player's Perspective - Both for Player and Enemy Formations)
/// - A unit card has a different Z layer based on their status.
/// 		- Normal: 0
/// 		- Active: -0.2 (in front of normal ones)
/// 		- In Menu: -0.7
/// 		- Behind: 0.5 (in back of the normal ones, when behind another unit)
/// </summary>
public class GameBoardVisual : MonoBehaviour
{
	/// <summary>
	/// Delegate used when a swap animation is finished, so it can started a new one or defer the turn back to the player.
	/// </summary>
	public delegate void BoardSwapDelegate();
	
	/// <summary>
	/// More negative z is closer to the camera, so these run from the front (intro fade) to the
	/// back (the board).
	/// </summary>
	public const float LayerIntroFade = -2.5f;
	public const float LayerUnitDetails = -0.8f;
	public const float LayerUIGadgets = -0.7f;
	public const float LayerUIFrame = -0.6f;
	public const float LayerDamageNumbers = -1.2f;
	public const float LayerAnnouncements = -0.5f;
	public const float LayerSpecialEffects = -0.4f;
	public const float LayerMoveArrow = -0.3f;
	public const float LayerActiveUnitCard = -0.2f;
	public const float LayerTileConfirmSelector = -0.11f;
	public const float LayerTileSelector = -0.1f;
	public const float LayerBoardPauseFade = -0.05f;
	public const float LayerUnitCard = 0;
	public const float LayerBoard = 0.1f;
	
	[SerializeField]
	private GameObject m_unitCardPrefab;

	[SerializeField]
	private GameObject m_contextMenuPrefab;

	[SerializeField]
	private float m_pathingDotFrequency = 2; // times per second

	[SerializeField]
	private float m_pathingDotSpeed = 1; // tiles per second

	[SerializeField]
	private GameObject m_pathingRoadPrefab;

	[SerializeField]
	private GameObject m_pathingFlagPrefab;

	[SerializeField]
	private Material m_standardCardPortraitMaterial;

	[SerializeField]
	private Sprite m_pathingDotValid;

	[SerializeField]
	private Sprite m_pathingDotInvalid;

	[SerializeField]
	private float m_tileWidth;

	[SerializeField]
	private float m_tileHeight;
	
	private Vector3 m_playerTileFrontLeftPosition;
	private Vector3 m_playerTileBackRightPosition;
	private Vector3 m_enemyTileFrontLeftPosition;
	private Vector3 m_enemyTileBackRightPosition;
	
	private Animator m_animator;
	private MoveDestinationFlag m_moveFlag;
	private List<SpriteRenderer> m_pathRoadBank;
	private List<Vector2i> m_validMoveTiles;
	private RadialContextMenu2 m_radialMenu;
	private Dictionary<uint, UnitCard> m_unitCardMap;
	private BattleSimulation m_battleSimulation;
	private SimulationMaster m_simulationMaster;
	private uint m_enemyBoardIndex;

	private GameBoardListener m_listener;
	private Dictionary<Material, int> m_cardPortraitMaterialInstances;
	
	public BattleSimulation BattleSimulation
	{
		get { return m_battleSimulation; }
		set { m_battleSimulation = value; }
	}
	
	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}
	
	public GameBoardListener Listener
	{
		get { return m_listener; }
		set { m_listener = value; }
	}

	// When a unit is first tapped this stores its details until it is released again.
	// If it is moved past a certain distance it probably means the unit is being dragged.
	// If it is released without being moved it means the unit was tapped.
	// Right then we check the tile to see if it contains the unit we tapped
	// We store the unit on tap unit rather than the tile because the player might move it around.
	
	private enum TouchState
	{
		/// <summary>
		/// None is idle. SuPressed waits for a release or for actions to become committable.
		/// JustPressed decides between tap, hold and drag. ContextMenu shows the radial menu, and
		/// Dragging plans a move path.
		/// </summary>
		None,
		SuPressed,
		JustPressed,
		Dragging,
		ContextMenu
	}
	
	private uint m_selectedUnitId;
	private Vector2i m_hoverTile;
	
	private List<Vector2i> m_movementPriorities;
	private List<Vector2i> m_movementPath;
	private Vector2i m_currentMoveDestinationTile;
	private bool m_pathValid;
	private bool m_actionsCommitable;
	
	private TouchState m_touchState;
	private Vector2i m_touchStartTile; // even if m_touchState is out of bounds
	private float m_remainingHoldTime;
	private Vector3 m_touchStartLocal;
	private uint m_touchStartBoardIndex;
	private uint m_touchStartUnitId;
	
	public const float HoldTime = 0.25f;
	public const float HoldPositionTolerance = 0.5f; // in tile units.
	
	private bool m_inputEnabled;
	private bool m_movementAllowed;
	private bool m_horizontalMovementAllowed;
	private uint m_uniqueMoveAllowedUnit;
	private Vector2i m_uniqueMoveAllowedDestination;
	private Vector2i? m_uniquePassThroughTile;

	/// <summary>
	/// Called when riding on the unity Instantiate method. 
	/// Initializes the bankable stuff and other structures.
	/// </summary>
	void Awake()
	{
		m_animator = GetComponent<Animator>();
		
		// Save these, since they won't change.
		m_playerTileFrontLeftPosition = transform.FindChild("MarkerPlayerTileFrontLeft").localPosition;
		m_playerTileBackRightPosition = transform.FindChild("MarkerPlayerTileBackRight").localPosition;
		m_enemyTileFrontLeftPosition = transform.FindChild("MarkerEnemyTileFrontLeft").localPosition;
		m_enemyTileBackRightPosition = transform.FindChild("MarkerEnemyTileBackRight").localPosition;
		
		// Bank the instances so we don't have to instantiate all the time.
		m_pathRoadBank = new List<SpriteRenderer>();
		m_validMoveTiles = new List<Vector2i>();
		m_movementAllowed = true;
		m_horizontalMovementAllowed = true;
		m_uniqueMoveAllowedUnit = 0;
		m_uniqueMoveAllowedDestination = new Vector2i(-1, -1);
		
		// Create and configure the radial menu.
		m_cardPortraitMaterialInstances = new Dictionary<Material, int>();
		
		var menuInstance = GameUtil.InstantiateScale(m_contextMenuPrefab);
		m_radialMenu = menuInstance.GetComponent<RadialContextMenu2>();
		
		m_radialMenu.transform.parent = transform;
		m_radialMenu.transform.localPosition = new Vector3(0,0,LayerUIGadgets);
		m_radialMenu.Hide();
		
		GameObject moveFlagObject = GameUtil.InstantiateScale(m_pathingFlagPrefab);
		m_moveFlag = moveFlagObject.GetComponent<MoveDestinationFlag>();
		m_moveFlag.transform.parent = transform;
		m_moveFlag.transform.localPosition = new Vector3(0,0,LayerUIGadgets);
		m_moveFlag.gameObject.SetActive(false);;
		
		// Board 1 is the enemy until Reset or SwitchEnemyBoard changes it.
		m_enemyBoardIndex = 1;
		
		// Other stuff
		m_unitCardMap = new Dictionary<uint, UnitCard>();
		m_touchState = TouchState.None;
		m_touchStartTile = BattleConstants.NullVector2i;
		m_touchStartBoardIndex = 0;
		m_selectedUnitId = 0;
		m_hoverTile = BattleConstants.NullVector2i;
		m_movementPriorities = new List<Vector2i>();
		m_movementPath = new List<Vector2i>();
		m_currentMoveDestinationTile = BattleConstants.NullVector2i;
		m_actionsCommitable = true;
		m_inputEnabled = true;
	}
	
	/// <summary>
	/// Called right before the scene starts to run.
	/// </summary>
	void Start()
	{
		// GameBoard will handle this via Reset or SetBattleSimulation.
	}
	
	public bool AllowClientCheating()
	{
		// Enemy units can be dragged only when the server type is neither Live nor Staging.
		return NetConfig.SERVER_TYPE != NetConfig.ServerType.Live &&  NetConfig.SERVER_TYPE != NetConfig.ServerType.Staging;
	}
	
	/// <summary>
	/// Shares one material instance per texture and counts its users. For example, two cards with
	/// the same texture get the same instance with a count of 2.
	/// </summary>
	public Material AcquireSharedCardPortraitMaterial(Texture texture)
	{
		Material retMaterial = null;
		int refCount = 0;
		
		// This is a linear scan by mainTexture. Each texture gets only one entry here, because the
		// instance is reused once it exists.
		foreach (KeyValuePair<Material, int> entry in m_cardPortraitMaterialInstances)
		{
			if (entry.Key.mainTexture == texture)
			{
				retMaterial = entry.Key;
				refCount = (int)entry.Value;
			}
		}
		
		if (retMaterial == null)
		{	
			retMaterial = Instantiate(m_standardCardPortraitMaterial) as Material;
			retMaterial.mainTexture = texture;
		}

		m_cardPortraitMaterialInstances[retMaterial] = refCount + 1;
		
		return retMaterial;
	}
	
	public void ReleaseSharedCardPortraitMaterial(Material material)
	{
		// Releasing a material that is not in the map does nothing. The entry is dropped when its
		// count reaches zero.
		if (m_cardPortraitMaterialInstances.ContainsKey(material))
		{
			int refCount = (int)m_cardPortraitMaterialInstances[material];
			--refCount;
			if (refCount <= 0)
			{
				m_cardPortraitMaterialInstances.Remove(material);
			}
			else
			{
				m_cardPortraitMaterialInstances[material] = refCount;
			}
		}
	}
	
	/// <summary>
	/// Shows the path with dots along it to indicate intended movement to the user.
	/// </summary>
	/// <param name="path">Path.</param>
	public void ShowPath(List<Vector2i> path, uint boardIndex)
	{
		float t = Time.time;
		// "Frequency" is in seconds, so one about 100ms a dot. Time.time is in seconds after the game starts.
		float dotTimeFrequency = 1.0f / m_pathingDotFrequency;
		// This is Time.time modulo the dot period. With a frequency of 2 the period is 0.5 s, so
		// at t = 3.7 the offset is 0.2 and the dots slide forward along the path as time advances.
		float dotTimeOffset = t - Mathf.Floor(t / dotTimeFrequency) * dotTimeFrequency;
		// "Frequency" is tiles per second. The dot speed is the tile speed divided by the time per dot, i.e., frequency.
		float dotSpendPerDotFrequency = m_pathingDotSpeed * dotTimeFrequency;
		
		int dotEmitted = 0;

		if (path != null && path.Count > 0)
		{
			Vector3 destinationLocalPosition = GetLocalPositionForTile(boardIndex, path[path.Count - 1]);
			m_moveFlag.gameObject.SetActive(true);
			// The flag sits at -0.71, just in front of LayerUIGadgets (-0.7), so it is drawn over
			// the path dots.
			m_moveFlag.transform.localPosition = MoveLocalPointToZLayer(destinationLocalPosition, -0.71f);
			
			// Both values must be positive. Otherwise distance never grows and the while loop
			// below never ends.
			if (dotSpendPerDotFrequency > 0 && dotTimeFrequency > 0)
			{
				float distance = dotTimeOffset * m_pathingDotSpeed;
				for (int i = 0; i < path.Count-1; i++)
				{
					Vector2i currentTile = path[i];
					Vector2i nextTile = path[i+1];
					Vector3 currentTileLocalPos = GetLocalPositionForTile(boardIndex, currentTile);
					Vector3 nextTileLocalPos = GetLocalPositionForTile(boardIndex, nextTile);
					float lineLocalLength = (currentTileLocalPos - nextTileLocalPos).magnitude;
					
					while (distance < lineLocalLength)
					{
						// The dot pool only grows. Dots not used this frame are switched off at
						// the end instead of being destroyed.
						if (m_pathRoadBank.Count <= dotEmitted)
						{
							GameObject gameObj = GameUtil.InstantiateScale(m_pathingRoadPrefab.gameObject);
							gameObj.transform.parent = this.transform;
							gameObj.SetActive(false);
							
							SpriteRenderer sprite = gameObj.GetComponent<SpriteRenderer>();
							sprite.color = new Color(1,1,1,1);
							
							m_pathRoadBank.Add(sprite);
						}
						
						SpriteRenderer pathSprite = m_pathRoadBank[dotEmitted];
						dotEmitted++;
						
						Vector3 pathLocalPos = Vector3.Lerp(currentTileLocalPos, nextTileLocalPos, distance/lineLocalLength);
						
						pathSprite.gameObject.SetActive(true);
						pathSprite.sprite = m_pathValid ? m_pathingDotValid : m_pathingDotInvalid;
						pathSprite.transform.localPosition = MoveLocalPointToZLayer(pathLocalPos, LayerUIGadgets);
						
						// Move the distance forward for the next dot.
						distance += dotSpendPerDotFrequency;
					}
					
					// Remove the line's distance from the offset
					distance -= lineLocalLength;
				}
			}
		}
		else
		{
			// A null or empty path hides the flag and, through the loop below, every dot. A
			// one-tile path shows only the flag.
			m_moveFlag.gameObject.SetActive(false);
		}
		
		// Disable all unused path pieces
		for (int i = dotEmitted; i < m_pathRoadBank.Count; i++)
		{
			m_pathRoadBank[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows the context menu around the specified unit at the specified game position.
	/// </summary>
	/// <param name="unitId">Unit identifier.</param>
	/// <param name="localPos">Local position.</param>
	public void ShowContextMenu(uint unitId, Vector3 localPos)
	{
		// A unit id of 0 hides the menu instead of showing it.
		if (unitId == 0)
		{
			m_radialMenu.Hide();
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventContextMenuHidden");
		}
		else
		{
			m_radialMenu.transform.localPosition = localPos;
			m_radialMenu.Show();
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventContextMenuShown", unitId);
			
			// The ability state is read from m_touchStartUnitId, not from the unitId argument.
			UnitInstance unitInstance = m_battleSimulation.GetUnit(m_touchStartUnitId);
			if (unitInstance != null)
			{
				AbilityBase ability = unitInstance.ActiveAbility;
				
				m_radialMenu.SetAbilityEnabled(unitInstance.IsPlayerUnit && unitInstance.ActiveAbility != null);
				if (unitInstance.IsPlayerUnit && ability != null)
				{
					Fx abilityCost = Fx.FromInt((int)ability.MetaData.ActionPointCost);
					Fx superPoints = unitInstance.Owner.SuperPoints;
					bool hasEnoughPoints = superPoints >= abilityCost;

					// Uses count as enough only when the charge is also ready.
					bool hasEnoughUses = ability.IsChargeReady && ability.HasEnoughUsesToCast;
					
					m_radialMenu.SetAbilityReady(ability.IsChargeReady && hasEnoughPoints && hasEnoughUses, hasEnoughUses, hasEnoughPoints);
					m_radialMenu.SetAbilityProgress((float)ability.ChargeTimer, (int)ability.MetaData.ActionPointCost, ability.RemainingUses);
				}
				
				m_radialMenu.SetBuffsEnabled(false);
				m_radialMenu.SetDetailsEnabled(true);
			}
		}
	}
	
	public UnitCard GetUnitCard(uint unitId)
	{
		UnitCard foo = null;
		if (m_unitCardMap.TryGetValue(unitId, out foo))
		{
			return foo;
		}
		else
		{
			return null;
		}
	}
	
	public UnitCard GetOrCreateUnitCard(uint unitId)
	{
		var card = GetUnitCard(unitId);
		if (card == null)
		{
			// Cards start on LayerUnitCard (z 0). A card is registered even when its unit is
			// missing, in which case it gets no portraits and no info update.
			var go = GameUtil.InstantiateScale(m_unitCardPrefab);
			
			go.transform.parent = transform;
			go.transform.localPosition = MathUtil.ChangeZ(go.transform.localPosition, 0);
			
			card = go.GetComponent<UnitCard>();
			card.UnitId = unitId;
			card.GameBoard = this;
			
			UnitInstance unitInstance = m_battleSimulation.GetUnit(unitId);
			if (unitInstance != null)
			{
				
				// Both portraits load asynchronously and are set on the card when they arrive. The
				// last flag selects the full-body portrait.
				CardPortrait.CreateAsync(unitInstance.MetaData.MetaId, false, false, false, this,
						delegate(CardPortrait cp)
					{
						card.CardPortrait = cp;
					});
				CardPortrait.CreateAsync(unitInstance.MetaData.MetaId, false, false, true, this,
						delegate(CardPortrait cp)
					{
						card.CardFullBodyPortrait = cp;
					});
				
				card.UpdateAllInfo();
			}
			
			m_unitCardMap.Add(unitId, card);
		}

		return card;
	}
	
	/// <summary>
	/// Destroys the given unit card instance.
	/// </summary>
	/// <param name="unitId">Unit instance the card belongs to.</param>
	public void DestroyUnitCard(uint unitId)
	{
		var card = GetUnitCard(unitId);
		if (card != null)
		{
			// The card leaves the map before it is destroyed, so lookups never return a card that
			// is being torn down.
			m_unitCardMap.Remove(unitId);
			card.Cleanup();
			DestroyObject(card.gameObject);
		}
	}
	
	/// <summary>
	/// Sets the attack mode.
	/// </summary>
	/// <param name="attackMode">If set to <c>true</c> attack mode.</param>
	public void SetAttackMode(bool attackMode)
	{
	}
	
	/// <summary>
	/// Gets the local position relative to the gameboard marker for the specified tile position.
	/// </summary>
	/// <returns>The local position for tile.</returns>
	/// <param name="tilePosition">Tile position.</param>
	public Vector3 GetLocalPositionForTile(TilePosition tilePosition)
	{
		return GetLocalPositionForTile(tilePosition.boardIndex, new Vector2i(tilePosition.x, tilePosition.y));
	}
	
	/// <summary>
	/// Gets the local position relative to the gameboard marker for the specified tile position.
	/// </summary>
	public Vector3 GetLocalPositionForTile(uint boardIndex, Vector2i tile)
	{
		Vector3 boardFrontLeftPosition;
		Vector3 boardBackRightPosition;
		if (boardIndex == 0)
		{
			boardFrontLeftPosition = m_playerTileFrontLeftPosition;
			boardBackRightPosition = m_playerTileBackRightPosition;
		}
		else
		{
			boardFrontLeftPosition = m_enemyTileFrontLeftPosition;
			boardBackRightPosition = m_enemyTileBackRightPosition;
		}
		
		// The two markers sit on the centres of tile 0 and tile 2, so half their span is one tile
		// step. For example, front-left x 0 and back-right x 4 give a step of 2, so tiles 0, 1 and
		// 2 land at x 0, 2 and 4. Z is always 0 here; callers move the result to a layer
		// themselves.
		Vector3 gap = (boardBackRightPosition - boardFrontLeftPosition) * 0.5f; // the position of the unit relative to its initial position
		Vector3 localPos = new Vector3(boardFrontLeftPosition.x+gap.x*tile.x, boardFrontLeftPosition.y+gap.y*tile.y, 0);
		
		return localPos;
	}
	
	public Rect GetLocalRectForTile(uint boardIndex, Vector2i tile)
	{
		Vector3 boardFrontLeftPosition;
		Vector3 boardBackRightPosition;
		if (boardIndex == 0)
		{
			boardFrontLeftPosition = m_playerTileFrontLeftPosition;
			boardBackRightPosition = m_playerTileBackRightPosition;
		}
		else
		{
			boardFrontLeftPosition = m_enemyTileFrontLeftPosition;
			boardBackRightPosition = m_enemyTileBackRightPosition;
		}
		
		Vector3 gap = (boardBackRightPosition - boardFrontLeftPosition) * 0.5f; // the position of the unit relative to its initial position
		Vector3 localPos = new Vector3(boardFrontLeftPosition.x+gap.x*tile.x, boardFrontLeftPosition.y+gap.y*tile.y, 0);
		
		// Height uses the absolute step because the y step is negative on one of the boards.
		Vector2 absGap = new Vector2(gap.x, Mathf.Abs(gap.y));
		
		return new Rect(localPos.x - absGap.x * 0.5f, localPos.y - absGap.y * 0.5f, absGap.x, absGap.y);
	}
	
	/// <summary>
	/// Converts the local game space to a tile position. This is in local space, so the board position is relative to the
	/// game board object, not to the world.
	/// </summary>
	/// <returns><c>true</c>, if local point to tile was converted, <c>false</c> otherwise.</returns>
	/// <param name="localPos">Local position.</param>
	/// <param name="tile">Tile.</param>
	public bool LocalPointToTile(Vector3 localPos, out uint boardIndex, out Vector2i tile)
	{
		float halfTileWidth = m_tileWidth * 0.5f;
		float halfTileHeight = m_tileHeight * 0.5f;
		
		// Compute the tile bounds.
		Vector3 boardPlayerGap = m_playerTileBackRightPosition - m_playerTileFrontLeftPosition; // the position of the unit relative to its initial position
		// Each rect runs from the edge tile centres out by half a tile on every side. The player
		// board uses back-right y as its bottom edge and the enemy board uses front-left y, so the
		// two boards grow in opposite y directions.
		Rect playerRect = new Rect(
			m_playerTileFrontLeftPosition.x - halfTileWidth,
			m_playerTileBackRightPosition.y - halfTileHeight,
			boardPlayerGap.x + m_tileWidth,
			Mathf.Abs(boardPlayerGap.y) + m_tileHeight);
		
		Vector3 boardEnemyGap = m_enemyTileBackRightPosition - m_enemyTileFrontLeftPosition; // the position of the unit relative to its initial position
		Rect enemyRect = new Rect(
			m_enemyTileFrontLeftPosition.x - halfTileWidth,
			m_enemyTileFrontLeftPosition.y - halfTileHeight,
			boardEnemyGap.x + m_tileWidth,
			Mathf.Abs(boardEnemyGap.y) + m_tileHeight);
		
		// The grid is fixed at 3 by 3 here, matching the row cap in SpawnCardsForBoard.
		Vector2i boardDimensions = new Vector2i(3, 3);
		float x = localPos.x;
		float y = localPos.y;
		
		// The player rect is tested first, so where the two rects overlap the point is given to
		// the player board.
		if (playerRect.Contains(new Vector2(x, y)))
		{
			// Player rows are counted down from yMax. For example, with a rect height of 6, a
			// point 3 below yMax gives 3 * 3 / 6 = 1.5, which truncates to row 1. The clamp keeps
			// edge points inside 0..2.
			int boardTileX = Mathf.Clamp((int)((x-playerRect.xMin) * boardDimensions.x / (playerRect.width)), 0, 2);
			int boardTileY = Mathf.Clamp((int)((-y+playerRect.yMax) * boardDimensions.y / (playerRect.height)), 0, 2);
			
			boardIndex = 0;
			tile = new Vector2i(boardTileX, boardTileY);
			return true;
		}
		else
		if (enemyRect.Contains(new Vector2(x, y)))
		{
			int boardTileX = Mathf.Clamp((int)((x-enemyRect.xMin) * boardDimensions.x / (enemyRect.width)), 0, 2);
			int boardTileY = Mathf.Clamp((int)((y-enemyRect.yMin) * boardDimensions.y / (enemyRect.height)), 0, 2);
			
			// The enemy rect always maps to the current enemy board index, whatever board that is.
			boardIndex = m_enemyBoardIndex;
			tile = new Vector2i(boardTileX, boardTileY);
			return true;
		}
		
		// Out of the bounds of the board.
		boardIndex = 0;
		tile = BattleConstants.NullVector2i;
		return false;
	}
	
	/// <summary>
	/// Moves the local point to Z layer. Projects the local point to the world point in the specific z layer considering
	/// the board moves on instance when the background is replaced.
	/// </summary>
	/// <returns>The local point to Z layer.</returns>
	/// <param name="localPos">Local position.</param>
	/// <param name="zLayer">Z layer.</param>
	public Vector3 MoveLocalPointToZLayer(Vector3 localPos, float zLayer)
	{
		// This goes to screen space and back along the camera ray, so an object moved to another z
		// layer still appears over the same point on screen.
		Vector3 worldPos = transform.localToWorldMatrix.MultiplyPoint(localPos);
		Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(worldPos));
		Vector3 worldAtZLayerPos = GameUtil.GetRayIntersectionAtZPlane(ray, zLayer);
		
		return worldAtZLayerPos;
	}
	
	public uint SelectedUnitId
	{
		get
		{
			return m_selectedUnitId;
		}
	}
	
	/// <summary>
	/// Can commit current actions. If this returns false the player could likely not take any action on the battle and
	/// no action should be committed. This is important whenever there is something on display that the user can't interact
	/// with so no action is committed.
	/// Note that this is defaulted to true so don't hesitate to set it to false whenever the actions on the game board are not visible
	/// For instance, during ability animations.
	/// </summary>
	public bool ActionsCommitable
	{
		get
		{
			return m_actionsCommitable;
		}
	}
	
	public Vector2i HoverTile
	{
		get
		{
			return m_hoverTile;
		}
	}
	
	// Get the board that represents the (current) enemy
	public uint EnemyBoardIndex
	{
		get
		{
			return m_enemyBoardIndex;
		}
	}

	
	/// <summary>
	/// Selects the unit with the specified unit id. It moves its unit card to its layer.
	/// </summary>
	/// <param name="unitId">Unit Id.</param>
	public void SelectUnit(uint unitId)
	{
		// These are here to make the code easier to read.
		uint oldSelectedUnitId = m_selectedUnitId;
		uint newSelectedUnitId = unitId;
		
		// Nothing to do here, really.
		if (oldSelectedUnitId == newSelectedUnitId)
			return;
		
		// Move the old selected unit card to its ground z layer.
		if (m_selectedUnitId != 0)
		{
			UnitCard oldSelectedUnitCard = GetUnitCard(m_selectedUnitId);
			if (oldSelectedUnitCard != null)
			{
				oldSelectedUnitCard.transform.localPosition = MathUtil.ChangeZ(oldSelectedUnitCard.transform.localPosition, LayerUnitCard);
			}
		}
		
		m_selectedUnitId = unitId;
		
		// Move the new selected unit card to top z layer.
		if (m_selectedUnitId != 0)
		{
			UnitCard newSelectedUnitCard = GetUnitCard(m_selectedUnitId);
			if (newSelectedUnitCard != null)
			{
				newSelectedUnitCard.transform.localPosition = MathUtil.ChangeZ(newSelectedUnitCard.transform.localPosition, LayerActiveUnitCard);
			}
		}
	}
	
	public bool MovementAllowed
	{
		get { return m_movementAllowed; }
		set { m_movementAllowed = value; }
	}
	
	public bool HorizontalMovementAllowed
	{
		get { return m_horizontalMovementAllowed; }
		set { m_horizontalMovementAllowed = value; }
	}
	
	public uint UniqueMoveAllowedUnit
	{
		get { return m_uniqueMoveAllowedUnit; }
		set { m_uniqueMoveAllowedUnit = value; }
	}
	
	public Vector2i UniqueMoveAllowedDestination
	{
		get { return m_uniqueMoveAllowedDestination; }
		set { m_uniqueMoveAllowedDestination = value; }
	}
	
	public Vector2i? UniquePassThroughTile
	{
		get { return m_uniquePassThroughTile; }
		set { m_uniquePassThroughTile = value; }
	}
	
	/// <summary>
	/// Sets the input enabled. Normal gameplay keeps InputEnabled TRUE. State animation
	/// and cutscene playing should set this to FALSE, and then set it back to TRUE.
	/// </summary>
	/// <param name="inputEnabled">If set to <c>true</c> input enabled.</param>
	public void SetInputEnabled(bool inputEnabled)
	{
		m_inputEnabled = inputEnabled;
		if (!inputEnabled)
		{
			ChangeTouchState(TouchState.None);
		}
	}
	
	/// <summary>
	/// Sets whether the current actions state can be committed. If the game is paused (due to
	/// animations) it is generally not safe to commit it.
	/// </summary>
	/// <param name="actionsCommitable">If set to <c>true</c> actions committable.</param>
	public void SetActionsCommitable(bool actionsCommitable)
	{
		// Only a real change does anything. Turning commits back on while in SuPressed asks the
		// listener again whether the interaction may start, as long as the unit still exists.
		if (m_actionsCommitable != actionsCommitable)
		{
			m_actionsCommitable = actionsCommitable;
			if (!m_actionsCommitable)
			{
				//@NOTE: We don't have any actions to commit at this point.
			}
			else
			{
				if (m_touchState == TouchState.SuPressed)
				{
					// We probably came out of encounter mode, but the touch state
					// is still in su pressed down state, so it's still waiting for us
					// to enter touchstate start.

					if (m_battleSimulation.GetUnit(m_touchStartUnitId) != null)
					{
						var continueFlag = fireUnitInteractionStarted(m_touchStartUnitId);
						if (!continueFlag)
						{
							ChangeTouchState(TouchState.None);
						}
						else
						{
							ChangeTouchState(TouchState.JustPressed);
						}
					}
				}
				
			}
		}
	}
	
	/// <summary>
	/// Cancels the input.
	/// </summary>
	public void CancelInput()
	{
		ChangeTouchState(TouchState.None);
	}
	
	/// <summary>
	/// Spawns the card for the given unit if not already spawned.
	/// </summary>
	/// <param name="unitId">Unit Id.</param>
	public void SpawnCard(uint unitId)
	{
		UnitInstance unitInstance = m_battleSimulation.GetUnit(unitId);
		if (unitInstance != null)
		{
			// Cards are made only for board 0 and the current enemy board. A card that already
			// exists is not moved.
			if (unitInstance.Board.BoardIndex == 0 || unitInstance.Board.BoardIndex == m_enemyBoardIndex)
			{
				UnitCard card = GetUnitCard(unitId);
				if (card == null)
				{
					card = GetOrCreateUnitCard(unitId);
					card.transform.localPosition = GetLocalPositionForTile(unitInstance.Board.BoardIndex, unitInstance.Position);
				}
			}
		}
	}

	
	/// <summary>
	/// Reset this gameboard.
	/// </summary>
	public void Reset()
	{
		// Cancel any started input.
		CancelInput();
		
		// Nobody is selected first.
		m_selectedUnitId = 0;
		
		// With the enemy index at 0, SpawnCard and SpawnCardsForBoard accept only board 0 until
		// SwitchEnemyBoard runs.
		m_enemyBoardIndex = 0;
		
		foreach (var entry in m_unitCardMap)
		{
			DestroyObject(entry.Value.gameObject);
		}
		
		m_unitCardMap.Clear();
	}


	public void SwitchEnemyBoard(uint newEnemyBoardIndex)
	{
		if (m_enemyBoardIndex == newEnemyBoardIndex)
		{
			// Nothing to do if nothing changes.
			return;
		}

		// With an enemy index of 0, set by Reset, no cards are destroyed. Otherwise this removes
		// the cards of the old enemy board and of units that no longer exist, and keeps the player
		// board's cards.
		if (m_enemyBoardIndex > 0)
		{
			// Destroy all enemy cards since they are different.
			List<uint> keysToDestroy = new List<uint>();
			foreach (KeyValuePair<uint, UnitCard> card in m_unitCardMap)
			{
				UnitInstance unit = m_battleSimulation.GetUnit(card.Key);
				if (unit == null || unit.Board.BoardIndex == m_enemyBoardIndex)
				{
					keysToDestroy.Add(card.Key);
				}
			}
			
			// Done separately since the map can't be modified while it is enumerated.
			foreach (uint id in keysToDestroy)
			{
				DestroyUnitCard(id);
			} 
		}
		
		m_enemyBoardIndex = newEnemyBoardIndex;
	}

	
	public void SpawnCardsForBoard(uint boardIndex)
	{
		if (boardIndex == 0 || boardIndex == m_enemyBoardIndex)
		{
			BattleBoard boardInstance = m_battleSimulation.GetBoard(boardIndex);
			if (boardInstance != null)
			{
				// Ugghhhh debug case where the 4th board row was there. Hopefully if this gets implemented this should not be a thing.
				for (uint tileY = 0; tileY < boardInstance.Height && tileY < 3; tileY++)
				{
					for (uint tileX = 0; tileX < boardInstance.Width; tileX++)
					{
						Vector2i currentTile = new Vector2i((int)tileX, (int)tileY);
						uint unitId = boardInstance.GetUnitIdOnTile(currentTile);
						UnitInstance unitInstance = m_battleSimulation.GetUnit(unitId);
						if (unitInstance != null)
						{
							SpawnCard(unitId);
						}
					}
				}
			}
		}
	}
	

	/// <summary>
	/// Plays the board swap animation. When it's finished, the delegate back is called.
	/// </summary>
	public void PlayBoardSwapAnimation()
	{
		// The swap animation runs at the environment's transition speed.
		m_animator.speed = m_simulationMaster.EnvironmentController.TransitionSpeedScale;
		m_animator.SetTrigger("DoBoardSwap");
	}
	
	public event BoardSwapDelegate OnBoardSwapFinished;
	
	/// <summary>
	/// The early return keeps repeated requests for the same state from firing the exit and entry
	/// events twice. The new state is stored before the side effects run.
	/// </summary>
	private void ChangeTouchState(TouchState newState)
	{
		if (m_touchState == newState)
			return;
			
		// Do anything required before transitioning to new state:
		TouchState oldState = m_touchState;
		m_touchState = newState;
		
		// The exit actions of the old state run before the entry actions of the new one.
		if (oldState == TouchState.Dragging)
		{
			// Records just the tiles we can actually move to. This will change according to the unit.
			m_validMoveTiles.Clear();
			m_movementPriorities.Clear();
			m_simulationMaster.BattleUI.SetAPHoverCost(0);
			ShowPath(null, 0);
		}
		else if (oldState == TouchState.ContextMenu)
		{
			m_simulationMaster.BattleUI.SetAPHoverCost(0);
			m_radialMenu.Hide();
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventContextMenuHidden");
		}
		
		// Do anything required after transitioning to new state:
		if (newState == TouchState.Dragging)
		{
			// Resetting the destination to the null tile forces the first hovered tile to compute
			// a path.
			m_movementPriorities.Clear();
			m_movementPath.Clear();
			m_currentMoveDestinationTile = BattleConstants.NullVector2i;
		}
		else if (newState == TouchState.None)
		{
			fireUnitInteractionEnded(m_touchStartUnitId);
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventTouchMenuOff");
		}
		
		if (newState != TouchState.None)
		{
			m_simulationMaster.TutorialManager.OnTutorialEvent("eventTouchMenuOn", m_touchStartUnitId);
		}
	}
	
	void Update()
	{
		if (m_touchState != TouchState.None)
		{
			// Check if the player didn't stop holding the input.
			bool mouseDown = Input.GetMouseButton(0);
			
			// Relevant touch positions (windows position, ray layer position, local position, board position).
			Vector3 touchWindowsPos = Input.mousePosition;
			Ray touchRay = Camera.main.ScreenPointToRay(touchWindowsPos);
			Vector3 touchPos = TouchPointToLocalPosition(Input.mousePosition);
			uint touchBoardIndex = 0; Vector2i touchTile;
			bool insideBounds = LocalPointToTile(touchPos, out touchBoardIndex, out touchTile);
			
			Vector2i touchTileDisplacement = touchTile - m_touchStartTile;
			bool touchSameBoardStart = touchBoardIndex == m_touchStartBoardIndex;
			
			var touchBoard = m_battleSimulation.GetBoard(m_touchStartBoardIndex);
			// A touch counts as an enemy touch when the touched board is owned by a player other
			// than the local one.
			bool isEnemyTouch = touchBoard != null && touchBoard.Player.PlayerIndex != m_simulationMaster.LocalPlayerIndex;
			
			if (m_touchState == TouchState.SuPressed)
			{
				// This is for simple touch with super unit. Let go, not gonna display anything.
				if (!mouseDown)
				{
					ChangeTouchState(TouchState.None);
				}
			}
			else
			if (m_touchState == TouchState.JustPressed)
			{
				// Player is going to select a unit or something... or he might just be confused.
				Vector3 touchDisplacement = touchPos - m_touchStartLocal;
				touchDisplacement.z = 0;
				
				// The tolerance scales with the camera zoom. An orthographic size of 5 gives 0.25
				// units, and it is compared squared to avoid a square root.
				float touchMovementTolerance = Camera.main.orthographicSize * 0.05f;
				bool touchJustMoved = touchDisplacement.sqrMagnitude > touchMovementTolerance * touchMovementTolerance;
				
				if (!mouseDown)
				{
					//@GOTCHA: If player releases on the starting point (i.e., just tap) we're gonna go to less restrictive check
					ChangeTouchState(TouchState.None);
					fireUnitTapped(m_touchStartUnitId);
					fireUnitInteractionEnded(m_touchStartUnitId);
				}
				else
				{
					// && binds tighter than ||, so this reads: inside bounds AND (on another tile
					// of the same board OR moved past the tolerance).
					if (insideBounds && (touchTileDisplacement.sqrMagnitude >= 1 && touchSameBoardStart || touchJustMoved))
					{
						// The touch moved onto another tile or far enough from where it started.
						// If it's an enemy and we're not cheating, we don't want to allow any moves.
						if (m_movementAllowed && (!isEnemyTouch || AllowClientCheating()))
						{
							ChangeTouchState(TouchState.Dragging);
							m_hoverTile = touchTile;
						}
						else
						{
							// If we fail to try to enter dragging mode, we're gonna get the context menu (no movement allowed).
							ChangeTouchState(TouchState.ContextMenu);
							// Have to transform the tile back into board space first so we can display it.
							Vector3 contextButtonsOrigin = transform.localToWorldMatrix.MultiplyPoint(GetLocalPositionForTile(m_touchStartBoardIndex, m_touchStartTile));
							Ray contextTouchRay = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(contextButtonsOrigin));
							Vector3 contextLocalPos = GameUtil.GetRayIntersectionAtZPlane(contextTouchRay, LayerUIGadgets);
							ShowContextMenu(m_touchStartUnitId, contextLocalPos);
						}
					}
					else
					{
						if (m_remainingHoldTime > 0 && m_touchStartUnitId != 0)
						{
							// Did the player stay at the same location?
							if (m_touchStartTile == touchTile && m_touchStartBoardIndex == touchBoardIndex)
							{
								m_remainingHoldTime -= Time.deltaTime;
								if (m_remainingHoldTime <= 0)
								{
									ChangeTouchState(TouchState.ContextMenu);
									// Have to transform the tile back into board space first so we can display it.
									Vector3 contextButtonsOrigin = transform.localToWorldMatrix.MultiplyPoint(GetLocalPositionForTile(m_touchStartBoardIndex, m_touchStartTile));
									Ray contextTouchRay = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(contextButtonsOrigin));
									Vector3 contextLocalPos = GameUtil.GetRayIntersectionAtZPlane(contextTouchRay, LayerUIGadgets);
									ShowContextMenu(m_touchStartUnitId, contextLocalPos);
								}
							}
							else
							{
								// Any move off the starting tile disables the hold timer for the
								// rest of this press, so the hold menu opens only if the touch
								// stays on one tile for HoldTime.
								m_remainingHoldTime = -1; // make sure to cancel holding action. It has to be an actual touch to do this!
							}
						}
					}
				}
			}
			else
			if (m_touchState == TouchState.ContextMenu)
			{
				if (!mouseDown)
				{
					// The chosen option is read before ChangeTouchState leaves ContextMenu and
					// hides the menu.
					RadialContextMenu2.RadialOptionAction selectedAction = m_radialMenu.CurrentSelectedOptionAction;
					ChangeTouchState(TouchState.None);
					
					if (selectedAction == RadialContextMenu2.RadialOptionAction.ActiveAbility)
					{
						UnitInstance unitInstance = m_battleSimulation.GetUnit(m_touchStartUnitId);
						if (unitInstance != null)
						{
							Fx abilityCost = Fx.FromInt((int)unitInstance.ActiveAbility.MetaData.ActionPointCost);
							Fx superPoints = unitInstance.Owner.SuperPoints;
							bool hasEnoughPoints = superPoints >= abilityCost; // cannot cast your ability if you don't have the super points
							bool hasEnoughUses = unitInstance.ActiveAbility.HasEnoughUsesToCast; // cannot cast your ability if you don't have enough uses
							bool isChargeReady = unitInstance.ActiveAbility.IsChargeReady;
							
							if (hasEnoughPoints && hasEnoughUses && isChargeReady)
							{
								m_simulationMaster.TutorialManager.OnTutorialEvent("eventContextMenuAbility");
								fireUnitAbility(m_touchStartUnitId, unitInstance.ActiveAbility.AbilityInstanceId);
							}
							else if (!hasEnoughUses)
							{
								// Show warning
								m_simulationMaster.OnGameBoardFeedbackMessage("strFeedbackAbilityNoUses", BattleConstants.FeedbackType.Error);
							}
							else if (!isChargeReady)
							{
								// Show warning
								m_simulationMaster.OnGameBoardFeedbackMessage("strFeedbackAbilityNoCharge", BattleConstants.FeedbackType.Error);
							}
							else if (!hasEnoughPoints)
							{
								// Show warning
								m_simulationMaster.OnGameBoardFeedbackMessage("strFeedbackAbilityNoSuper", BattleConstants.FeedbackType.Error);
							}
						}
					}
					else if (selectedAction == RadialContextMenu2.RadialOptionAction.UnitDetails)
					{
						fireUnitDetails(m_touchStartUnitId);
					}
					else if (selectedAction == RadialContextMenu2.RadialOptionAction.Buffs)
					{
						fireUnitBuffs(m_touchStartUnitId);
					}
					
					fireUnitInteractionEnded(m_touchStartUnitId);
				}
				else
				{
					// @HACK: Fixing the raycast accuracy issue on this menu (the other one was
					// too fucked up programmatically that it was much easier and hax to do this.
					m_radialMenu.MoveTouchRay(touchRay);
					// But we still need to check whether we're still in bounds and stuff like that.
				
					Vector3 localMenuTouchPos = GameUtil.GetRayIntersectionAtZPlane(touchRay, LayerUIGadgets);
					Vector3 touchMenuPos = MathUtil.ChangeZ(localMenuTouchPos - m_radialMenu.transform.localPosition, 0);
					
					// Not even on the menu...
					bool enoughDisplacement = touchMenuPos.sqrMagnitude > m_radialMenu.OuterZoneRadius * m_radialMenu.OuterZoneRadius;
					
					if (enoughDisplacement && insideBounds && touchTileDisplacement.sqrMagnitude >= 1 && touchSameBoardStart && m_movementAllowed)
					{
						if (!isEnemyTouch || AllowClientCheating())
						{
							ChangeTouchState(TouchState.Dragging);
							m_hoverTile = touchTile;
						}
					}
				}
			}
			else
			// Finally there is dragging. I hate doing dragging. It hurts.
			if (m_touchState == TouchState.Dragging)
			{
				Vector2i newHoverTile = touchTile;
				if (!mouseDown)
				{
					ChangeTouchState(TouchState.None);
					
					BattleBoard board = m_battleSimulation.GetBoard(m_touchStartBoardIndex);
					UnitInstance instance = m_battleSimulation.GetUnit(m_touchStartUnitId);
					bool ignoreEnemies = instance != null && instance.StatsCard.IsFlying;
					bool ignoreMove = true;
					
					// The out flag comes back true when the path can be taken, and it is then
					// ANDed with CanMove. Despite its name, true means the move may go ahead.
					Fx movementCost = Fx.FromFloat(SlickMove.CalculateMoveCost(board, m_movementPath, ignoreEnemies, out ignoreMove));
					ignoreMove &= instance != null && instance.CanMove;
					
					// Action points are checked only for moves on board 0. A move on any other
					// board passes the cost check.
					bool allowedMoveCost = true;
					if (instance != null && m_touchStartBoardIndex == 0)
						allowedMoveCost = movementCost <= instance.Owner.ActionPoints;
					
					if (m_touchStartUnitId != 0)
					{
						// If the cost and the move flag are fine but the path is empty or the move
						// is not allowed, nothing is sent and no message is shown.
						if (allowedMoveCost && ignoreMove)
						{
							if (m_movementAllowed && m_movementPath.Count > 0 && IsUnitAllowedToMakeMove(m_touchStartUnitId, m_movementPath[m_movementPath.Count - 1]))
							{
								fireUnitPathed(m_touchStartUnitId, m_movementPath);
							}
						}
						else
						if (!ignoreMove)
						{
							fireFeedbackMessage("strFeedbackCannotMove", BattleConstants.FeedbackType.Error);
						}
						else
						{
							fireFeedbackMessage("strFeedbackMoveNoAP", BattleConstants.FeedbackType.Error);
						}
					}
					
					fireUnitInteractionEnded(m_touchStartUnitId);
				}
				else
				{
					if (insideBounds && touchSameBoardStart)
					{
						// Dragging back onto the unit's own tile switches to the context menu
						// instead of a zero-length move.
						if (newHoverTile == m_touchStartTile)
						{
							ChangeTouchState(TouchState.ContextMenu);
							// Have to transform the tile back into board space first so we can display it.
							Vector3 contextButtonsOrigin = transform.localToWorldMatrix.MultiplyPoint(GetLocalPositionForTile(m_touchStartBoardIndex, m_touchStartTile));
							Ray contextTouchRay = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(contextButtonsOrigin));
							Vector3 contextLocalPos = GameUtil.GetRayIntersectionAtZPlane(contextTouchRay, LayerUIGadgets);
							ShowContextMenu(m_touchStartUnitId, contextLocalPos);
						}
						else
						{
							// Generate current movement path.
							BattleBoard board = m_battleSimulation.GetBoard(m_touchStartBoardIndex);
								
							// Adjust the path history if the target tile changed (even back to the original when moving back to initial)
							SlickMove.AdjustPathHistory(board, m_touchStartTile, newHoverTile, m_movementPriorities);
							
							// The path and cost are recomputed only when the hovered tile changes.
							// The history is still adjusted every frame, and the path is redrawn
							// every frame so the dots keep animating.
							if (m_currentMoveDestinationTile != newHoverTile)
							{
								m_currentMoveDestinationTile = newHoverTile;
								m_movementPath = SlickMove.FindPath(board, m_touchStartTile, m_currentMoveDestinationTile, m_movementPriorities);
								
								UnitInstance instance = m_battleSimulation.GetUnit(m_touchStartUnitId);
								
								bool ignoreEnemies = instance != null && instance.StatsCard.IsFlying;
								bool ignoreMove = true;
								
								Fx movementCost = Fx.FromFloat(SlickMove.CalculateMoveCost(board, m_movementPath, ignoreEnemies, out ignoreMove));
								ignoreMove &= instance != null && instance.CanMove;
								
								// The path is valid only with a living unit, enough action points,
								// a passable path and the move restrictions met.
								// IsUnitAllowedToMakeMove reads m_movementPath, so it must run
								// after FindPath.
								m_pathValid = instance != null && instance.Owner.ActionPoints >= movementCost && ignoreMove;
								m_pathValid = m_pathValid && IsUnitAllowedToMakeMove(m_touchStartUnitId, m_currentMoveDestinationTile);
								
								// The cost is truncated to an int for display.
								m_moveFlag.SetText("-" + (int)movementCost, m_pathValid);
								m_simulationMaster.BattleUI.SetAPHoverCost((int)movementCost);
							}
							
							ShowPath(m_movementPath, m_touchStartBoardIndex);
						}
					}
					else
					{
						// Outside the start board the last computed path stays on screen
						// unchanged.
						ShowPath(m_movementPath, m_touchStartBoardIndex);
					}
				}
			}
			else // the "Wtf, just end this" clause.
			if (!mouseDown)
			{
				ChangeTouchState(TouchState.None);
				fireUnitInteractionEnded(m_touchStartUnitId);
			}
		}
	}
	
	/// <summary>
	/// Move restrictions apply in this order: movement off, horizontal movement off (the
	/// destination must keep the column of the touch start tile), then a single allowed unit and
	/// destination. A UniqueMoveAllowedUnit of 0 means no unit restriction.
	/// </summary>
	private bool IsUnitAllowedToMakeMove(uint unitId, Vector2i tile)
	{
		if (!m_movementAllowed)
		{
			// Cannot move, one way or another.
			return false;
		}
		
		if (!m_horizontalMovementAllowed && m_touchStartTile.x != tile.x)
		{
			// X position cannot be changed.
			return false;
		}
		
		if (m_uniqueMoveAllowedUnit != 0)
		{
			if (unitId != m_uniqueMoveAllowedUnit || m_uniqueMoveAllowedDestination != tile)
			{
				// either the unit trying to move isn't the one that can move, or the tile is not the one it can be moved to
				return false;
			}
			
			// if pass-through tile is defined, then the chosen destination needs to be one YOU CAN REACH THROUGH IT. Therefore the path needs to contain it.
			if (m_uniquePassThroughTile.HasValue && !m_movementPath.Contains(m_uniquePassThroughTile.Value))
			{
				return false;
			}
		}
		
		return true;
	}
	
	private Vector3 TouchPointToLocalPosition(Vector3 inputPos)
	{
		Ray ray = Camera.main.ScreenPointToRay(inputPos);
		// The ray is cut at the board's own world z before it is converted to local space, so the
		// touch matches what is drawn on the board plane.
		Vector3 layerPos = GameUtil.GetRayIntersectionAtZPlane(ray, transform.position.z);
		
		Vector3 localPos = transform.worldToLocalMatrix.MultiplyPoint(layerPos);
		
		return localPos;
	}
	
	private bool TouchPointToTile(Vector3 inputPos, out uint boardIndex, out Vector2i tile)
	{
		Vector3 localPos = TouchPointToLocalPosition(inputPos);
		
		return LocalPointToTile(localPos, out boardIndex, out tile);
	}
	
	private void OnMouseDown()
	{
		if (!m_inputEnabled)
			return;
	
		if (EventSystem.current != null)
		{
			PointerEventData pointerData = new PointerEventData(EventSystem.current);
			pointerData.position = (Vector2)Input.mousePosition;
			var raycastResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointerData, raycastResults);
			
			for (int i = 0; i < raycastResults.Count; ++i)
			{
				GameObject obj = raycastResults[i].gameObject;
				// A press over any UI Button is left to the UI and never starts a board touch.
				if (obj.GetComponent<Button>() != null)
				{
					return;
				}
			}
		}
		
		// A new touch starts only from the None state, and only on a tile that holds a unit (id
		// other than 0).
		if (m_touchState == TouchState.None)
		{
			Vector3 touchLocalPos = TouchPointToLocalPosition(Input.mousePosition);
			uint touchBoardIndex = 0; Vector2i touchTile;
			bool insideBounds = LocalPointToTile(touchLocalPos, out touchBoardIndex, out touchTile);
			if (insideBounds)
			{
				BattleBoard touchBoard = m_battleSimulation.GetBoard(touchBoardIndex);
				if (touchBoard != null)
				{
					if (touchBoard.IsWithinBounds(touchTile))
					{
						uint touchUnitId = touchBoard.GetUnitIdOnTile(touchTile);
						if (touchUnitId != 0)
						{
							// Hence we touched the unit, and we'll see what happens next.
							m_touchStartLocal = touchLocalPos;
							m_touchStartUnitId = touchUnitId;
							m_touchStartBoardIndex = touchBoardIndex;
							m_touchStartTile = touchTile;
							// The hold timer restarts with every new press.
							m_remainingHoldTime = HoldTime;
							
							var continueFlag = fireUnitInteractionStarted(touchUnitId);
							if (continueFlag)
							{
								ChangeTouchState(TouchState.JustPressed);
							}
							else
							{
								ChangeTouchState(TouchState.None);
							}
						}
					}
				}
			}
		}
	}
	
	public void Cleanup()
	{
		// The map is copied first because DestroyUnitCard removes entries from it.
		var unitCardMapCopyList = new List<KeyValuePair<uint, UnitCard>>(m_unitCardMap);
		
		foreach (var unitCardEntry in unitCardMapCopyList)
		{
			DestroyUnitCard(unitCardEntry.Key);
		}
	}
	
	private void OnBoardAnimationFinished()
	{
		if (OnBoardSwapFinished != null)
		{
			OnBoardSwapFinished();
		}
	}
	
	private void fireFeedbackMessage(string strMessage, BattleConstants.FeedbackType type)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardFeedbackMessage(strMessage, type);
		}
	}
	
	/// <summary>
	/// With no listener the interaction is always allowed to start.
	/// </summary>
	private bool fireUnitInteractionStarted(uint unitId)
	{
		if (m_listener != null)
		{
			return m_listener.OnGameBoardUnitInteractionStarted(unitId);
		}
		
		return true;
	}
	
	private void fireUnitTapped(uint unitId)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitTapped(unitId);
		}
	}
	
	private void fireUnitDragged(uint unitId, Vector2i targetTile)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitDragged(unitId, targetTile);
		}
	}
	
	private void fireUnitPathed(uint unitId, List<Vector2i> movementPath)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitPathed(unitId, movementPath);
		}
	}
	
	private void fireUnitAbility(uint unitId, uint abilityInstanceId)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitAbility(unitId, abilityInstanceId);
		}
	}
	
	private void fireUnitDetails(uint unitId)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitDetails(unitId);
		}
	}
	
	private void fireUnitBuffs(uint unitId)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitBuffs(unitId);
		}
	}
	
	private void fireUnitInteractionEnded(uint unitId)
	{
		if (m_listener != null)
		{
			m_listener.OnGameBoardUnitInteractionEnded(unitId);
		}
	}
}
