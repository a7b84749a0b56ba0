/*
 * Fills and shows a unit details popup from unit meta-data and, when given, a live unit instance,
 * then hides it when the mouse is released over it. Awake caches child renderers and text
 * components by child name, so ShowInfo must only run after Awake. ShowInfo activates the object,
 * chooses between static meta-data values and the instance's current stats, formats them, and
 * picks a frame sprite by damage type. HideInfo deactivates the object and raises OnPopupClosed,
 * and OnMouseUp calls HideInfo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows unit type, ability, and unit name. Hides on mouse-up.
/// </summary>
public class CardInfoPopup : MonoBehaviour
{
    /// <summary>
    /// Frame sprites set in the inspector; ShowInfo puts one of them on the type frame renderer
    /// according to the unit's damage type.
    /// </summary>
    [SerializeField] private Sprite m_fireFrame;
    [SerializeField] private Sprite m_waterFrame;
    [SerializeField] private Sprite m_natureFrame;
    [SerializeField] private Sprite m_lightningFrame;
    [SerializeField] private Sprite m_earthFrame;

    private SpriteRenderer m_portraitRenderer;
    private SpriteRenderer m_typeFrameRenderer;
    private TextMesh m_nameText;
    private TextMesh m_hpText;
    private TextMesh m_dpsText;
    private TextMesh m_damageText;
    private TextMesh m_hitsText;
    private TextMesh m_speedText;
    private TextLabel m_abilityNameLabel;
    private TextLabel m_abilityDescriptionLabel;
    private TextLabel m_unitLevelLabel;
    private TextLabel m_traitsLabel;

    public event CardInfoPopupClosedDelegate OnPopupClosed;

    public delegate void CardInfoPopupClosedDelegate();

    void Awake()
    {
        // Each lookup needs a child with exactly this name and component; a missing child makes
        // FindChild return null, and the GetComponent call on it then throws.
        m_portraitRenderer = transform.FindChild("UnitPortrait").GetComponent<SpriteRenderer>();
        m_typeFrameRenderer = transform.FindChild("UnitTypeFrame").GetComponent<SpriteRenderer>();
        m_nameText = transform.FindChild("UnitName").GetComponent<TextMesh>();
        m_hpText = transform.FindChild("UnitHP").GetComponent<TextMesh>();
        m_dpsText = transform.FindChild("UnitDPS").GetComponent<TextMesh>();
        m_damageText = transform.FindChild("UnitDamage").GetComponent<TextMesh>();
        m_hitsText = transform.FindChild("UnitHits").GetComponent<TextMesh>();
        m_speedText = transform.FindChild("UnitSpeed").GetComponent<TextMesh>();
        m_abilityNameLabel = transform.FindChild("UnitAbilityName").GetComponent<TextLabel>();
        m_abilityDescriptionLabel = transform.FindChild("UnitAbilityDescription").GetComponent<TextLabel>();
        m_unitLevelLabel = transform.FindChild("UnitLevel").GetComponent<TextLabel>();
        m_traitsLabel = transform.FindChild("TraitsLabel").GetComponent<TextLabel>();
    }

    // Use this for initialization
    void Start()
    {
    }

    public void ShowInfo(UnitMetaData metaData, UnitInstance unitInstance)
    {
        // Make popup visible
        gameObject.SetActive(true);

        // If no card, show meta-data. Otherwise, show the card's current stats.
        uint level = metaData.MaxLevel;
        // Without an instance these placeholder values are what the popup shows, so hp, damage and
        // hits read "1" and speed and DPS read "1.0".
        uint hp = 1;
        uint damage = 1;
        uint numHits = 1;
        float attackSpeed = 1.0f;
        float dps = 1.0f;
        if (unitInstance != null)
        {
            UnitStatsCard statsCard = unitInstance.StatsCard;
            level = statsCard.Level;
            hp = unitInstance.CurrentHealth;
            damage = statsCard.AttackDamageFinal;
            numHits = statsCard.NumAttacksFinal;
            attackSpeed = (float)statsCard.ActionSpeedFinal * 60; // Convert to seconds.
            dps = (float)statsCard.DPSFinal;
            // A unit that cannot attack shows zero for every attack stat, so speed and DPS display
            // as "0.0".
            if (!unitInstance.CanAttack)
            {
                damage = 0;
                numHits = 0;
                attackSpeed = 0;
                dps = 0;
            }

            // Build up a big string of trait descriptions
            string traitDescriptions = string.Empty;
            // Traits with no TraitData entry or no matching ability are skipped silently; each
            // kept name ends with a newline, so the text has a trailing line break.
            foreach (string traitName in unitInstance.Traits)
            {
                TraitData traitData = GameConstants.GetTrait(traitName);
                if (traitData != null)
                {
                    AbilityBase ability = unitInstance.GetAbility<AbilityBase>(traitData.AbilityId, 0, 0);
                    if (ability != null)
                    {
                        traitDescriptions += (Localization.Instance.Get(ability.StrDisplayName) + "\n");
                    }
                }
            }
            m_traitsLabel.Text = traitDescriptions;
        }
        else
        {
            // Cleared so traits from a previously shown unit do not remain on the label.
            m_traitsLabel.Text = string.Empty;
        }

        // Callouts
        m_portraitRenderer.sprite = ResourceObjects.Load(metaData.PortraitSpriteName);
        m_typeFrameRenderer.sprite = getFrameForType(metaData.UnitType);
        m_nameText.text = Localization.Instance.Get(metaData.StrDisplayName);
        m_hpText.text = "" + hp;
        m_damageText.text = "" + damage;
        m_hitsText.text = "" + numHits;
        // Example: 1.25 becomes 13 and is shown as "1.3"; 0.04 becomes 0 and is shown as "0.0".
        // Splitting into quotient and remainder prints one decimal digit.
        int attackSpeed10s = (int)(attackSpeed * 10 + 0.5f);             // Round to nearest 10th
        m_speedText.text = "" + (attackSpeed10s / 10) + "." + (attackSpeed10s % 10);
        int dps10s = (int)(dps * 10 + 0.5f); // Round to nearest 10th
        m_dpsText.text = "" + (dps10s / 10) + "." + (dps10s % 10);

        AbilityBase uiAbility = null;
        if (unitInstance != null)
        {
            // Choose to show the currently active ability or (if not) one of its abilities.
            if (unitInstance.ActiveAbility != null)
            {
                uiAbility = unitInstance.ActiveAbility;
            }
            else
            {
                // Falls back to the first listed ability; with no abilities, both ability labels
                // are set to empty.
                uiAbility = (unitInstance.Abilities.Count > 0) ? unitInstance.Abilities[0] : null;
            }
        }
        m_abilityNameLabel.Text = (uiAbility != null) ? Localization.Instance.Get(uiAbility.StrDisplayName) : string.Empty;
        m_abilityDescriptionLabel.Text = (uiAbility != null) ? uiAbility.GenerateContextualDescription() : string.Empty;
        m_unitLevelLabel.Text = "" + level;
    }

    public void HideInfo()
    {
        gameObject.SetActive(false);

        // Callback
        if (OnPopupClosed != null)
        {
            // Raised after deactivation, so subscribers already see the popup hidden.
            OnPopupClosed();
        }
    }

    private Sprite getFrameForType(DamageType damageType)
    {
        switch (damageType)
        {
            case DamageType.Fire:
                return m_fireFrame;
            case DamageType.Water:
                return m_waterFrame;
            case DamageType.Nature:
                return m_natureFrame;
            // Light maps to the lightning frame and Dark to the earth frame; None, True and any
            // other value get the fire frame.
            case DamageType.Light:
                return m_lightningFrame;
            case DamageType.Dark:
                return m_earthFrame;
            case DamageType.None:
            case DamageType.True:
            default:
                return m_fireFrame;
        }
    }

    void OnMouseDown()
    {
    }

    void OnMouseUp()
    {
        // Releasing a press that began on this object's collider closes the popup and fires
        // OnPopupClosed.
        HideInfo();
    }
}
