/*
 * Runs a screen where the player picks up to five material units to feed into a base unit,
 * previews the resulting level and stats, and then fuses them through a server transaction with an
 * animated XP bar. Initialize builds the ingredient cards and shows the current stats. Clicking a
 * card opens a picker state, which hands the chosen list back to UpdateMaterialUnits; that method
 * sums the XP and feeds UpdateResultStats for the preview. The fuse key starts StartLevelUp, which
 * waits for the transaction, stores the granted XP and pushes an animation screen wired back to
 * this class by method name. LevelUpAnimationComplete finishes the fuse only once both the
 * animation and the DoLevelUpBar slide are done, which the two flags m_animationComplete and
 * m_levelUpSliding coordinate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for Level Up Unit screen where ingredient can be select to level up 
/// a unit into a higher level.
/// </summary>
public class LevelUpUnitScreen : BaseShellScreen
{
    /// <summary>
    /// Number of ingredient slots; Initialize creates exactly this many cards, and any selected
    /// units beyond this count are ignored by UpdateMaterialUnits.
    /// </summary>
    public const uint MaxLevelUpMaterialUnits = 5;

    [SerializeField]
    private UnitCardController m_baseUnitCard;

    [SerializeField]
    private RectTransform m_materialUnitsPanel;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_currentLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_maxLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_powerText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_hpText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_dpsText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_resultLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_resultMaxLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_resultPowerText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_resultHpText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_resultDpsText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_diffLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_diffPowerText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_diffHpText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_diffDpsText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_xpEarnedText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_levelText;

    [SerializeField]
    private Image m_levelFillImage;

    [SerializeField]
    private Image m_levelMaxFillImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_xpToNextLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_totalXpText;

    [SerializeField]
    private ParticleSystem m_sparkleSystem;

    [SerializeField]
    private Image m_glowImage;

    [SerializeField]
    private Image m_maxLevelGlowImage; 

    [SerializeField]
    private OkraButton m_fuseButton;

    [SerializeField]
    private OkraButton m_evolveButton;

    /// <summary>
    /// DoLevelUpBar divides this by (1 + 0.1 × levels gained) to get the seconds spent filling each
    /// level; for example 0.4 with 5 levels gives about 0.267 s per level, or 3.75 bar fills per
    /// second.
    /// </summary>
    [SerializeField]
    private float m_startFastLevelsPerSecond = 0.4f;

    /// <summary>
    /// On the final level the fill speed is lerped from the normal speed toward the normal speed
    /// divided by this value, so 3 ends the slide at a third of the normal speed.
    /// </summary>
    [SerializeField, Range(1, 10)]
    private float m_finalSpeedMultiplier = 3;

    /// <summary>
    /// Fill fraction at which the glow appears; its alpha then ramps linearly to m_glowMaxAlpha at
    /// a full bar. For example, a start of 0.6 and a fill of 0.8 give (0.2 / 0.4) × 0.33 = 0.165.
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f)]
    private float m_glowStart = 0.6f;

    [SerializeField, Range(0.0f, 1.0f)]
    private float m_glowMaxAlpha = 0.33f;

    /// <summary>
    /// The sparkle emitter only emits once the bar fill reaches this fraction.
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f)]
    private float m_sparkleStart = 0.66f;

    [SerializeField]
    private AudioClip m_powerUpFastSound;

    [SerializeField]
    private AudioClip m_powerUpLongSound;

    [SerializeField]
    private AudioClip m_fuseMaxSound;

    /// <summary>
    /// Created fresh by each fuse in StartLevelUp and popped in LevelUpAnimationComplete.
    /// </summary>
    private LevelUpTestController m_levelUpController;

    /// <summary>
    /// Ingredient slots, passed to InventoryHelper.CreateUnitCard; each entry's VisualObject is
    /// cast to UnitCardController throughout, and an empty slot has null InventoryUnitData.
    /// </summary>
    private List<SortableUnit> m_materialCards;

    private UnitMetaData m_umd;

    /// <summary>
    /// False from the moment the animation screen is pushed until LevelUpAnimationComplete runs;
    /// while it is false, the back key is swallowed.
    /// </summary>
    private bool m_animationComplete = true;

    /// <summary>
    /// Stats of the base unit before fusing, set by UpdateBaseUnitStats; the preview subtracts them
    /// to show the gains.
    /// </summary>
    private uint m_currLevel;
    private uint m_maxLevel;
    private uint m_currPower;
    private float m_currDPS;
    private uint m_currHP;

    /// <summary>
    /// Base unit's total XP before the pending fuse; it is set in Initialize and replaced with the
    /// saved total after each fuse completes.
    /// </summary>
    private uint m_currXP;
    /// <summary>
    /// Width in XP of the level the preview lands in, paired with the XP still missing to the next
    /// level; both are only recomputed below max level, so at max they keep their last values.
    /// </summary>
    private uint m_currLevelXPTotal;
    private uint m_currXPToLevel;
    /// <summary>
    /// XP the fuse adds, clamped so the total never exceeds the unit's max. It holds the preview
    /// value until StartLevelUp replaces it with the server's figure.
    /// </summary>
    private uint m_earnedXP;
    /// <summary>
    /// Extra width of the glow image beyond the fill bar, measured once so the glow keeps the same
    /// margin as it stretches with the fill.
    /// </summary>
    private float m_glowSizeDiff;
    private float m_sparkleStartX;

    /// <summary>
    /// True while DoLevelUpBar is animating; FinishLevelSlide clears it to cut the slide short.
    /// </summary>
    private bool m_levelUpSliding;

    /// <summary>
    /// Copied from the transaction; when true, LevelUpAnimationComplete skips adding XP and
    /// removing materials locally.
    /// </summary>
    private bool m_transactionHandledPlayerData;
    private bool m_checkedForDuplicateUnitJIT;

    /// <summary>
    /// Multiplier on material XP when the material's unit type matches the base unit's type; the
    /// result is truncated, so 101 XP becomes 151.
    /// </summary>
    private const float SameTypeXPBonus = 1.5f;
    
    protected override void Awake()
    {
        base.Awake();

        m_materialCards = new List<SortableUnit>();
        // Read once here, so the glow and fill rects must already have their sizes when Awake
        // runs.
        m_glowSizeDiff = m_glowImage.rectTransform.sizeDelta.x - m_levelFillImage.rectTransform.rect.width;
        m_transactionHandledPlayerData = false;
        m_checkedForDuplicateUnitJIT = false;
    }

    /// <summary>
    /// The parameters must be LevelUpUnitParameters carrying the base unit. This method fills the
    /// stats, shows a zero-XP preview and builds the ingredient row.
    /// </summary>
    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        m_fuseButton.interactable = false;
        Debug.Log("fusebutton enabled init: " + m_fuseButton.interactable);

        // Parse the screen parameters into something useful
        var newParent = parameters as LevelUpUnitParameters;

        // Assign to the Unit Card
        m_baseUnitCard.InventoryUnitData = newParent.unitData;

        m_umd = DataLibrary.Instance.GetUnitMeta(newParent.unitData.UnitMetaId);
        m_maxLevel = m_umd.MaxLevel;
        m_maxLevelText.text = string.Format(Localization.Instance.Get("strLevelUpUnitMaxLevel"), m_maxLevel);
        m_resultMaxLevelText.text = string.Format(Localization.Instance.Get("strLevelUpUnitMaxLevel"), m_maxLevel);
        
        // This runs first so that m_currLevel and the current stats exist before the preview
        // computes its differences.
        UpdateBaseUnitStats();
        // Must be set before UpdateResultStats, which adds the earned XP to it; passing 0 makes
        // the preview show the current state and draw the bar's starting fill.
        m_currXP = newParent.unitData.TotalXP;
        UpdateResultStats(0);

        float xOffset = 0;

        // Cards are placed left to right, each offset by the previous card's width, so a 150-wide
        // card lands at x = 0, 150, 300 and so on.
        for (int i = 0; i < MaxLevelUpMaterialUnits; ++i)            
        {
            var unitCard = InventoryHelper.CreateUnitCard("LevelUpIngredientUnitCard", null, m_materialCards, true);

            RectTransform unitTransform = (RectTransform)(unitCard.transform);
            unitTransform.SetParent(m_materialUnitsPanel, false);

            unitTransform.anchoredPosition = new Vector2(xOffset, 0f);
            xOffset += unitTransform.sizeDelta.x;

            // unitCard is declared inside the loop, so each listener captures its own card.
            unitCard.Button.onClick.AddListener(() => ButtonClicked(unitCard));
            
            // Empty slots show their placeholder and route its button to the same picker, so
            // tapping an empty or a filled slot behaves alike.
            GameObject emptyPortrait = unitCard.EmptyPortrait;
            if (emptyPortrait != null)
            {
                emptyPortrait.SetActive(true);

                Button emptyButton = emptyPortrait.GetComponent<Button>();
                if (emptyButton != null)
                {
                    emptyButton.onClick.AddListener(() => ButtonClicked(unitCard));
                }
            }
        }
    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();

        m_checkedForDuplicateUnitJIT = true;
    }

    /// <summary>
    /// Opens the material picker preselected with the current slots, where empty slots contribute
    /// their null data. Nothing happens once the base unit is at max level.
    /// </summary>
    private void ButtonClicked(UnitCardController ucc)
    {
        if (m_currLevel == m_maxLevel)
        {
            return;
        }

        var parameters = new InventoryScreenParameters();

        // The picker reports its final choice through this delegate, which drives the preview.
        parameters.unitsSelectedDelegate = UpdateMaterialUnits;

        var selectedUnits = new List<InventoryUnitDataDB>();

        foreach (var card in m_materialCards)
        {
            selectedUnits.Add(card.InventoryUnitData);
        }

        parameters.selectedInventoryUnits = selectedUnits;

        // Filter out the base unit
        List<InventoryUnitDataDB> invalidUnits = new List<InventoryUnitDataDB>();

        // Listing the base unit as invalid keeps it from being chosen as its own material.
        invalidUnits.Add(m_baseUnitCard.InventoryUnitData);

        parameters.invalidUnits = invalidUnits;

        // Lets the picker open at the unit in the slot that was tapped.
        parameters.jumpToUnit = ucc.InventoryUnitData;
        
        StateBehavior.RunState("levelUpChooseMaterials", parameters);
    }

    private void UpdateBaseUnitStats()
    {
        m_baseUnitCard.InventoryUnitData = m_baseUnitCard.InventoryUnitData;

        // The base unit's current level, read from its inventory data, becomes the reference point
        // for the stat differences.
        m_currLevel = m_baseUnitCard.InventoryUnitData.Level;
        m_currentLevelText.text = "" + m_currLevel;

        UnitStatsCard statsCard = m_umd.CreateStatsCardByUnitLevel(m_currLevel);

        m_currPower = BattleConstants.CalculatePowerLevelFinal(statsCard);
        m_powerText.text = $"{m_currPower:n0}";

        m_currDPS = (float)statsCard.DPSFinal;
        m_dpsText.text = $"{m_currDPS:n1}";

        m_currHP = statsCard.MaxHealthFinal;
        m_hpText.text = $"{m_currHP:n0}";

        // Fusing needs the unit below max level and some XP to gain. At Initialize m_earnedXP is
        // still 0, so the button starts disabled.
        m_fuseButton.interactable = (m_currLevel < m_maxLevel && m_earnedXP != 0);
        Debug.Log("fusebutton enabled updatebaseunitstats: " + m_fuseButton.interactable);

        var evolutionEntries = DataLibrary.Instance.GetAllEvolutionsForUnit(m_baseUnitCard.InventoryUnitData.UnitMetaId);
        // The evolve button is only shown when the data library lists at least one evolution for
        // this unit.
        m_evolveButton.gameObject.SetActive(evolutionEntries.Count > 0);
    }

    /// <summary>
    /// Computes the level and stats the base unit would reach with earnedXP more XP and fills the
    /// result and difference texts. The bar itself is only redrawn when no XP is being added.
    /// </summary>
    private void UpdateResultStats(uint earnedXP)
    {
        var umd = DataLibrary.Instance.GetUnitMeta(m_baseUnitCard.InventoryUnitData.UnitMetaId);
        uint maxXP = umd.MaxLevelXp;
        // Clamps the gain to the level cap; for example, max 1000, current 900 and a gain of 250
        // give an earned XP of 100. The unsigned subtraction relies on m_currXP not exceeding
        // MaxLevelXp.
        if (m_currXP + earnedXP > maxXP)
        {
            earnedXP = maxXP - m_currXP;
        }
        m_earnedXP = earnedXP;

        uint resultXP = m_currXP + earnedXP;
        uint resultLevel = m_umd.CalculateLevelFromExperience(resultXP);
        Debug.Log("resultXP: " + resultXP + ", " + m_currXP + " + " + earnedXP + "; resultLevel: " + resultLevel);

        uint xpForCurrLevel = 0;
        uint xpForNextLevel = 0;

        // if at last level, then we've already loaded the right values
        // so don't reset value here
        if (resultLevel < m_maxLevel)
        {
            // For example, if the level starts at 300 XP, the next one at 450 and resultXP is 380,
            // then the level span is 150 and 70 XP remain, giving a fill of (150 − 70) / 150 ≈
            // 0.53.
            xpForCurrLevel = m_umd.CalculateExperienceForLevel(resultLevel);
            xpForNextLevel = m_umd.CalculateExperienceForLevel(resultLevel + 1);

            m_currLevelXPTotal = xpForNextLevel - xpForCurrLevel;
            m_currXPToLevel = xpForNextLevel - resultXP;
        }

        // Only the zero-gain case (initial display, reset, after a fuse) redraws the bar; with a
        // pending gain the bar keeps showing the current state until DoLevelUpBar animates it.
        if (earnedXP == 0)
        {
            // Sets the fill amount of the XP bar
            float fillAmount = (float)(m_currLevelXPTotal - m_currXPToLevel) / (float)m_currLevelXPTotal;

            UpdateLevelBar(earnedXP, fillAmount, resultLevel);

            // At max level the empty placeholders are hidden, so no empty slot invites further
            // materials.
            if (resultLevel == m_maxLevel)
            {
                // Clear empty portraits
                foreach (var card in m_materialCards)
                {
                    UnitCardController invUnitCard = (UnitCardController)(card.VisualObject);
                    GameObject emptyPortrait = invUnitCard.EmptyPortrait;
                    if (emptyPortrait != null)
                    {
                        emptyPortrait.SetActive(false);
                    }
                }
            }
        }

        UnitStatsCard resultStatsCard = m_umd.CreateStatsCardByUnitLevel(resultLevel);

        m_resultLevelText.text = "" + resultLevel;

        uint resultPower = BattleConstants.CalculatePowerLevelFinal(resultStatsCard);
        m_resultPowerText.text = $"{resultPower:n0}";

        float resultDPS = (float)resultStatsCard.DPSFinal;
        m_resultDpsText.text = $"{resultDPS:n1}";

        uint resultHP = resultStatsCard.MaxHealthFinal;
        m_resultHpText.text = $"{resultHP:n0}";

        // Each difference is the preview value minus the current value, inserted into a localized
        // format string.
        m_diffLevelText.text = string.Format(Localization.Instance.Get("strLevelUpDiffLevel"), resultLevel - m_currLevel);
        m_diffPowerText.text = string.Format(Localization.Instance.Get("strLevelUpDiffPower"), resultPower - m_currPower);
        m_diffDpsText.text = string.Format(Localization.Instance.Get("strLevelUpDiffDps"), resultDPS - m_currDPS);
        m_diffHpText.text = string.Format(Localization.Instance.Get("strLevelUpDiffHp"), resultHP - m_currHP);

        Debug.Log("results: level " + resultLevel + ", dps " + resultDPS + ", hp " + resultHP);

        // Shows the total XP after the fuse, not the gain.
        m_totalXpText.text = string.Format("{0:n0}", resultXP);
    }

    /// <summary>
    /// Draws the XP bar for a given fill and level. Below max it shows the normal fill and glow; at
    /// max it switches to the max-level fill and glow and forces the fill to 1. The sparkle and
    /// glow effects then scale with the fill.
    /// </summary>
    private void UpdateLevelBar(uint earnedXP, float fillAmount, uint resultLevel)
    {
        Image glow = m_glowImage;
        if (resultLevel < m_maxLevel)
        {
            m_xpEarnedText.text = string.Format(Localization.Instance.Get("strLevelUpUnitXpEarned"), earnedXP);
            m_xpToNextLevelText.text = $"{m_currXPToLevel:n0}";
            m_levelFillImage.fillAmount = fillAmount;
            m_levelFillImage.gameObject.SetActive(true);
            m_glowImage.gameObject.SetActive(true);
            m_levelText.text = string.Format(Localization.Instance.Get("strLevelUpResultLevel"), resultLevel);
        }
        else
        {
            m_xpEarnedText.text = Localization.Instance.Get("strLevelUpResultMaxLevel");
            m_levelText.text = Localization.Instance.Get("strLevelUpResultMaxLevel");
            m_xpToNextLevelText.text = Localization.Instance.Get("strLevelUpUnitMax");

            fillAmount = 1f;

            m_levelFillImage.gameObject.SetActive(false);
            m_glowImage.gameObject.SetActive(false);
            m_levelMaxFillImage.gameObject.SetActive(true);
            m_levelMaxFillImage.fillAmount = 1.0f;
            m_maxLevelGlowImage.gameObject.SetActive(true);

            glow = m_maxLevelGlowImage;
        }

        // Calculate the beginning of the sparkle emitter and only allow emission if we're in that range
        RectTransform rt = m_levelFillImage.rectTransform;
        if (m_sparkleStart <= fillAmount)
        {
            m_sparkleSystem.enableEmission = true;

            float fullWidth = rt.rect.width;
            // Moves the emitter left by half the unfilled width and scales it by the fill; for a
            // 400-wide bar at 0.75 fill, x = −0.25 × 0.5 × 400 = −50 and the x scale is 0.75.
            float sparkleX = -(1 - fillAmount) * 0.5f * fullWidth;

            m_sparkleSystem.transform.localPosition = new Vector3(sparkleX,
                        m_sparkleSystem.transform.localPosition.y,
                        m_sparkleSystem.transform.localPosition.z);

            m_sparkleSystem.transform.localScale= new Vector3(fillAmount, 1, 1);
        }
        else
        {
            m_sparkleSystem.enableEmission = false;
        }

        // Only enable and display the glow if we hit the correct alpha
        if (m_glowStart <= fillAmount)
        {
            glow.gameObject.SetActive(true);

            float glowAlpha = 1.0f;
            // Guards against division by zero when m_glowStart is 1; the fill must then already be
            // 1, so full alpha is used.
            if (m_glowStart < 1.0f)
            {
                glowAlpha = (fillAmount - m_glowStart) / (1.0f - m_glowStart);
            }

            Color newColor = new Color(glow.color.r, glow.color.g, glow.color.b, glowAlpha * m_glowMaxAlpha);
            glow.color = newColor;

            RectTransform glowRect = glow.rectTransform;
            // The glow width follows the filled width plus the fixed margin measured in Awake.
            glowRect.sizeDelta = new Vector2(rt.rect.width * fillAmount + m_glowSizeDiff, glowRect.sizeDelta.y);
        }
        else
        {
            glow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Coroutine that slides the bar from the current XP through every level gained to the final
    /// XP, one frame at a time. It plays a sound per level and slows down on the last level. It
    /// ends early if FinishLevelSlide clears m_levelUpSliding.
    /// </summary>
    private IEnumerator DoLevelUpBar()
    {
        m_levelUpSliding = true;

        uint currEarnedXp = 0;
        bool newLevel = true;

        var umd = DataLibrary.Instance.GetUnitMeta(m_baseUnitCard.InventoryUnitData.UnitMetaId);
        uint maxXP = umd.MaxLevelXp;

        uint resultXP = m_currXP + m_earnedXP;
        uint finalResultLevel = m_umd.CalculateLevelFromExperience(resultXP);
        Debug.Log("finalResultLevel: " + finalResultLevel);
        // levelsLeft counts levels the bar enters. The extra level is added when the final XP is
        // below max, since the bar then ends partway into one more level.
        int totalLevels = (int)finalResultLevel - (int)m_currLevel;
        int levelsLeft = totalLevels;

        // if we're not at max xp, add one more level to do
        if (resultXP < maxXP)
        {
            levelsLeft++;
        }

        // Starts one level below with xpForNextLevel at 0, so the first pass of the inner while
        // steps into the current level and consumes one count of levelsLeft. For example, level 3
        // reaching partway into level 5 gives levelsLeft 3, which becomes 2, 1 and then 0 on
        // entering level 5.
        uint currLevel = m_currLevel-1;
        uint currLevelXp = 0;
        uint currLevelTotalXp = 0;
        uint xpForCurrLevel = 0;
        uint xpForNextLevel = 0;

        // create a cap of one second for total level up time and .1 seconds less per level
        float timePerLevel = m_startFastLevelsPerSecond / (1 + .1f * totalLevels);

        // Fraction of a level filled per second; with 0.4 and 5 levels this is 1 / 0.267 ≈ 3.75.
        float levelsPerTime = 1.0f / timePerLevel;
        Debug.Log("timePerLevel: " + timePerLevel + ", " + levelsPerTime + ", " + m_startFastLevelsPerSecond + ", " + totalLevels + ", " + levelsLeft + ", " + (1 + .1f * totalLevels));

        // last level speed is lerped from the falilty speed to the final multiplier speed
        float lastLevelMultiplier = 1f / m_finalSpeedMultiplier;
        
        float levelStartTime = Time.time;
        
        float lastLevelXpMultiplier = 1f;
        float currLevelFill = 0f;
        float maxXpFill = 1.0f;
        // Runs until the displayed gain reaches the full earned XP, yielding once per frame.
        while (currEarnedXp < m_earnedXP)
        {
            if (!m_levelUpSliding)
            {
                // When cut short, the final stats are shown and the end-of-slide steps below are
                // skipped. m_levelUpSliding is already false, so LevelUpAnimationComplete can
                // proceed when the animation calls it.
                UpdateResultStats(m_earnedXP);
                yield break;
            }

            float deltaTime = Time.deltaTime;

            if (newLevel)
            {
                newLevel = false;

                // if the currxp + newXp passes this point it needs to roll a level, but because it might be multiple levels
                while (currEarnedXp + m_currXP >= xpForNextLevel)
                {
                    currLevel += 1;
                    levelsLeft -= 1;
                    
                    xpForCurrLevel = m_umd.CalculateExperienceForLevel(currLevel);
                    xpForNextLevel = m_umd.CalculateExperienceForLevel(currLevel + 1);
                    
                }

                currLevelTotalXp = xpForNextLevel - xpForCurrLevel;
                // XP already inside the entered level, turned into the starting fill for this
                // level.
                currLevelXp = m_currXP + currEarnedXp - xpForCurrLevel;
                currLevelFill = (float)currLevelXp / (float)currLevelTotalXp;

                if (levelsLeft == 0)
                {
                    // so we have this look like a pendulum, make it change the last level up from 
                    // somewhat fast to somewhat slow, so we can end at WAY slow speed.
                    lastLevelXpMultiplier = 1f / (m_currXP + m_earnedXP - xpForCurrLevel);

                    // we rounded down here so the last level always finishes at a whole level (no decimals)
                    maxXpFill = 1.0f - ((xpForNextLevel - (m_currXP + m_earnedXP)) - 1.0f) / currLevelTotalXp;

                    // force this to the end of the slide if its maxed out xp, call it at max XP already
                    if (resultXP == maxXP)
                    {
                        maxXpFill = 1.0f;
                    }
                    else if (maxXpFill > 1.0f)
                    {
                        maxXpFill = 1.0f;
                    }

                    Debug.Log($"maxXpFill = {maxXpFill}, {xpForNextLevel} - {m_currXP} + {m_earnedXP}) / {currLevelTotalXp}");
                    
                    // The long sound plays once on entering the final level, and the fast sound
                    // plays on every earlier level.
                    GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_powerUpLongSound);
                }
                else
                {
                    GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_powerUpFastSound);
                }

                Debug.Log("levels left: " + levelsLeft + ", currLevelFill: " + currLevelFill + ", levelsPerTime: " + levelsPerTime + ", last level time: " + (Time.time - levelStartTime));

                // Resets the timer that the logs use to measure each level's duration.
                levelStartTime = Time.time;
            }

            

            // if we have one level left, make it job-job up to the new speed and then slow-slow to final
            float currLevelsPerSecond = levelsPerTime;
            if (levelsLeft == 0)
            {
                // lerp from the current speed linearly up or down until it is the last speed and then combine that with another 0 to 1 multiplier
                // so the last little bit it stays in that speed zone...
                currLevelsPerSecond = Mathf.Lerp(levelsPerTime, levelsPerTime * lastLevelMultiplier, currLevelXp * lastLevelXpMultiplier);
            }

            float fillGainedThisFrame = currLevelsPerSecond * deltaTime;
            
            currLevelFill += fillGainedThisFrame;

            // cap the fill at the final fill
            if (currLevelFill > maxXpFill)
            {
                currLevelFill = maxXpFill;
            }

            // Converts the fill back to XP within the level, truncating the fraction.
            currLevelXp = (uint)(currLevelFill * currLevelTotalXp);

            // we subtract current xp because m_currEarnedXp is really the NEW xp
            // it added to display correctly on the level up bar
            if ((currLevelXp + xpForCurrLevel) < m_currXP)
            {
                currEarnedXp = 0;
            }
            else
            {
                currEarnedXp = (currLevelXp + xpForCurrLevel) - m_currXP;
            }

            UpdateLevelBar(currEarnedXp, currLevelFill, currLevel);

            // A full level triggers the level-advance block on the next frame.
            if (currLevelXp >= currLevelTotalXp)
            {
                newLevel = true;
            }

            yield return null; 
        }

        Debug.Log("time for final level: " + (Time.time - levelStartTime));

        UpdateResultStats(m_earnedXP);

        // Redraws at the final level, keeping the last fill reached.
        UpdateLevelBar(m_earnedXP, currLevelFill, finalResultLevel);

        m_levelUpSliding = false;

        // The max sound only plays when the bar ended full at max level.
        if (currLevelFill == 1.0f && finalResultLevel == m_maxLevel)
        {
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_fuseMaxSound);
        }

        Debug.Log("sliding complete");

        // check for level up complete
        if (m_animationComplete)
        {
            LevelUpAnimationComplete();
        }
    }

    /// <summary>
    /// Puts the chosen units into the slots in order and clears the remaining slots. It sums each
    /// unit's material XP at its level, with the same-type bonus, then updates the fuse button and
    /// the preview. An empty list clears every slot and previews zero gain.
    /// </summary>
    private void UpdateMaterialUnits(List<InventoryUnitDataDB> unitsData)
    {
        uint combinedXP = 0;
        for (int i = 0; i < m_materialCards.Count; ++i)
        {
            UnitCardController invUnitCard = (UnitCardController)(m_materialCards[i].VisualObject);
            if (i < unitsData.Count)
            {
                var unitData = unitsData[i];

                invUnitCard.InventoryUnitData = unitData;
                invUnitCard.LevelText = string.Format(Localization.Instance.Get("strLevelUpResultLevel") , unitData.Level);

                var materialUnit = DataLibrary.Instance.GetUnitMeta(unitData.UnitMetaId);
                uint xp = materialUnit.GetFodderXpAtLevel(unitData.Level);

                // check type bonus
                if (materialUnit.UnitType == m_umd.UnitType)
                {
                    xp = (uint)(xp * SameTypeXPBonus);
                }

                combinedXP += xp;
				
                invUnitCard.SetChangeCardDelegate(null, m_materialCards, i);
            }
            else
            {
                invUnitCard.InventoryUnitData = null;
            }
        }
        // Enabled only when below max level and the selection is worth some XP.
        m_fuseButton.interactable = (m_currLevel < m_maxLevel && combinedXP != 0);
        Debug.Log("fusebutton enabled updatematerialunits: " + m_fuseButton.interactable);

        UpdateResultStats(combinedXP);
    }

    /// <summary>
    /// Reset clears the materials and Evolve opens the evolve state; both return. Fuse starts the
    /// fuse coroutine on m_shellRoot and then also passes the key to the base class. Back is
    /// swallowed while an animation is pending. All other keys go to the base class.
    /// </summary>
    public override void ActionKey(string key)
    {
        if (key == "ResetButton")
        {
			// Clear the selected materials
            UpdateMaterialUnits(new List<InventoryUnitDataDB>());
            return;
        }
        else if (key == "FuseButton")
        {
            // Start the animation coroutine
            m_shellRoot.StartCoroutine(StartLevelUp());
        }
        else if (key == "ButtonEvolve")
        {
            EvolveUnitScreenParameters parameter = new EvolveUnitScreenParameters();
            parameter.baseUnit = m_baseUnitCard.InventoryUnitData;
            StateBehavior.RunState("evolveUnitNoPush", parameter);
            return;
        }
        else if (key == "ButtonBack")
        {
            if (!m_animationComplete)
            {
                Debug.Log("animation still going");
                return;
            }
        }


        base.ActionKey(key);
    }

    /// <summary>
    /// Shows a non-cancelable loading popup, sends the fuse transaction for the filled slots and
    /// waits for it. On success it stores the granted XP, pushes the animation screen and gives it
    /// the viewport positions of every portrait. On failure it shows an error popup and stops.
    /// </summary>
    private IEnumerator StartLevelUp()
    {
        LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
        lspp.allowCancel = false;
        lspp.loadingBody = Localization.Instance.Get("strLoadingLevelUp");
        StateBehavior.RunState("loadingServerPopup", lspp);

        List<uint> materialIds = new List<uint>(m_materialCards.Count);
        foreach (SortableUnit sUnit in m_materialCards)
        {
            if (sUnit.InventoryUnitData != null)
            {
                materialIds.Add(sUnit.InventoryUnitData.InventoryUnitId);
            }
        }

        // Send the unit data to the fuse units transaction
        var transaction = new TFuseUnits(m_baseUnitCard.InventoryUnitData.InventoryUnitId, materialIds);
        YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
        Coroutine netRequest = networkManager.SendRequest(transaction);

        // Wait a bit before exploding if we get the result back before the animation (for visual impact)
        yield return new WaitForSeconds(.5f);

        // Yielding the request coroutine waits until it ends, after the minimum half-second delay
        // above.
        yield return netRequest;

        if (transaction.Success == false)
        {
            ErrorPopupParameters errorParams = new ErrorPopupParameters();
            errorParams.title = Localization.Instance.Get("strErrorLevelUpTitle");
            errorParams.failReason = string.Format(Localization.Instance.Get("strErrorLevelUpBody"), transaction.ErrorCodeString);

            StateBehavior.RunState("errorPopupNoPush", errorParams);

            yield break;
        }

        m_transactionHandledPlayerData = transaction.UpdatedPlayerData;
        // Fuse XP plus bonus, clamped to the server's final total; for example, current 900 with
        // 80 + 40 granted and a final of 1000 gives an earned XP of 100.
        m_earnedXP = transaction.FuseXp + transaction.FuseBonus;
        if (m_earnedXP + m_currXP > transaction.FinalXp)
        {
            m_earnedXP = transaction.FinalXp - m_currXP;
        }

        // now we have all the information required we can remove the loading state
        StateBehavior.RemoveTopState();

        // Show the Level Up animation screen
        m_animationComplete = false;

        StateParameters sp = new StateParameters();
        Dictionary<string, object> stateJsonData = new Dictionary<string, object>();
        // Passed to the animation screen through its state data.
        stateJsonData["fullScreen"] = true;
        sp.StateJsonData = stateJsonData;
        m_levelUpController = m_shellRoot.CreateScreen<LevelUpTestController>("LevelUpAnimationScreen", sp);

        // Push the screen onto the state machine
        m_shellRoot.PushScreen(m_levelUpController);

        // Hook up the events
        m_levelUpController.SetStartLevelSlide(gameObject, "StartLevelSlide");
        // Together with SetStartLevelSlide above, these hookups name public methods of this class
        // as strings, so renaming StartLevelSlide, ShakeThat, LevelUpAnimationComplete or
        // FinishLevelSlide breaks the link.
        m_levelUpController.SetScreenShake(gameObject, "ShakeThat");
        m_levelUpController.SetAnimationComplete(gameObject, "LevelUpAnimationComplete");
        m_levelUpController.SetFinishLevelSlide(gameObject, "FinishLevelSlide");

        // go through all material cards and get that card's position
        // we need it in 0 to 1 screen coordinates (Canvas width to 0....1.0
        List<Vector3> unitPos = new List<Vector3>();
        List<InventoryUnitDataDB> unitList = new List<InventoryUnitDataDB>();
        foreach (SortableUnit sUnit in m_materialCards)
        {
            if (sUnit.InventoryUnitData != null)
            {
                UnitCardController unit = (UnitCardController)sUnit.VisualObject;
                RectTransform rt = (RectTransform)unit.PortraitBorder.transform;
                // Takes the portrait border's origin in world space, shifts it by half the canvas
                // size, scales it by the canvas scale factor and converts it to a 0..1 viewport
                // point; for example, x 0 on a 1920-wide canvas at scale 1 becomes 960 before the
                // viewport step.
                Vector3 screenPos = rt.localToWorldMatrix.MultiplyPoint(Vector3.zero);

                RectTransform canvasRt = (RectTransform)(m_shellRoot.Canvas.transform);
                screenPos.x += canvasRt.rect.width * 0.5f;
                screenPos.y += canvasRt.rect.height * 0.5f;

                screenPos.x *= m_shellRoot.Canvas.scaleFactor;
                screenPos.y *= m_shellRoot.Canvas.scaleFactor;

                Vector3 viewportPoint = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(screenPos);

                unitPos.Add(viewportPoint);

                // The real portraits are hidden during the animation; LevelUpAnimationComplete
                // shows them again.
                unit.Portrait.gameObject.SetActive(false);
                unit.PortraitBorder.gameObject.SetActive(false);

                // fill in the unit list
                unitList.Add(unit.InventoryUnitData);
            }
        }

        // The two lists are parallel: position i belongs to unit i.
        m_levelUpController.SetIngredientCards(unitList, unitPos);

        // go through the base unit and get its center position for the centerpiece
        RectTransform brt = (RectTransform)m_baseUnitCard.PortraitBorder.transform;
        // Same conversion as for the materials, applied to the base card's border.
        Vector3 basePos = brt.localToWorldMatrix.MultiplyPoint(Vector3.zero);
        {
            RectTransform canvasRt = (RectTransform)(m_shellRoot.Canvas.transform);
            basePos.x += canvasRt.rect.width * 0.5f;
            basePos.y += canvasRt.rect.height * 0.5f;
        }

        basePos.x *= m_shellRoot.Canvas.scaleFactor;
        basePos.y *= m_shellRoot.Canvas.scaleFactor;

        Vector3 viewportPoint2 = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(basePos);

        // The base card is hidden during the animation and reactivated in
        // LevelUpAnimationComplete.
        m_baseUnitCard.gameObject.SetActive(false);
        m_levelUpController.SetSourceUnitCards(m_baseUnitCard.UnitMetaData, viewportPoint2);

        m_levelUpController.GetComponent<Animator>().SetTrigger("DoLevelUp");
    }

    /// <summary>
    /// Called by the animation screen and by the end of DoLevelUpBar. While the bar is still
    /// sliding it only records that the animation is done, and the slide calls it again when it
    /// ends. Otherwise it restores the visuals, pops the animation screen, applies the fuse to
    /// local data unless the server did, and resets the screen for another fuse.
    /// </summary>
    public void LevelUpAnimationComplete()
    {
        if (m_levelUpSliding)
        {
            Debug.Log("animationcomplete: waiting on level up sliding");
            m_animationComplete = true;
            return;
        }

        m_animationComplete = true;
        Debug.Log("level up animation complete!");

        // show the material portraits again before we pop the screen
        foreach (SortableUnit sUnit in m_materialCards)
        {
            if (sUnit.InventoryUnitData != null)
            {
                UnitCardController unit = (UnitCardController)sUnit.VisualObject;
                unit.Portrait.gameObject.SetActive(true);
                unit.PortraitBorder.gameObject.SetActive(true);
            }
        }

        m_baseUnitCard.gameObject.SetActive(true);

        m_shellRoot.PopScreen(m_levelUpController);

        // Update with local player data now
        PlayerDataDB localPlayer = GameMaster.Instance.LocalPlayerData;

        // get the latest iud
        m_baseUnitCard.InventoryUnitData = localPlayer.GetUnit(m_baseUnitCard.InventoryUnitData.InventoryUnitId);
        InventoryUnitDataDB iud = m_baseUnitCard.InventoryUnitData;
        
        // Only when the transaction left player data untouched are the XP added and the consumed
        // materials removed locally, then saved.
        if (!m_transactionHandledPlayerData)
        {
            // Add level to InventoryUnitData(on plr data)
            iud.TotalXP += m_earnedXP;

            // Remove all materials no longer on client
            foreach (SortableUnit sUnit in m_materialCards)
            {
                UnitCardController invUnitCard = (UnitCardController)(sUnit.VisualObject);
                if (invUnitCard.InventoryUnitData != null)
                {
                    Debug.Log("Remove unit: " + invUnitCard.InventoryUnitData);
                    localPlayer.RemoveUnit(invUnitCard.InventoryUnitData.InventoryUnitId);
                }
            }

            // Save player data now
            GameMaster.Instance.SavePlayerData();
        }

        Debug.Log("m_currxp: " + m_currXP + ", iud.totalxp: " + iud.TotalXP);
        // The saved total becomes the baseline for the next fuse.
        m_currXP = iud.TotalXP;

        UpdateBaseUnitStats();
        // Clearing the selection sets the preview back to zero gain, which redraws the bar and
        // recomputes the fuse button from an empty selection.
        UpdateMaterialUnits(new List<InventoryUnitDataDB>());

        // let the tutorial manager know we've done the level up
        m_shellRoot.SendTutorialMessage("levelUpFinished");
    }

    public void StartLevelSlide()
    {
        Debug.Log("startlevelslide");
        // Runs on this component, while the fuse coroutine runs on m_shellRoot.
        StartCoroutine(DoLevelUpBar());
    }

    public void FinishLevelSlide()
    {
        // Makes DoLevelUpBar jump to its final state on its next frame.
        m_levelUpSliding = false;
    }

    public void ShakeThat()
    {
        Debug.Log("aww yeah, shaking it");
    }

    /// <summary>
    /// Removes the placeholder listeners, cleans up each card, returns it to the prefab pool and
    /// empties the list, so the next Initialize builds a fresh row.
    /// </summary>
    protected override void Cleanup()
    {
        foreach (SortableUnit sUnit in m_materialCards)
        {
            UnitCardController invUnitCard = (UnitCardController)(sUnit.VisualObject);

            GameObject emptyPortrait = invUnitCard.EmptyPortrait;
            if (emptyPortrait != null)
            {
                Button emptyButton = emptyPortrait.GetComponent<Button>();
                if (emptyButton != null)
                {
                    emptyButton.onClick.RemoveAllListeners();
                }
            }

            invUnitCard.Cleanup();
            GameMaster.Instance.PrefabFactory.RecyclePrefab(invUnitCard.gameObject);
        }

        m_materialCards.Clear();

        base.Cleanup();
    }
}
