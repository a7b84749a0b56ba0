/*
 * Drives one unit card in the UI. Binding a SortableUnit pushes its inventory record through
 * SetInventoryUnitData and SetUnitMetaData, which fill the level, stat, cost and points texts,
 * choose border and icon sprites by damage type, and start an asynchronous portrait load. The
 * sortable's flags then switch the overlays for selected, over cost, sell and team counters,
 * highlight, max level and in use. The DamageType setter only marks the highlight and
 * selected-shade sprites as stale, and SetHighlighted and SetSelected reload them the next time
 * they run. Gestures from PortraitLongClick are relayed as this card's own events, and a long
 * press opens the details card. Cleanup returns the card to a blank state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TeamUnitSelectParameters : StateParameters
{
    public bool shouldBattleGoBack = false;
}

/// <summary>
/// One card's view state: the bound sortable and inventory record, the resolved meta data and stats
/// card, the portrait handle, and the serialized UI pieces that are toggled to match them.
/// </summary>
public class UnitCardController : MonoBehaviour
{   

    #region Events

    public delegate void PortraitLongClickDelegate(UnitCardController ucc);
    public event PortraitLongClickDelegate OnPortraitLongClick;

    /// <summary>
    /// External event notifying the holder of this class that the unit portrait is being dragged
    /// </summary>
    /// <param name="ucc"></param>
    /// <param name="mousePosition"></param>
    public delegate void PortraitDragDelegate(UnitCardController ucc, bool begin, bool end, Vector3 mousePosition);
    /// <summary>
    /// Raised by OnPortraitDragHandler. When the bound sortable has a drag delegate, the
    /// SortableUnit setter replaces every subscriber with a single forwarder to that delegate.
    /// </summary>
    public event PortraitDragDelegate OnPortraitDrag;

    /// <summary>
    /// These four events are relayed unchanged from PortraitLongClick by the handlers near the end
    /// of the class. NeedsPageSwipe reports true while OnPageSwipe has no subscriber.
    /// </summary>
    public event PageSwipe.PageSwipeStateChangeDelegate OnPageSwipeStateChange;
    public event PageSwipe.PageSwipeUpdateDelegate OnPageSwipeUpdate;
    public event PageSwipe.PageSwipeDelegate OnPageSwipe;
    public event PageSwipe.PageSwipeCanceledDelegate OnPageSwipeCanceled;
    
    #endregion

    #region Fields

    private UnitMetaData m_unitMetaData;
    [SerializeField]
    private string m_damageTypeBorderPrefix;
    [SerializeField]
    private string m_highlightBorderPrefix;
    [SerializeField]
    private string m_selectedShadeBorderPrefix;
    [SerializeField]
    private string m_elementTypeIconPrefix;
    [SerializeField]
    private GeometricImage m_portrait;
    [SerializeField]
    private GameObject m_emptyPortrait;
    [SerializeField]
    private Image m_portraitBorder;
    [SerializeField]
    private Image m_elementTypeIcon;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_levelText;
    [SerializeField]
    private PortraitLongClick m_portraitLongClick;
    [SerializeField]
    private OkraButton m_button;

    // Player data
    [SerializeField]
    private TMPro.TextMeshProUGUI m_costText;
    [SerializeField]
    private GameObject m_teamCounterBase;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_teamCounterText;

    // Stat data
    [SerializeField]
    private TMPro.TextMeshProUGUI m_powerText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_hpText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_dpsText;

    // Uncategorized 
    [SerializeField]
    private Image m_selectedShade;
    [SerializeField]
    private GameObject m_overCost;
    [SerializeField]
    private GameObject m_sellCounterBase;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_sellCounterText;
    [SerializeField]
    private Image m_highlighted;
    [SerializeField]
    private GameObject m_disabledPortrait;
    [SerializeField]
    private GameObject m_maxLevel;
    [SerializeField]
    private GameObject m_inUse;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_numberOwned;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_currentPopularity; // unit's current "confidence"

    [SerializeField]
    private GameObject m_newUnitParent;


    /// <summary>
    /// Set when LoadImage issues a request. It is cleared by a successful callback, by
    /// SetUnitMetaData when it drops the portrait, and by UnloadImage and Cleanup. While it is set,
    /// further LoadImage calls return early.
    /// </summary>
    private bool m_alreadyAsyncLoading = false;
    private bool m_longTouchDisabled = false;
    private SortableUnit m_sortableUnit = null; // populated by outside implementor
    /// <summary>
    /// SetInventoryUnitData keeps this equal to the bound sortable's InventoryUnitData.
    /// </summary>
    private InventoryUnitDataDB m_inventoryUnitData; // NOTE: if this is null, then its assumed that this is an EMPTY UNIT
    
    /// <summary>
    /// The level-based stats plus the inventory traits and foil flag. It is handed to the details
    /// card on a long press.
    /// </summary>
    private UnitStatsCard m_unitStatsCard;
    /// <summary>
    /// The prefab's drag setting, read in Awake. SetAllowDragging can only narrow it, never widen
    /// it.
    /// </summary>
    private bool m_allowDragging = false;
    /// <summary>
    /// The handle returned by CardPortrait.CreateAsync, later replaced by the loaded portrait. It
    /// is disposed when the meta data changes, when the card goes empty, and by UnloadImage and
    /// Cleanup.
    /// </summary>
    private CardPortrait m_cardPortrait;

    private bool m_updateHighlightedSprite; // ensures we update the element's highlightsprite
    private bool m_updateSelectedShade; // ensures we update the element's selected shadow sprite
    /// <summary>
    /// These three values are passed to the details card only when the card has inventory data, so
    /// the details card can page through the list.
    /// </summary>
    private DetailsCard.ChangeCardDelegate m_changeCard = null;
    private List<SortableUnit> m_changeCardList = null;
    private int m_changeCardIndex;
    /// <summary>
    /// Its enum name is appended to each sprite prefix to build the border, icon, highlight and
    /// shade sprite names.
    /// </summary>
    private DamageType m_damageType;

    #endregion

    #region Properties

    /// <summary>
    /// The setter first clears the old sortable's back-reference and points the new sortable at
    /// this card. It then pushes the inventory data, which refreshes the whole card with the image
    /// loading, and applies the button, selection flags and drag forwarding from the new value.
    /// </summary>
    public SortableUnit SortableUnit
    {
        get { return m_sortableUnit; }
        set
        {
            // teardown
            if (m_sortableUnit != null)
            {
                m_sortableUnit.VisualObject = null;
            }

            m_sortableUnit = value;
            
            if (m_sortableUnit != null)
            {
                m_sortableUnit.VisualObject = this;
            }
            // Assigning the property runs SetInventoryUnitData with loadImage true. That call also
            // writes the same record back into m_sortableUnit.
            InventoryUnitData = m_sortableUnit == null ? null : m_sortableUnit.InventoryUnitData;

            // setup
            if(value != null)
            {
                if (Button != null)
                {
                    Button.enabled = value.ButtonEnabled;
                    // Listeners are replaced only when a click delegate exists. Otherwise the
                    // button keeps whatever listeners it already had.
                    if(m_sortableUnit.m_clickDelegate != null) 
                    {
                        Button.onClick.RemoveAllListeners();
                        Button.onClick.AddListener(() => { m_sortableUnit.m_clickDelegate((UnitCardController)this); });
                    }
                }

                // The counter values use -1 to hide their badge, as handled in the full
                // SetSelected overload.
                SetSelected(value.m_selected, value.m_overCost, value.m_sellCounterValue, value.m_teamCounterValue, value.m_highlighted, value.m_maxLevel, value.m_inUse);
                if (m_sortableUnit.m_dragDelegate != null)
                {
                    // we have to bind here because we have a middle event...
                    this.OnPortraitDrag = null;
                    this.OnPortraitDrag += (UnitCardController ucc, bool begin, bool end, Vector3 mousePosition) => {
                        m_sortableUnit.m_dragDelegate(ucc, begin, end, mousePosition);
                    };
                }
            }
        }
    }

    public InventoryUnitDataDB InventoryUnitData
    {
        get { return m_inventoryUnitData; }
        set { SetInventoryUnitData(value, true); }
    }

    public UnitMetaData UnitMetaData { get { return m_unitMetaData; } }

    public bool NeedsPageSwipe() { return OnPageSwipe == null; }

    public string LevelText
    {
        get { return m_levelText.text; }
        set { m_levelText.text = value; }
    }

    /// <summary>
    /// The border sprite is reloaded only when the value actually changes, and only when a border
    /// prefix and border image exist. In that same case the highlight and shade sprites are flagged
    /// for a lazy reload. The element icon is shown and reloaded on every set.
    /// </summary>
    public DamageType DamageType
    {
        get { return m_damageType; }
        set
        {
            DamageType oldval = m_damageType;
            m_damageType = value;

            string damageType = value.ToString();

            if (!string.IsNullOrEmpty(m_damageTypeBorderPrefix) && m_portraitBorder != null)
            {
                if (oldval != value)
                {
                    string spriteName = m_damageTypeBorderPrefix + damageType;
                    m_portraitBorder.sprite = ResourceObjects.Load(spriteName);
                }
                if (m_highlighted != null)
                {
                    m_updateHighlightedSprite = true;
                }

                if (m_selectedShade != null)
                {
                    m_updateSelectedShade = true;
                }
            }               

            // The icon prefix is checked only against null, so an empty prefix still loads a
            // sprite named by the enum alone.
            if (m_elementTypeIcon != null && m_elementTypeIconPrefix != null)
            {
                m_elementTypeIcon.gameObject.SetActive(true);
                string spriteName = m_elementTypeIconPrefix + damageType;
                m_elementTypeIcon.sprite = ResourceObjects.Load(spriteName);
            }
        }
    }  

    public OkraButton Button { get { return m_button; } }

    public PortraitLongClick PortraitLongClick { get { return m_portraitLongClick; } }

    public string CostText
    {
        get { return m_costText.text; }
        set { m_costText.text = value; }
    }

    public string TeamCounterText
    {
        get { return m_teamCounterText.text; }
        set { m_teamCounterText.text = value; }
    }

    public string PowerText
    {
        get { return m_powerText.text; }
        set { m_powerText.text = value; }
    }

    public string HPText
    {
        get { return m_hpText.text; }
        set { m_hpText.text = value; }
    }

    public string DPSText
    {
        get { return m_dpsText.text; }
        set { m_dpsText.text = value; }
    }

    public string SellCounterText
    {
        get { return m_sellCounterText.text; }
        set { m_sellCounterText.text = value; }
    }

    public string CurrentPopularity
    {
        get { return m_currentPopularity.text; }
        set { m_currentPopularity.text = value; }
    }

    public Image PortraitBorder { get { return m_portraitBorder; } }
    public GeometricImage Portrait { get { return m_portrait; } }
    public GameObject EmptyPortrait { get { return m_emptyPortrait; } }

    /// <summary>
    /// Without an assigned parent object, the getter reads false and the setter does nothing.
    /// </summary>
    public bool NewUnit 
    {
        get
        {
            if(m_newUnitParent == null) { return false; }

            return m_newUnitParent.activeSelf;
        }
        set
        {
            if(m_newUnitParent == null) { return; }

            m_newUnitParent.SetActive(value);
        }
    }

    /// <summary>
    /// These three checks read the active state last applied by SetHighlighted, SetSelected and the
    /// team counter in SetSelected.
    /// </summary>
    public bool IsHighlighted()
    {
        return m_highlighted.gameObject.activeSelf;
    }

    public bool IsSelected()
    {
        return m_selectedShade.gameObject.activeSelf;
    }

    public bool IsOnTeam()
    {
        return m_teamCounterBase.activeSelf;
    }

    #endregion

    /// <summary>
    /// Each PortraitLongClick event is routed to its matching handler here. A default SortableUnit
    /// is bound through the full property setter, so the rest of the class can rely on
    /// m_sortableUnit being non-null.
    /// </summary>
    private void Awake()
    {
        m_portraitLongClick.OnLongClick += OnPortraitLongClickHandler;
        m_portraitLongClick.OnDrag += OnPortraitDragHandler;
        m_portraitLongClick.OnPageSwipe += OnPageSwipeHandler;
        m_portraitLongClick.OnPageSwipeStateChange += OnPageSwipeStateChangeHandler;
        m_portraitLongClick.OnPageSwipeUpdate += OnPageSwipeUpdateHandler;
        m_portraitLongClick.OnPageSwipeCanceled += OnPageSwipeCanceledHandler;
        m_allowDragging = m_portraitLongClick.AllowDragging;

        // these shouldn't be null!
        if(m_sortableUnit == null)
        {
            SortableUnit = new SortableUnit();
        }
    }

    /// <summary>
    /// Each subscription made in Awake is undone, the public events are cleared and the button
    /// listeners are removed, so no outside references point back into a destroyed card.
    /// </summary>
    private void OnDestroy()
    {
        m_portraitLongClick.OnLongClick -= OnPortraitLongClickHandler;
        OnPortraitLongClick = null;

        m_portraitLongClick.OnDrag -= OnPortraitDragHandler;
        OnPortraitDrag = null;

        m_portraitLongClick.OnPageSwipe -= OnPageSwipeHandler;
        OnPageSwipe = null;

        m_portraitLongClick.OnPageSwipeStateChange -= OnPageSwipeStateChangeHandler;
        OnPageSwipeStateChange = null;

        m_portraitLongClick.OnPageSwipeUpdate -= OnPageSwipeUpdateHandler;
        OnPageSwipeUpdate = null;

        m_portraitLongClick.OnPageSwipeCanceled -= OnPageSwipeCanceledHandler;
        OnPageSwipeCanceled = null;

        if (m_button != null && m_button.onClick != null)
        {
            m_button.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// For a record, this finds its meta data, derives the level from total XP on the meta's level
    /// curve, binds the meta and fills the texts from a stats card at that level. For null, it
    /// shows the empty placeholder, writes zero texts, hides the icon, blanks the level and
    /// releases the portrait.
    /// </summary>
    public void SetInventoryUnitData(InventoryUnitDataDB iud, bool loadImage)
    {
        if(m_sortableUnit != null) { m_sortableUnit.InventoryUnitData = iud; }

        m_inventoryUnitData = iud;

        if (m_inventoryUnitData != null)
        {
            UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(m_inventoryUnitData.UnitMetaId);

            // When the meta id is unknown, the record has already been stored but no UI is
            // touched.
            if(umd == null)
            {
                return;
            }
            
            uint unitLevel = GameConstants.CalculateUnitLevelFromTotalXp(m_inventoryUnitData.TotalXP, umd.LevelCurveXp);

            // Passing owned as 1 makes SetUnitMetaData deselect the shade. The SortableUnit setter
            // applies the real selection flag afterwards.
            this.SetUnitMetaData(umd, 1, loadImage, null);
            if(m_levelText != null)
            {
                LevelText = string.Format(Localization.Instance.Get("strUnitCardLevel"), unitLevel);
            }

            UnitStatsCard card = umd.CreateStatsCardByUnitLevel(unitLevel);

            if (m_dpsText != null)
            {                    
                // The n1 format gives one decimal with group separators, for example 1234.56
                // becomes "1,234.6" under an English culture. The n0 format below rounds to a
                // whole number.
                DPSText = string.Format("{0:n1}", (float)card.DPSFinal);
            }
            if (m_hpText != null)
            {
                HPText = string.Format("{0:n0}", card.MaxHealthFinal);
            }
            if (m_powerText != null)
            {
                PowerText = string.Format("{0:n0}", BattleConstants.CalculatePowerLevelFinal(card));
            }
            if (m_costText != null)
            {
                CostText =  string.Format("{0:n0}", umd.TeamCost);
            }
            if (m_currentPopularity != null)
            {
                CurrentPopularity = string.Format("{0:n0}", m_inventoryUnitData.CurrentPoints);
            }
                
            m_unitStatsCard = card;
            // The inventory traits and foil flag are layered onto the level-based stats, so the
            // details card shows them.
            m_unitStatsCard.Traits.AddRange(m_inventoryUnitData.Traits);
            m_unitStatsCard.Shiny = m_inventoryUnitData.IsFoil;
        }
        else
        {
            // SetEmpty acts only when an empty-portrait object is assigned.
            SetEmpty(true);
            
            if (m_dpsText != null)
            {
                // The n1 format makes this read "0.0", while the other zero texts read "0".
                DPSText = string.Format("{0:n1}", (int)0);
            }
            if (m_hpText != null)
            {
                HPText = string.Format("{0:n0}", (int)0);
            }
            if (m_powerText != null)
            {
                PowerText = string.Format("{0:n0}", (int)0);
            }
            if (m_costText != null)
            {
                CostText = string.Format("{0:n0}", (int)0);
            }
            if (m_currentPopularity != null)
            {
                CurrentPopularity = string.Format("{0:n0}", (int)0);
            }
            
            if (m_elementTypeIcon != null)
            {
                m_elementTypeIcon.gameObject.SetActive(false);
            }

            if (m_levelText != null)
            {
                LevelText = string.Empty;
            }

            // we still need to remove the portrait regardless if we're loading next frame or not
            if (m_portrait != null)
            {
                m_portrait.ShowLoadingTexture();
            }
            if (m_cardPortrait != null)
            {
                // Nulling the handle lets a later LoadImage start a fresh request.
                m_cardPortrait.Dispose();
                m_cardPortrait = null;
            }   
        }
    }

    public bool OverCost
    {
        get { return m_overCost.activeSelf; }
    }

    /// <summary>
    /// Each overlay is skipped when its object is unassigned. For the counters, -1 hides the badge
    /// and any other value is shown one-based, so index 0 displays "1" and index 4 displays "5".
    /// </summary>
    public void SetSelected(bool selected, bool overCost, int sellCounterValue, int teamCounterValue, bool highlighted, bool maxLevel, bool inUse)
    {
        SetSelected(selected);

        if (m_overCost != null)
        {
            m_overCost.SetActive(overCost);
        }

        if (m_sellCounterBase != null)
        {
            m_sellCounterBase.SetActive(sellCounterValue != -1);
        }

        if (m_sellCounterText != null)
        {
            m_sellCounterText.text = "" + (sellCounterValue + 1);
        }
        
        if (m_teamCounterBase != null)
        {
            m_teamCounterBase.SetActive(teamCounterValue != -1);
        }

        if (m_teamCounterText != null)
        {
            m_teamCounterText.text = "" + (teamCounterValue + 1);
        }

        SetHighlighted(highlighted);

        if (m_maxLevel != null)
        {
            m_maxLevel.SetActive(maxLevel);           
        }        

        if (m_inUse != null)
        {
            m_inUse.SetActive(inUse);
        }
    }    

    /// <summary>
    /// The shade sprite is rebuilt from the current damage type only when the DamageType setter
    /// flagged it. Without a shade image, the flag is simply cleared.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if(m_selectedShade == null) 
        { 
            m_updateSelectedShade = false;
            return; 
        }

        if (m_updateSelectedShade)
        {
            string spriteName = m_selectedShadeBorderPrefix + m_damageType.ToString();
            m_selectedShade.sprite = ResourceObjects.Load(spriteName);
            m_updateSelectedShade = false;
        }

        m_selectedShade.gameObject.SetActive(selected);
    }

    /// <summary>
    /// Works the same way as SetSelected, but for the highlight image and its damage-type sprite.
    /// </summary>
    public void SetHighlighted(bool highlighted)
    {
        if (m_highlighted == null)
        {
            m_updateHighlightedSprite=false;
            return;
        }

        if (m_updateHighlightedSprite)
        {
            string spriteName = m_highlightBorderPrefix + m_damageType.ToString();
            m_highlighted.sprite = ResourceObjects.Load(spriteName);
            m_updateHighlightedSprite = false;
        }

        m_highlighted.gameObject.SetActive(highlighted);
    }

    /// <summary>
    /// This does nothing unless an empty-portrait object is assigned. It assumes m_portrait is
    /// assigned, and it always hides the disabled overlay.
    /// </summary>
    public void SetEmpty(bool isEmpty)
    {
        if (m_emptyPortrait != null)
        {
            m_emptyPortrait.SetActive(isEmpty);
            if (m_portraitBorder != null)
            {
                m_portraitBorder.gameObject.SetActive(!isEmpty);
            }
            m_portrait.gameObject.SetActive(!isEmpty);
            if (m_disabledPortrait != null)
            {
                m_disabledPortrait.SetActive(false);
            }
        }
    }

    public void SetInUse(bool inUse)
    {
        if (m_inUse != null)
        {
            m_inUse.SetActive(inUse);
        }
    }

    /// <summary>
    /// The request is ANDed with the prefab setting captured in Awake. For example, if the prefab
    /// disallows dragging, passing true still leaves dragging off.
    /// </summary>
    public void SetAllowDragging(bool allowDragging)
    {
        m_portraitLongClick.AllowDragging = allowDragging && m_allowDragging;
    }

    public void SetAllowPageSwipe(bool allowPageSwipe)
    {
        m_portraitLongClick.AllowPageSwipe = allowPageSwipe;
    }

    /// <summary>
    /// Acts only when a disabled overlay is assigned. In that case it also expects the border and
    /// portrait to be assigned, and it hides the owned count while disabled.
    /// </summary>
    public void SetDisabled(bool isDisabled)
    {
        if (m_disabledPortrait != null)
        {
            m_disabledPortrait.SetActive(isDisabled);
            m_portraitBorder.gameObject.SetActive(!isDisabled);
            m_portrait.gameObject.SetActive(!isDisabled);
            if (m_emptyPortrait != null)
            {
                m_emptyPortrait.SetActive(false);
            }
            if (m_numberOwned != null)
            {
                m_numberOwned.gameObject.SetActive(!isDisabled);
            }
        }
    }

    public void SetUnitMetaData(UnitMetaData umd, int owned)
    {
        SetUnitMetaData(umd, owned, true, null);
    }

    /// <summary>
    /// The umd argument must not be null, because its UnitType is read. Switching to different meta
    /// data drops the current portrait and clears the loading flag so LoadImage can proceed. With
    /// the same meta data and an existing portrait, LoadImage returns early.
    /// </summary>
    public void SetUnitMetaData(UnitMetaData umd, int owned, bool loadImage, MonoBehaviour target)
    {
        if (m_unitMetaData != umd && m_cardPortrait != null)
        {
            m_cardPortrait.Dispose();
            m_cardPortrait = null;
            m_alreadyAsyncLoading = false;
        }

        m_unitMetaData = umd;
        if (loadImage)
        {
            LoadImage(true, target);
        }

        SetEmpty(false); // sets the flag for the empty portrait false
        // Setting DamageType flags the shade and highlight sprites. The SetSelected call below
        // uses the shade flag right away.
        this.DamageType = umd.UnitType;

        if (m_numberOwned != null)
        {
            m_numberOwned.text = string.Format(Localization.Instance.Get("strEvolveUnitOwnedCount"), (int)owned);
        }

        if(m_selectedShade != null)
        {
            // u is owned, means deselected - no owned units means selected
            bool selected = owned == 0;
            SetSelected(selected);
        }
    }

    /// <summary>
    /// Returns early when there is no meta data, when a request is pending, or when a portrait is
    /// already held. It shows the cached tiny texture, or the loading texture if none is cached,
    /// until the full portrait arrives.
    /// </summary>
    public void LoadImage(bool loadAsync, MonoBehaviour target)
    {
        if(m_unitMetaData == null) { return; }

        if(m_alreadyAsyncLoading) { return; }
        
        if(m_cardPortrait != null) { return; }

        m_alreadyAsyncLoading = true;
        // The meta data is captured here so the callback can detect that the card was rebound
        // while the load was in flight.
        UnitMetaData requested = m_unitMetaData;

        // default to the loaded scene
        if (target == null)
        {
            // When no owner is given, the loaded ShellRoot scene is passed to CreateAsync instead.
            target = LoadableSceneContent.GetLoadedScene<ShellRoot>();
        }

        // NOTE: Not sure if width or height matters but its assumed to be proportionally based on the sprite data - avoids squashing
        CardPortrait tcp = CardPortrait.GetTinyTexture(m_unitMetaData.MetaId);
        if (tcp == null)
        {
            m_portrait.ShowLoadingTexture();
        }
        else
        {
            m_portrait.ShowTinyTexture(tcp);
        }

        // The returned handle is stored at once, so repeated LoadImage calls stop early and the
        // dispose paths can release it before the callback fires.
        m_cardPortrait = CardPortrait.CreateAsync(m_unitMetaData.MetaId, false, false, false, 
            target,
            cp => {

                // A null result, or a result for meta data that has since changed, is discarded
                // without touching the portrait.
                if (cp == null || m_unitMetaData != requested)
                {
                    return;
                }                    
                
                m_portrait.texture = cp.Texture;
                // resize the portrait based on sprite width and height
                Vector2 portraitSize = m_portrait.rectTransform.sizeDelta;
                // The texture coordinates are cropped to the portrait's aspect ratio. For example,
                // a 200 by 300 portrait passes about 0.667.
                m_portrait.uvRect = MathUtil.GetSubRectWithAspect(cp.TextureCoords, portraitSize.x / portraitSize.y);
                m_cardPortrait = cp;
                m_alreadyAsyncLoading = false;
            });            
    }

    /// <summary>
    /// Releases the portrait and shows the loading texture. The cleared handle and flag let the
    /// next LoadImage reload it.
    /// </summary>
    public void UnloadImage()
    {
        if(m_cardPortrait == null) { return; }

        m_cardPortrait.Dispose();
        m_cardPortrait = null;
        m_alreadyAsyncLoading = false;
        m_portrait.ShowLoadingTexture();
    }

    public bool LongTouchDisabled
    {
        get { return m_longTouchDisabled; }
        set { m_longTouchDisabled = value; }
    }

    /// <summary>
    /// These values are kept only to forward to the details card from the long-press handler.
    /// </summary>
    public void SetChangeCardDelegate(DetailsCard.ChangeCardDelegate del, List<SortableUnit> changeCardList, int index)
    {
        m_changeCard = del;
        m_changeCardList = changeCardList;
        m_changeCardIndex = index;
    }

    #region Portrait Long Click Delegates

    /// <summary>
    /// A long press opens the details card, which needs both a sortable and meta data and is
    /// skipped when long touch is disabled. A short press sends a submit event to the button, so it
    /// behaves like a click.
    /// </summary>
    public void OnPortraitLongClickHandler(bool isLong)
    {
        Debug.Log("OnPortraitLongClickHandler: " + isLong);

        // long click means show the detail card
        if (isLong) 
        {
            if (m_sortableUnit == null || m_unitMetaData == null) { return; }

            if(m_longTouchDisabled) { return; }

            DetailsCardParameters parameters = new DetailsCardParameters();
            parameters.metaData = m_unitMetaData;
            if (m_sortableUnit.InventoryUnitData != null)
            {
                parameters.statsCard = m_unitStatsCard;
                parameters.changeCardDelegate = m_changeCard;
                parameters.changeCardList = m_changeCardList;
                parameters.unitScreenIndex = m_changeCardIndex;
            }
            else
            {
                // Cards without inventory data show level 1 stats and get no paging list.
                parameters.statsCard = parameters.metaData.CreateStatsCardByUnitLevel(1);
            }

            StateBehavior.RunState("detailsCard", parameters);
        }
        else if (m_button != null)
        {
            ExecuteEvents.Execute<ISubmitHandler>(m_button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// This and the four page swipe handlers below re-raise the PortraitLongClick event, adding
    /// this card where the signature takes it, and do nothing when there are no subscribers.
    /// </summary>
    public void OnPortraitDragHandler(bool begin, bool end, Vector3 mousePosition)
    {
        if (OnPortraitDrag != null)
        {
            OnPortraitDrag(this, begin,end, mousePosition);
        }
    }

    public void OnPageSwipeHandler(int direction)
    {
        if (OnPageSwipe != null)
        {
            OnPageSwipe(direction);
        }
    }

    public void OnPageSwipeStateChangeHandler(bool start)
    {
        if (OnPageSwipeStateChange != null)
        {
            OnPageSwipeStateChange(start);
        }
    }

    public void OnPageSwipeUpdateHandler(float change)
    {
        if (OnPageSwipeUpdate != null)
        {
            OnPageSwipeUpdate(change);
        }
    }

    public void OnPageSwipeCanceledHandler()
    {
        if (OnPageSwipeCanceled != null)
        {
            OnPageSwipeCanceled();
        }
    }

    #endregion // Portrait Long Click Delegates

    /// <summary>
    /// The data fields are cleared before a fresh SortableUnit is bound. The new setter then
    /// detaches the old sortable and refreshes the card. After that, every subscriber and button
    /// listener is dropped, the portrait is released, the button is made interactable, sound and
    /// long touch are turned back on, and the new-unit badge is hidden.
    /// </summary>
    public void Cleanup()
    {
        m_alreadyAsyncLoading = false;
        m_unitMetaData = null;
        m_unitStatsCard = null;
        m_inventoryUnitData = null;
        SortableUnit = new SortableUnit();

        OnPortraitLongClick = null;
        OnPortraitDrag = null;
        OnPageSwipe = null;
        OnPageSwipeStateChange = null;
        OnPageSwipeUpdate = null;
        OnPageSwipeCanceled = null;
        if (m_button != null && m_button.onClick != null)
        {
            m_button.onClick.RemoveAllListeners();
        }
        if (m_button != null)
        {
            m_button.interactable = true;
        }

        if (m_cardPortrait != null)
        {
            m_cardPortrait.Dispose();
            m_cardPortrait = null;
        }

        if (m_portrait != null)
        {
            m_portrait.texture = null;
        }

        if (m_portraitLongClick != null)
        {
            m_portraitLongClick.SoundOn = true;
        }
        
        m_longTouchDisabled = false;
        NewUnit = false;
    }

    /// <summary>
    /// A coroutine that moves the card's anchored position from startPos to endPos along a
    /// smoothstep curve, then sets the object active or inactive. The transform must be a
    /// RectTransform. With a transitionTime of zero or less, the loop is skipped and the card snaps
    /// to endPos.
    /// </summary>
    public IEnumerator SlideUnit(Vector2 startPos, Vector2 endPos, float transitionTime, bool setActive)
    {
        RectTransform rt = this.transform as RectTransform;
        rt.anchoredPosition = startPos;
        float elapsedTime=0f;
        while (elapsedTime < transitionTime)
        {
            float k = 1f;
            if (transitionTime > 0f)
            {
                // Example: with 0.5 seconds elapsed of 2 seconds, k is 0.25, and the curve below
                // gives -2(0.015625) + 3(0.0625) = 0.15625. At k = 0.5 the curve gives exactly
                // 0.5.
                k = Mathf.Min(1.0f, elapsedTime / transitionTime);
            }

            // HermiteCurve: f(k) = -2k^3 + 3k^2 which is 0 at f(0), and 1 at f(1)
            k = -2.0f * k * k * k + 3.0f * k * k;

            rt.anchoredPosition = new Vector2(
                        Mathf.Lerp(startPos.x, endPos.x, k),
                        Mathf.Lerp(startPos.y, endPos.y, k));

            // The card yields before elapsed time is advanced, so the first frame sits at
            // startPos.
            yield return null;

            elapsedTime += Time.deltaTime;
        }

        // The last frame inside the loop may stop short of k = 1, so the end position is set
        // exactly here.
        rt.anchoredPosition = endPos;
        gameObject.SetActive(setActive);
    }
}
