/*
 * Shows one unit's details (name, level, stats, portrait, rarity stars and two ability tabs) and
 * closes when a press and release land outside every interactive area. Initialize records the
 * parameters and wires the swipe and close events, and the first Update passes them to SetupCard.
 * SetupCard runs again each time a page swipe moves to a neighbouring entry of the change-card
 * list. Portraits load asynchronously: a request counter drops stale results, and a count of
 * loaded portraits triggers periodic image purging. PointerDown, Update and PointerUp share
 * m_nothingTouched, m_canClose and m_swiping to choose between switching ability tabs, showing
 * hover tooltips and closing the card.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// m_canvas, m_animator and m_shellRoot are not declared here and come from BaseShellScreen.
/// </summary>
public class DetailsCard : BaseShellScreen {
    /// <summary>
    /// Joined with the unit's UnitType name to form the banner sprite's resource name.
    /// </summary>
    [SerializeField]
    private string m_bannerSpritePrefix = string.Empty;

    /// <summary>
    /// Hover regions are tested in list order, and the first whose rect contains the touch wins.
    /// Title and string start as localization keys, and Awake replaces them with translated text.
    /// </summary>
    [SerializeField]
    private List<HoverTooltip> m_hoverTooltips;

    /// <summary>
    /// SetupCard passes the first entry to SetActiveButton, so the list must not be empty.
    /// PointerUp matches a released button against these entries.
    /// </summary>
    [SerializeField]
    private List<TabButton> m_tabButtons;

    /// <summary>
    /// Shown while a portrait is loading or fading out, and hidden only when a fade reaches full
    /// opacity.
    /// </summary>
    [SerializeField]
    private RawImage m_loadingImage;

    [SerializeField]
    private Image m_bannerImage;

    [SerializeField]
    private TextMeshProUGUI m_unitNameText;

    [SerializeField]
    private TextMeshProUGUI m_unitSubNameText;

    [SerializeField]
    private TextMeshProUGUI m_unitLevelText;

    [SerializeField]
    private RawImage m_unitTextureImage;

    [SerializeField]
    private TextMeshProUGUI m_powerText;

    [SerializeField]
    private TextMeshProUGUI m_costText;

    [SerializeField]
    private TextMeshProUGUI m_HPText;

    [SerializeField]
    private TextMeshProUGUI m_DPSText;

    /// <summary>
    /// One object per rarity; SetupCard leaves only the entry at index Rarity - 1 active.
    /// </summary>
    [SerializeField]
    private List<GameObject> m_starLevels;

    [SerializeField]
    private RectTransform m_abilitiesPanel;

    /// <summary>
    /// A press inside this rect neither opens a tooltip nor counts toward closing the card.
    /// </summary>
    [SerializeField]
    private RectTransform m_noCloseZone;

    [SerializeField]
    private AbilityTabPanel m_superTabPanel;

    [SerializeField]
    private AbilityTabPanel m_utilityTabPanel;

    // Card change
    [SerializeField]
    private PageSwipe m_pageSwipe;

    // Element Variations
    [SerializeField]
    private ElementalSet[] m_elementVariations;

    // AI Variations
    [SerializeField]
    private GameObject[] m_aiHideList;

    /// <summary>
    /// The DPS and HP blocks are moved to the anchored positions of the AI or player target
    /// transforms, depending on m_isAIUnit.
    /// </summary>
    [SerializeField]
    private RectTransform m_dpsTransform;

    [SerializeField]
    private RectTransform m_hpTransform;

    [SerializeField]
    private RectTransform m_playerDPSTargetTransform;

    [SerializeField]
    private RectTransform m_aiDPSTargetTransform;

    [SerializeField]
    private RectTransform m_playerHPTargetTransform;

    [SerializeField]
    private RectTransform m_aiHPTargetTransform;

    /// <summary>
    /// The portrait currently on screen, owned by this card and disposed when it is replaced or on
    /// Cleanup.
    /// </summary>
    private CardPortrait m_cardPortrait;
    /// <summary>
    /// Bumped by every SetupCard and by Cleanup; a load callback whose captured id no longer
    /// matches is stale.
    /// </summary>
    private int m_portraitRequestId;

    // Delegates
    public delegate void ChangeCardDelegate(List<SortableUnit> changeCardList, int index);

    /// <summary>
    /// Raised after a swipe passes the bounds check, with the list and the new index, even when
    /// that entry has no inventory data.
    /// </summary>
    public event ChangeCardDelegate OnChangeCard;

    public delegate void DetailsCardClosedDelegate();

    /// <summary>
    /// Raised by ActionKey for ButtonBack or ButtonCloseDetails.
    /// </summary>
    public event DetailsCardClosedDelegate OnDetailsCardClosed;

    // Type of Tab
    public enum TabType {
        ActiveAbilities,
        PassiveAbilities,
        Traits,
        Descriptors
    }

    [System.Serializable]
    public class HoverTooltip {
        public string m_tooltipTitle = string.Empty;
        public string m_tooltipString = string.Empty;

        public RectTransform m_hoverObject;
        public string m_hoverTooltipPrefabName;
        /// <summary>
        /// When set, SetTooltip fills damage, speed and hit count from the stats card instead of
        /// the description and extra data.
        /// </summary>
        public bool m_isDPSTooltip;
        /// <summary>
        /// The extra-data text is shown only when this is true; otherwise the tooltip's extra
        /// section is hidden.
        /// </summary>
        public bool m_hasExtraData;
        public string m_extraData = string.Empty;
    }

    [System.Serializable]
    public class TabButton {
        public DetailsButton m_tabButton;
        public string m_tabItemPrefabName;
        public TabType m_tabType;
    }

    /// <summary>
    /// Chosen by matching DamageType against the unit's UnitType; the first match supplies the tab
    /// panel icons and text colors.
    /// </summary>
    [System.Serializable]
    public class ElementalSet {
        public DamageType DamageType;
        public Sprite InactivePrimaryIcon;
        public Sprite ActivePrimaryIcon;
        public Sprite InactiveSecondaryIcon;
        public Sprite ActiveSecondaryIcon;
        public Color InactiveTextColor = Color.white;

        public Color ActiveTextColor = Color.white;
    }

    /// <summary>
    /// The load callback purges unused images once more than this many portraits have loaded since
    /// the last purge.
    /// </summary>
    private const int CLEANUP_AFTER_NUM_CARDS = 4;
    private List<SortableUnit> m_changeCardList;
    private int m_unitScreenIndex;

    private List<UnitDetailItem> m_detailItems;
    private DetailsTooltip m_activeTooltip;

    private List<HoverTooltip> m_tempTooltips;

    private UnitMetaData m_umd;

    private UnitStatsCard m_usc;
    private UnitInstance m_unitInstance;

    private bool m_isAIUnit;
    /// <summary>
    /// Holds Initialize's parameters until the first Update builds the card from them, then is
    /// cleared.
    /// </summary>
    private DetailsCardParameters m_initialLoad;

    /// <summary>
    /// Set false by a press within 0.1 s of the transition-in finishing. The next release with
    /// nothing touched resets it instead of closing.
    /// </summary>
    private bool m_canClose;
    /// <summary>
    /// Stays 0 until OnTransitionInFinished, so before then only presses in the first 0.1 s of game
    /// time set the block.
    /// </summary>
    private float m_canCloseStartTime;

    private bool m_touchDown = false;
    /// <summary>
    /// Mirrors PageSwipe's swipe state; a release during a swipe does not close the card.
    /// </summary>
    private bool m_swiping;

    /// <summary>
    /// The tab button under the current press, dropped when the pointer leaves its collider or is
    /// released.
    /// </summary>
    private DetailsButton m_buttonTouched;
    private HoverTooltip m_hoverTooltipActive;
    private DetailsButton m_activeDetailsButton;

    private int m_cardsSincePurge;

    private Coroutine m_currFadeCoroutine;

    /// <summary>
    /// True when the current press hit no tab switch, tooltip or no-close zone, and a release while
    /// it is true closes the card. ChangeCard requires it and clears it.
    /// </summary>
    private bool m_nothingTouched = true;

    /// <summary>
    /// Translates the tooltip keys in place once per instance; from here on the entries hold
    /// display text, not keys.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        m_detailItems = new List<UnitDetailItem>();

        m_tempTooltips = new List<HoverTooltip>();

        m_touchDown = false;

        // Localization
        for (int a = 0; a < m_hoverTooltips.Count; a++) {
            HoverTooltip tooltip = m_hoverTooltips[a];
            tooltip.m_tooltipTitle = Localization.Instance.Get(tooltip.m_tooltipTitle);
            tooltip.m_tooltipString = Localization.Instance.Get(tooltip.m_tooltipString);
        }
    }

    #region Initialization

    /// <summary>
    /// Records the parameters for the first Update instead of building the card now, and hides the
    /// portrait behind the loading image. dParameters is used without a null check, so parameters
    /// must be a DetailsCardParameters.
    /// </summary>
    public override void Initialize(StateParameters parameters) {
        base.Initialize(parameters);

        m_canvas.sortingLayerName = "Tutorial";

        DetailsCardParameters dParameters = parameters as DetailsCardParameters;

        m_cardsSincePurge = 0;

        m_canClose = true;
        m_canCloseStartTime = 0f;

        // closedDelegate is subscribed unconditionally, changeCardDelegate only when it is
        // present.
        this.OnDetailsCardClosed += dParameters.closedDelegate;

        if (dParameters.changeCardDelegate != null) {
            this.OnChangeCard += dParameters.changeCardDelegate;
        }
        m_changeCardList = dParameters.changeCardList;

        m_touchDown = false;

        // Swipes call ChangeCard with a step, and swipe start and end toggle m_swiping.
        m_pageSwipe.OnPageSwipe += new PageSwipe.PageSwipeDelegate(this.ChangeCard);
        m_pageSwipe.OnPageSwipeStateChange += new PageSwipe.PageSwipeStateChangeDelegate(this.SwipeStateChange);

        m_initialLoad = dParameters;

        m_isAIUnit = dParameters.aiUnit;

        // Alpha 0 lets the first portrait fade in from fully transparent.
        m_unitTextureImage.color = new Color(m_unitTextureImage.color.r, m_unitTextureImage.color.g, m_unitTextureImage.color.b, 0);
        m_loadingImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills every part of the card from one parameter set, for the initial load and for each
    /// swipe. Text and stats update at once, while the portrait arrives later through the
    /// CardPortrait callback.
    /// </summary>
    private void SetupCard(DetailsCardParameters dcp) {
        m_umd = dcp.metaData;
        m_usc = dcp.statsCard;
        m_unitInstance = dcp.unitInstance;
        m_unitScreenIndex = dcp.unitScreenIndex;

        m_bannerImage.sprite = ResourceObjects.Load(m_bannerSpritePrefix + m_umd.UnitType);
        m_unitNameText.text = Localization.Instance.Get(m_umd.StrDisplayName);
        m_unitSubNameText.text = Localization.Instance.Get(m_umd.StrSubName);
        m_unitSubNameText.gameObject.SetActive(!string.IsNullOrEmpty(m_umd.StrSubName));

        // The localized pattern receives the current level and the maximum level as its two
        // arguments.
        m_unitLevelText.text = string.Format(Localization.Instance.Get("strDetailsCardLevel"), m_usc.Level, m_umd.MaxLevel);

        // Image setup
        if (m_cardPortrait != null) {
            m_animator.SetTrigger("FadeOutArt");
            if (m_currFadeCoroutine != null) {
                StopCoroutine(m_currFadeCoroutine);
            }
            m_loadingImage.gameObject.SetActive(true);
            m_currFadeCoroutine = StartCoroutine(this.FadeAlpha(m_unitTextureImage, 0f, 0.3f));
        }

        // Captured by the callback. A later SetupCard or Cleanup bumps m_portraitRequestId, so a
        // load that finishes out of order is disposed instead of shown.
        int requestId = ++m_portraitRequestId;
        CardPortrait.CreateAsync(dcp.metaData.MetaId, dcp.statsCard.Shiny, true, true, this, (loadedImg) => {
            if (requestId != m_portraitRequestId) {
                if (loadedImg != null) {
                    loadedImg.Dispose();
                }
                return;
            }
            // The previous portrait is disposed only when the current request completes, so the
            // old art remains assigned while the new one loads.
            if (m_cardPortrait != null) {
                m_cardPortrait.Dispose();
                m_cardPortrait = null;
            }
            // A failed load leaves no portrait and does not fade anything in.
            if (loadedImg == null) {
                return;
            }

            // Portraits 1 to 4 only raise the count; the 5th exceeds 4, resets it to 0 and purges
            // unused images.
            m_cardsSincePurge++;
            if (m_cardsSincePurge > CLEANUP_AFTER_NUM_CARDS) {
                m_cardsSincePurge = 0;

                GameMaster.Instance.CardLoader.CleanupUnusedImages();
            }

            m_unitTextureImage.texture = loadedImg.Texture;
            Vector2 rectSize = m_unitTextureImage.rectTransform.sizeDelta;
            // Passes the portrait's texture coordinates and the image's width-to-height ratio to
            // pick the uvRect shown. For example, a 300x400 image gives 0.75.
            m_unitTextureImage.uvRect = MathUtil.GetSubRectWithAspect(loadedImg.TextureCoords, rectSize.x / rectSize.y);
            m_cardPortrait = loadedImg;

            // Image fade in
            m_animator.SetTrigger("FadeInArt");
            if (m_currFadeCoroutine != null) {
                StopCoroutine(m_currFadeCoroutine);
            }
            m_currFadeCoroutine = StartCoroutine(this.FadeAlpha(m_unitTextureImage, 1f, 0.3f));
        });

        // Power Level
        m_powerText.text = string.Format("{0:n0}", BattleConstants.CalculatePowerLevelFinal(m_usc));

        // Cost
        m_costText.text = string.Empty + m_umd.TeamCost;

        // A live unit instance shows its current health; otherwise the stats card's maximum health
        // is shown.
        if (m_unitInstance != null) {
            m_HPText.text = string.Format("{0:n0}", m_unitInstance.CurrentHealth);
        } else {
            m_HPText.text = string.Format("{0:n0}", m_usc.MaxHealthFinal);
        }

        // DPS
        m_DPSText.text = string.Format("{0:n1}", (float)m_usc.DPSFinal);

        // Stars
        for (int a = 0; a < m_starLevels.Count; a++) {
            // Rarity 3, for example, leaves only index 2 active.
            m_starLevels[a].SetActive(a == m_umd.Rarity - 1);
        }

        // Clamped to 1..8 and made zero-based: rarity 0 gives 0, 3 gives 2 and 10 gives 7.
        // m_starLevels needs an entry at that index.
        int rarityInt = Mathf.Clamp((int)m_umd.Rarity, 1, 8) - 1;

        Image[] starImages = m_starLevels[rarityInt].GetComponentsInChildren<Image>();
        // Only images that already have a sprite get the unit-type star sprite; if that resource
        // is missing, the existing sprite stays.
        for (int a = 0; a < starImages.Length; a++) {
            if (starImages[a].sprite == null) {
                continue;
            }

            string starSpriteName = "RarityStar" + m_umd.UnitType.ToString();

            Sprite starSprite = ResourceObjects.Load(starSpriteName);
            if (starSprite != null) {
                starImages[a].sprite = starSprite;
            }
        }

        // Abilities
        AbilityMetaData amd1 = null;
        // amd1 becomes the first resolvable ability with an active part, and amd2 the first other
        // ability. With no active ability, amd2 is simply the first resolvable one.
        AbilityMetaData amd2 = null;
        List<AbilityMetaData> allAbilities = new List<AbilityMetaData>();
        for (int a = 0; a < m_umd.Abilities.Count; a++) {
            // Ability ids that don't resolve to metadata are skipped.
            AbilityMetaData amd = DataLibrary.Instance.GetAbilityMeta(m_umd.Abilities[a]);
            if (amd != null) {
                allAbilities.Add(amd);
            }
        }

        for (int a = 0; a < allAbilities.Count; a++) {
            if (allAbilities[a].HasActive) {
                amd1 = allAbilities[a];
                break;
            }
        }

        for (int a = 0; a < allAbilities.Count; a++) {
            if (amd1 != allAbilities[a]) {
                amd2 = allAbilities[a];
                break;
            }
        }

        string primaryAbilityName;
        string primaryDescription = string.Empty;
        string primaryCostText = string.Empty;
        // A team cost of -1 is what a panel receives when its ability is absent.
        int primaryTeamCost = -1;

        string secondaryAbilityName;
        string secondaryDescription = string.Empty;
        string secondaryCostText = string.Empty;
        int secondaryTeamCost = -1;

        primaryAbilityName = string.Empty;
        if (amd1 != null) {
            primaryAbilityName = Localization.Instance.Get(amd1.StrDisplayName);

            primaryDescription = amd1.GenerateDescriptionText();
            primaryCostText = Localization.Instance.Get(
                "strUnitCardSuperAbilityCost", "cost", string.Empty + amd1.ActionPointCost
            );
            primaryTeamCost = (int)amd1.ActionPointCost;
        }

        secondaryAbilityName = string.Empty;
        if (amd2 != null) {
            secondaryAbilityName = Localization.Instance.Get(amd2.StrDisplayName);

            secondaryDescription = amd2.GenerateDescriptionText();
            secondaryCostText = Localization.Instance.Get(
                "strUnitCardUtilityAbilityCost", "cost", string.Empty + amd2.ActionPointCost
            );
            secondaryTeamCost = (int)amd2.ActionPointCost;
        }

        // Setup Abilities Tabs
        m_superTabPanel.SetupText(primaryAbilityName, secondaryAbilityName, primaryDescription, primaryCostText, primaryTeamCost);

        // Both panels receive both ability names, but each gets only its own ability's description
        // and cost.
        m_utilityTabPanel.SetupText(primaryAbilityName, secondaryAbilityName, secondaryDescription, secondaryCostText, secondaryTeamCost);

        ElementalSet elementSet = null;
        for (int a = 0; a < m_elementVariations.Length; a++) {
            if (m_elementVariations[a].DamageType == m_umd.UnitType) {
                elementSet = m_elementVariations[a];
                break;
            }
        }

        // Setup Element Colors
        if (elementSet != null) {
            // The last argument marks the super panel. Coloring is skipped entirely when no
            // element set matches the unit type.
            m_superTabPanel.SetupButtonsAndColoring(elementSet, (amd1 != null), (amd2 != null), true);

            m_utilityTabPanel.SetupButtonsAndColoring(elementSet, (amd1 != null), (amd2 != null), false);
        }

        // Start on the super panel if there is an active ability, else on the utility panel if any
        // ability exists, else hide both.
        if (amd1 != null) {
            m_superTabPanel.gameObject.SetActive(true);
            m_utilityTabPanel.gameObject.SetActive(false);
        } else if (amd2 != null) {
            m_superTabPanel.gameObject.SetActive(false);
            m_utilityTabPanel.gameObject.SetActive(true);
        } else {
            m_superTabPanel.gameObject.SetActive(false);
            m_utilityTabPanel.gameObject.SetActive(false);
        }

        m_activeDetailsButton = null;
        this.SetActiveButton(m_tabButtons[0]);

        // AI units hide everything in m_aiHideList and use the AI anchor positions for DPS and HP.
        if (m_isAIUnit) {
            for (int a = 0; a < m_aiHideList.Length; a++) {
                m_aiHideList[a].SetActive(false);
            }

            m_dpsTransform.anchoredPosition = m_aiDPSTargetTransform.anchoredPosition;
            m_hpTransform.anchoredPosition = m_aiHPTargetTransform.anchoredPosition;
        } else {
            m_dpsTransform.anchoredPosition = m_playerDPSTargetTransform.anchoredPosition;
            m_hpTransform.anchoredPosition = m_playerHPTargetTransform.anchoredPosition;
        }
    }

    /// <summary>
    /// Starts the 0.1 s window in which a press blocks the next close.
    /// </summary>
    public override void OnTransitionInFinished() {
        base.OnTransitionInFinished();

        m_canCloseStartTime = Time.time;
    }

    /// <summary>
    /// Eases the target's alpha from its starting value to targetAlpha over duration seconds, using
    /// smoothstep 3t² - 2t³; at t = 0.25 the blend is about 0.156. RGB stays as captured at the
    /// start.
    /// </summary>
    private IEnumerator FadeAlpha(Graphic target, float targetAlpha, float duration) {
        Color startColor = target.color;

        float elapsedTime = 0f;
        // With a duration of 0 or less the loop never runs and the alpha snaps straight to the
        // target below.
        while (elapsedTime < duration) {
            float normalized = 1f;
            if (duration > 0f) {
                normalized = Mathf.Min(1f, elapsedTime / duration);
            }

            normalized = -2f * normalized * normalized * normalized + 3f * normalized * normalized;

            target.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Lerp(startColor.a, targetAlpha, normalized));
            yield return null;

            // Time advances after the yield, so the first frame uses t = 0 and the loop ends below
            // t = 1. The assignment after the loop lands exactly on targetAlpha.
            elapsedTime += Time.deltaTime;
        }
        target.color = new Color(startColor.r, startColor.g, startColor.b, targetAlpha);

        // Only a fade to full opacity hides the loading image; a fade-out leaves it visible.
        if (targetAlpha > 0.99f) {
            m_loadingImage.gameObject.SetActive(false);
        }

        // Cleared so later callers see that no fade is running and have nothing to stop.
        m_currFadeCoroutine = null;
    }

    private void SetActiveButton(TabButton tabButton) {
    }

    /// <summary>
    /// Replaces the active tooltip: any current one is recycled through PrefabFactory, and then,
    /// unless hoverTooltip is null, a new one is fetched, positioned and filled. Passing null only
    /// hides.
    /// </summary>
    private void SetTooltip(HoverTooltip hoverTooltip) {
        if (m_hoverTooltipActive != null) {
            m_activeTooltip.Cleanup();
            GameMaster.Instance.PrefabFactory.RecyclePrefab(m_activeTooltip.gameObject);
            m_activeTooltip = null;

            m_hoverTooltipActive = null;
        }

        m_hoverTooltipActive = hoverTooltip;

        if (hoverTooltip == null) {
            return;
        }

        GameObject tooltipGameObject = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(hoverTooltip.m_hoverTooltipPrefabName);

        DetailsTooltip detailsTooltip = tooltipGameObject.GetComponent<DetailsTooltip>();
        m_activeTooltip = detailsTooltip;

        RectTransform tooltipRectTransform = tooltipGameObject.transform as RectTransform;
        RectTransform shellRectTransform = this.transform as RectTransform;

        // Zeroing the position, parenting under the hover object without keeping world position,
        // then reparenting to the shell while keeping it, places the tooltip at the hover object's
        // anchor point in shell coordinates.
        tooltipRectTransform.anchoredPosition = new Vector2(0, 0);
        tooltipGameObject.transform.SetParent(hoverTooltip.m_hoverObject, false);
        tooltipGameObject.transform.SetParent(shellRectTransform, true);

        Vector2 tooltipPosition = tooltipRectTransform.anchoredPosition;
        // Beyond a quarter of the shell's width to the left, the tooltip shifts right by half its
        // own width, and the mirror case shifts it left. For example, with a shell 1000 wide, x =
        // -300 and a tooltip 400 wide, x becomes -100.
        if (tooltipPosition.x < -shellRectTransform.rect.width * 0.25f) {
            tooltipRectTransform.anchoredPosition = new Vector2(
                tooltipPosition.x + tooltipRectTransform.rect.width * 0.5f,
                tooltipPosition.y
            );
        } else if (tooltipPosition.x > shellRectTransform.rect.width * 0.25f) {
            tooltipRectTransform.anchoredPosition = new Vector2(
                tooltipPosition.x - tooltipRectTransform.rect.width * 0.5f,
                tooltipPosition.y
            );
        }

        detailsTooltip.Title = hoverTooltip.m_tooltipTitle;
        if (hoverTooltip.m_isDPSTooltip) {
            detailsTooltip.Damage = (float)m_usc.AttackDamageFinal;
            detailsTooltip.Speed = (float)m_usc.ActionSpeedFinal * 60;
            detailsTooltip.HitCount = m_usc.NumAttacksFinal;
        } else {
            // ExtraData is always written because its setter only resizes on a visibility change,
            // so a reused tooltip would otherwise keep an earlier extra section's state.
            detailsTooltip.Description = hoverTooltip.m_tooltipString;

            if (hoverTooltip.m_hasExtraData) {
                detailsTooltip.ExtraData = hoverTooltip.m_extraData;
            } else {
                detailsTooltip.ExtraData = null;
            }
        }
    }

    #endregion Initialization

    #region Input

    /// <summary>
    /// Classifies a press in priority order: ability tab switch, hover tooltip, then no-close zone.
    /// If none match, m_nothingTouched ends true and the matching release closes the card.
    /// </summary>
    public void PointerDown(BaseEventData baseEvent) {
        // A press arriving within 0.1 s of the transition finishing blocks the next close.
        if (Time.time - m_canCloseStartTime < 0.1f) {
            m_canClose = false;
        }

        m_touchDown = true;

        m_nothingTouched = false;
        Vector3 touchPosition;
        // On a ScreenSpaceCamera canvas the mouse position is projected onto the canvas plane;
        // otherwise the screen position serves as the world point for the hit tests below.
        if (m_shellRoot.Canvas.renderMode == RenderMode.ScreenSpaceCamera) {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(m_shellRoot.Canvas.transform as RectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out touchPosition);
        } else {
            touchPosition = Input.mousePosition;
        }

        if (m_buttonTouched == null) {
            // A hit on the super panel's other-tab button switches to the utility panel, and a hit
            // on the utility panel's switches back.
            if (m_superTabPanel.OtherTabButton.OverlapsPoint(new Vector2(touchPosition.x, touchPosition.y))) {
                GameUtil.ButtonClickSfx();
                m_superTabPanel.gameObject.SetActive(false);
                m_utilityTabPanel.gameObject.SetActive(true);

                return;
            } else if (m_utilityTabPanel.OtherTabButton.OverlapsPoint(new Vector2(touchPosition.x, touchPosition.y))) {
                GameUtil.ButtonClickSfx();
                m_superTabPanel.gameObject.SetActive(true);
                m_utilityTabPanel.gameObject.SetActive(false);

                return;
            }
        }

        if (m_buttonTouched == null) {
            for (int a = 0; a < m_hoverTooltips.Count; a++) {
                HoverTooltip hoverTooltip = m_hoverTooltips[a];
                RectTransform hoverObject = hoverTooltip.m_hoverObject;

                // Converts the world point into the hover object's local space so its rect can be
                // tested.
                Vector3 pos = hoverObject.worldToLocalMatrix.MultiplyPoint(touchPosition);
                if (hoverObject.rect.Contains(new Vector2(pos.x, pos.y))) {
                    this.SetTooltip(hoverTooltip);

                    Debug.Log("add tooltip to " + hoverObject.gameObject.name);
                    return;
                }
            }
        }

        // Ignore Touch
        if (m_buttonTouched == null) {
            Vector2 touchMousePos = m_noCloseZone.worldToLocalMatrix.MultiplyPoint(touchPosition);
            // A press inside the no-close zone is ignored, leaving m_nothingTouched false so the
            // release won't close the card.
            if (m_noCloseZone.rect.Contains(touchMousePos)) {
                return;
            }
        }

        m_nothingTouched = true;
    }

    /// <summary>
    /// Ends a press: it confirms or cancels a touched tab button, hides any tooltip, and closes the
    /// card if the press touched nothing and no block applies.
    /// </summary>
    public void PointerUp(BaseEventData baseEvent) {
        m_touchDown = false;

        if (m_buttonTouched != null) {
            Vector3 touchPosition;
            if (m_shellRoot.Canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                RectTransformUtility.ScreenPointToWorldPointInRectangle(m_shellRoot.Canvas.transform as RectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out touchPosition);
            } else {
                touchPosition = Input.mousePosition;
            }

            Collider2D checkCollider = m_buttonTouched.GetComponent<Collider2D>();
            // Releasing inside the pressed button's collider selects its tab, unless it is already
            // active, and unpresses all other tabs; releasing outside just unpresses it.
            if (checkCollider.OverlapPoint(new Vector2(touchPosition.x, touchPosition.y))) {
                for (int a = 0; a < m_tabButtons.Count; a++) {
                    TabButton tb = m_tabButtons[a];

                    DetailsButton tabButton = tb.m_tabButton;

                    if (tabButton != null) {
                        if (tabButton == m_buttonTouched) {
                            if (m_activeDetailsButton != tb.m_tabButton) {
                                this.SetActiveButton(tb);
                            }
                        } else {
                            tabButton.SetPressed(false);
                        }
                    }
                }
            } else {
                m_buttonTouched.SetPressed(false);
            }

            m_buttonTouched = null;
        } else if (m_hoverTooltipActive != null) {
            Debug.Log("remove tooltip from " + m_hoverTooltipActive.m_hoverObject.gameObject.name);

            this.SetTooltip(null);
        }

        if (m_nothingTouched) {
            // The quick-press block or an ongoing swipe cancels this one close and re-arms
            // m_canClose for the next release.
            if (m_canClose == false || m_swiping) {
                m_canClose = true;
                return;
            }

            // Goes through ActionKey so OnDetailsCardClosed fires before the base back handling.
            this.ActionKey("ButtonBack");
        }
    }

    #endregion Input

    #region Update

    /// <summary>
    /// Builds the card on the first frame after Initialize. While a press is held, it tracks the
    /// pointer so a tab press is dropped when the pointer leaves the button and tooltips follow the
    /// finger between hover regions.
    /// </summary>
    protected override void Update() {
        base.Update();

        // Runs once and is then cleared, so Initialize only has to record the request.
        if (m_initialLoad != null) {
            this.SetupCard(m_initialLoad);
            m_initialLoad = null;
        }

        if (m_touchDown) {
            Vector3 touchPosition;
            if (m_shellRoot.Canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                RectTransformUtility.ScreenPointToWorldPointInRectangle(m_shellRoot.Canvas.transform as RectTransform, Input.mousePosition, m_shellRoot.Canvas.worldCamera, out touchPosition);
            } else {
                touchPosition = Input.mousePosition;
            }

            if (m_buttonTouched != null) {
                Collider2D checkCollider = m_buttonTouched.GetComponent<Collider2D>();
                if (!checkCollider.OverlapPoint(new Vector2(touchPosition.x, touchPosition.y))) {
                    // The active tab stays visibly pressed when the pointer slides off it.
                    if (m_buttonTouched != m_activeDetailsButton) {
                        m_buttonTouched.SetPressed(false);
                    }
                    m_buttonTouched = null;
                }
            } else if (m_hoverTooltipActive != null) {
                RectTransform checkObject = m_hoverTooltipActive.m_hoverObject;

                Vector3 pos = checkObject.worldToLocalMatrix.MultiplyPoint(touchPosition);
                // Sliding off the hover object hides its tooltip, and on the next frame the final
                // branch can pick up another region.
                if (!checkObject.rect.Contains(new Vector2(pos.x, pos.y))) {
                    Debug.Log("remove tooltip from " + checkObject.gameObject.name);

                    this.SetTooltip(null);
                }
            } else {
                // Dragging onto a hover region shows its tooltip and clears m_nothingTouched, so
                // the release won't close the card.
                if (m_hoverTooltipActive == null) {
                    for (int a = 0; a < m_hoverTooltips.Count; a++) {
                        HoverTooltip hoverTooltip = m_hoverTooltips[a];
                        RectTransform hoverObject = hoverTooltip.m_hoverObject;

                        Vector3 pos = hoverObject.worldToLocalMatrix.MultiplyPoint(touchPosition);
                        if (hoverObject.rect.Contains(new Vector2(pos.x, pos.y))) {
                            m_nothingTouched = false;

                            this.SetTooltip(hoverTooltip);

                            Debug.Log("add tooltip to " + hoverObject.gameObject.name);
                            break;
                        }
                    }
                }
            }
        }
    }

    #endregion Update

    #region Actions

    /// <summary>
    /// Moves change entries through m_changeCardList: index 3 with change -1 goes to 2, while a
    /// result below 0 or past the end is ignored. It acts only while m_nothingTouched is true and
    /// clears it first, so the swipe's release never also closes the card and presses that began on
    /// a tooltip or no-close zone don't change cards.
    /// </summary>
    private void ChangeCard(int change) {
        if (m_nothingTouched == false) {
            return;
        }
        m_nothingTouched = false;

        if (m_changeCardList == null) {
            return;
        }

        int newIndex = m_unitScreenIndex + change;
        if (newIndex < 0 || newIndex >= m_changeCardList.Count) {
            return;
        }

        SortableUnit newSortableUnit = m_changeCardList[newIndex];
        // An entry without inventory data is not shown and m_unitScreenIndex does not move, but
        // OnChangeCard still fires with the new index.
        if (newSortableUnit != null && newSortableUnit.InventoryUnitData != null) {
            DetailsCardParameters newParams = new DetailsCardParameters();

            UnitMetaData unitMeta = DataLibrary.Instance.GetUnitMeta(newSortableUnit.InventoryUnitData.UnitMetaId);
            newParams.metaData = unitMeta;

            // The level comes from total XP along the unit's XP curve. The new parameters carry no
            // unit instance, so HP shows the maximum, and m_isAIUnit keeps its initial value.
            uint level = GameConstants.CalculateUnitLevelFromTotalXp(newSortableUnit.InventoryUnitData.TotalXP, unitMeta.LevelCurveXp);
            UnitStatsCard statsCard = unitMeta.CreateStatsCardByUnitLevel(level);
            newParams.statsCard = statsCard;
            statsCard.Traits.AddRange(newSortableUnit.InventoryUnitData.Traits);
            statsCard.Shiny = newSortableUnit.InventoryUnitData.IsFoil;
            newParams.unitScreenIndex = newIndex;

            this.SetupCard(newParams);
        }

        if (OnChangeCard != null) {
            OnChangeCard(m_changeCardList, newIndex);
        }
    }

    private void SwipeStateChange(bool start) {
        m_swiping = start;
    }

    /// <summary>
    /// ButtonCloseDetails is treated as ButtonBack, and either one raises OnDetailsCardClosed
    /// before the base class handles the key.
    /// </summary>
    public override void ActionKey(string key) {
        if (key == "ButtonCloseDetails") {
            key = "ButtonBack";
        }

        if (key == "ButtonBack") {
            if (OnDetailsCardClosed != null) {
                Debug.Log("closeeeee");
                OnDetailsCardClosed();
            }
        }

        base.ActionKey(key);
    }

    #endregion Actions

    #region Cleanup

    /// <summary>
    /// Drops all subscribers and bumps the request id so a pending portrait load is discarded. It
    /// then disposes the shown portrait and purges unused images before the base teardown.
    /// </summary>
    protected override void Cleanup() {
        this.OnChangeCard = null;
        this.OnDetailsCardClosed = null;

        m_portraitRequestId++;
        if (m_cardPortrait != null) {
            m_cardPortrait.Dispose();
            m_cardPortrait = null;
        }

        GameMaster.Instance.CardLoader.CleanupUnusedImages();

        base.Cleanup();
    }

    #endregion Cleanup
}
