/*
 * Describes one ability: display text, icon and effect names, color, behaviour flags, timing and
 * ratio values, an activation rule, and a map of named string variables. The typed getters parse
 * that map on demand; on a missing or unparsable name they log an error and return a default.
 * Clone gives a copy with its own variable map, so one ability can start from another and change
 * its variables. GenerateDescriptionText feeds the timing and ratio values and every variable, as
 * named values, into the localized menu description.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityMetaData
{
    /// <summary>
    /// Charge time and proc chance start at Fx.One, every other number at zero, and every flag
    /// false. The short description starts at a prompt string and the activation rule at None.
    /// </summary>
    public AbilityMetaData()
    {
        m_abilityId = string.Empty;
        m_abilityClassName = string.Empty;
        m_strDisplayName = string.Empty;
        m_strInBattleDescription = string.Empty;
        m_strInMenuDescription = string.Empty;
        m_strShortDescription = "Add short description";
        m_iconSprite = string.Empty;
        m_vfxModule = string.Empty;
        m_abilityColor = AbilityColor.Red;
        m_hasPassive = false;
        m_hasActive = false;
        m_hasAttackOverride = false;
        m_hasPreattack = false;
        m_hasPeriodic = false;
        m_announceOnFire = false;
        m_showMeterForEnemy = false;
        m_duration = Fx.Zero;
        m_maxUses = 0;
        m_actionPointCost = 0;
        m_minStreakReq = 0;
        m_chargeTime = Fx.One;
        m_castTime = Fx.Zero;
        m_healthRatio = Fx.Zero;
        m_attackRatio = Fx.Zero;
        m_dpsRatio = Fx.Zero;
        m_procChance = Fx.One;
        m_activationRule = AbilityActivationRule.None;
        m_customVariables = new Dictionary<string, string>();
    }

    public string AbilityId { get { return m_abilityId; } set { m_abilityId = value; } }
    public string AbilityClassName { get { return m_abilityClassName; } set { m_abilityClassName = value; } }
    public string StrDisplayName { get { return m_strDisplayName; } set { m_strDisplayName = value; } }
    public string StrInBattleDescription { get { return m_strInMenuDescription; } }
    public string StrInMenuDescription{ get { return m_strInMenuDescription; } set { m_strInMenuDescription = value; } }
    public string StrShortDescription {get { return m_strShortDescription; } set { m_strShortDescription = value; } }
    public string IconSprite { get { return m_iconSprite; } set { m_iconSprite = value; } }
    public string VfxModule { get { return m_vfxModule; } set { m_vfxModule = value; } }
    public AbilityColor AbilityColor { get { return m_abilityColor; } set { m_abilityColor = value; } }
    public bool HasPassive { get { return m_hasPassive; } set { m_hasPassive = value; } }
    public bool HasActive { get { return m_hasActive; } set { m_hasActive = value; } }
    public bool HasAttackOverride { get { return m_hasAttackOverride; } set { m_hasAttackOverride = value; } }
    public bool HasPreattack { get { return m_hasPreattack; } set { m_hasPreattack = value; } }
    public bool HasPeriodic { get { return m_hasPeriodic; } set { m_hasPeriodic = value; } }
    public bool AnnounceOnFire { get { return m_announceOnFire; } set { m_announceOnFire = value; } }
    public bool ShowMeterForEnemy { get { return m_showMeterForEnemy; } set { m_showMeterForEnemy = value; } }
    /// <summary>
    /// True only for a positive duration, so a passive (negative) or instant (zero) ability is not
    /// timed.
    /// </summary>
    public bool IsTimed { get { return m_duration > 0; } }
    public Fx Duration { get { return m_duration; } set { m_duration = value; } }
    /// <summary>
    /// Zero or negative MaxUses both count as unlimited here.
    /// </summary>
    public bool HasLimitedUses { get { return m_maxUses > 0; } }
    public int MaxUses { get { return m_maxUses; } set { m_maxUses = value; } }
    public uint ActionPointCost { get { return m_actionPointCost; } set { m_actionPointCost = value; } }
    public int MinStreakReq { get { return m_minStreakReq; } set { m_minStreakReq = value; } }
    public Fx ChargeTime { get { return m_chargeTime; } set { m_chargeTime = value; } }
    public Fx CastTime { get { return m_castTime; } set { m_castTime = value; } }
    public Fx HealthRatio { get { return m_healthRatio; } set { m_healthRatio = value; } }
    public Fx AttackRatio { get { return m_attackRatio; } set { m_attackRatio = value; } }
    public Fx DpsRatio { get { return m_dpsRatio; } set { m_dpsRatio = value; } }
    public Fx ProcChance { get { return m_procChance; } set { m_procChance = value; } }
    public AbilityActivationRule ActivationRule { get { return m_activationRule; } set { m_activationRule = value; } }

    public void ClearVariables()
    {
        m_customVariables.Clear();
    }

    /// <summary>
    /// Setting a name that already exists overwrites its value.
    /// </summary>
    public void AddVariable(string varName, string varValue)
    {
        m_customVariables[varName] = varValue;
    }

    /// <summary>
    /// A missing name logs an error and gives an empty string, so callers cannot tell it from a
    /// variable stored as empty.
    /// </summary>
    public string GetStringVariable(string varName)
    {
        string strValue;
        if (m_customVariables.TryGetValue(varName, out strValue))
        {
            return strValue;
        }
        Debug.LogError("Variable '" + varName + "' not found");
        return string.Empty;
    }

    public int GetIntVariable(string varName)
    {
        return GetIntVariable(varName, 0);
    }

    /// <summary>
    /// Returns defaultValue, with an error logged, when the name is missing or the text is not an
    /// integer. For example "12" gives 12, while "1.5" gives defaultValue.
    /// </summary>
    public int GetIntVariable(string varName, int defaultValue)
    {
        string strValue;
        if (m_customVariables.TryGetValue(varName, out strValue))
        {
            int val;
            if (int.TryParse(strValue, out val))
            {
                return val;
            }
            Debug.LogError("Could not parse variable '" + varName + "' = '" + strValue + "' as int");
            return defaultValue;
        }
        Debug.LogError("Variable '" + varName + "' not found");
        return defaultValue;
    }

    /// <summary>
    /// Parses with the invariant culture, so "0.5" reads with a dot decimal point on any locale.
    /// Missing or unparsable text gives Fx.Zero with an error logged.
    /// </summary>
    public Fx GetFloatVariable(string varName)
    {
        string strValue;
        if (m_customVariables.TryGetValue(varName, out strValue))
        {
            float val;
            if (float.TryParse(strValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                return Fx.FromFloat(val);
            }
            Debug.LogError("Could not parse variable '" + varName + "' = '" + strValue + "' as float");
            return Fx.Zero;
        }
        Debug.LogError("Variable '" + varName + "' not found");
        return Fx.Zero;
    }

    /// <summary>
    /// Only empty text, "0", or "false" in any letter case reads as false; anything else, such as
    /// "no" or "2", reads as true. A missing name returns false with an error logged.
    /// </summary>
    public bool GetBoolVariable(string varName)
    {
        string strValue;
        if (m_customVariables.TryGetValue(varName, out strValue))
        {
            return !(string.IsNullOrEmpty(strValue) || strValue.Equals("0") || strValue.ToLower().Equals("false"));
        }
        Debug.LogError("Variable '" + varName + "' not found");
        return false;
    }

    /// <summary>
    /// Copies fields one by one and gives the copy a new variable dictionary, so adding or clearing
    /// variables on the copy leaves this object's map unchanged. A field added to the class must
    /// also be copied here, or the clone keeps the constructor default.
    /// </summary>
    public AbilityMetaData Clone()
    {
        AbilityMetaData copyMetaData = new AbilityMetaData();
        copyMetaData.m_abilityId = this.m_abilityId;
        copyMetaData.m_abilityClassName = this.m_abilityClassName;
        copyMetaData.m_strDisplayName = this.m_strDisplayName;
        copyMetaData.m_strInBattleDescription = this.m_strInBattleDescription;
        copyMetaData.m_strInMenuDescription = this.m_strInMenuDescription;
        copyMetaData.m_strShortDescription = this.m_strShortDescription;
        copyMetaData.m_iconSprite = this.m_iconSprite;
        copyMetaData.m_vfxModule = this.m_vfxModule;
        copyMetaData.m_abilityColor = this.m_abilityColor;
        copyMetaData.m_hasPassive = this.m_hasPassive;
        copyMetaData.m_hasActive = this.m_hasActive;
        copyMetaData.m_hasAttackOverride = this.m_hasAttackOverride;
        copyMetaData.m_hasPreattack = this.m_hasPreattack;
        copyMetaData.m_hasPeriodic = this.m_hasPeriodic;
        copyMetaData.m_announceOnFire = this.m_announceOnFire;
        copyMetaData.m_showMeterForEnemy = this.m_showMeterForEnemy;
        copyMetaData.m_duration = this.m_duration;
        copyMetaData.m_maxUses = this.m_maxUses;
        copyMetaData.m_actionPointCost = this.m_actionPointCost;
        copyMetaData.m_minStreakReq = this.m_minStreakReq;
        copyMetaData.m_chargeTime = this.m_chargeTime;
        copyMetaData.m_castTime = this.m_castTime;
        copyMetaData.m_healthRatio = this.m_healthRatio;
        copyMetaData.m_attackRatio = this.m_attackRatio;
        copyMetaData.m_dpsRatio = this.m_dpsRatio;
        copyMetaData.m_procChance = this.m_procChance;
        copyMetaData.m_activationRule = this.m_activationRule;

        copyMetaData.m_customVariables = new Dictionary<string, string>(this.m_customVariables);

        return copyMetaData;
    }

    /// <summary>
    /// Builds parallel key and value lists, the five fixed values first and then every custom
    /// variable in dictionary order. It passes them to Localization.Instance.Get with the menu
    /// description as the lookup key. A variable that shares a fixed value's name, such as
    /// "duration", appears twice in the lists.
    /// </summary>
    public string GenerateDescriptionText()
    {
        List<string> formatKeys = new List<string>();
        List<string> formatValues = new List<string>();

        // Concatenating with string.Empty turns the value into text through its ToString, which
        // AddLocalizableValue then tries to read back as a float.
        AddLocalizableValue("dpsRatio", string.Empty + m_dpsRatio, formatKeys, formatValues);
        AddLocalizableValue("healthRatio", string.Empty + m_healthRatio, formatKeys, formatValues);
        AddLocalizableValue("procChance", string.Empty + m_procChance, formatKeys, formatValues);
        AddLocalizableValue("duration", string.Empty + m_duration, formatKeys, formatValues);
        AddLocalizableValue("castTime", string.Empty + m_castTime, formatKeys, formatValues);
        
        foreach (KeyValuePair<string, string> kp in m_customVariables)
        {
            AddLocalizableValue(kp.Key, kp.Value, formatKeys, formatValues);
        }

        return Localization.Instance.Get(m_strInMenuDescription, formatKeys.ToArray(), formatValues.ToArray());
    }

    /// <summary>
    /// Shows numbers with at most two decimals and drops trailing zeros; when the key contains
    /// "Pct" (case-sensitive), the number is first multiplied by 100. Example: key "critPct" with
    /// "0.125" gives "12.5", and key "dpsRatio" with "2.500" gives "2.5". Text that is not a number
    /// is passed through unchanged.
    /// </summary>
    private void AddLocalizableValue(string key, object value, List<string> keys, List<string> values)
    {
        keys.Add(key);

        float f;
        bool isValidFloat = float.TryParse(value.ToString(), out f);

        if (key.Contains("Pct") && isValidFloat)
        {
            values.Add(string.Format("{0:0.##}", (f * 100.0f)));
        }
        else
        {
            if (isValidFloat)
            {
                values.Add(string.Format("{0:0.##}", f));
            }
            else
            {
                values.Add(value.ToString());
            }
        }
    }

    private string m_abilityId;
    private string m_abilityClassName;
    private string m_strDisplayName;
    private string m_strInBattleDescription;
    private string m_strInMenuDescription;
    private string m_strShortDescription;
    private string m_iconSprite;
    private string m_vfxModule;
    private AbilityColor m_abilityColor;
    private bool m_hasPassive;
    private bool m_hasActive;
    private bool m_hasAttackOverride;
    private bool m_hasPreattack;
    private bool m_hasPeriodic;
    private bool m_announceOnFire;
    private bool m_showMeterForEnemy;
    private int m_maxUses;                         // 0 = unlimited uses
    private uint m_actionPointCost;
    private int m_minStreakReq;
    private Fx m_duration;                                // < 0 = always there (passive), 0 = instant (active no persist buff), > 0 = buff duration
    private Fx m_chargeTime;
    private Fx m_castTime;
    private Fx m_healthRatio;
    private Fx m_attackRatio;
    private Fx m_dpsRatio;
    private Fx m_procChance;
    private AbilityActivationRule m_activationRule;
    /// <summary>
    /// Values stay as text and are parsed only when a typed getter asks for them.
    /// </summary>
    private Dictionary<string, string> m_customVariables;
}
