/*
 * Turns a tab-separated ability table into a list of AbilityMetaData. The first line names the
 * columns, the second is skipped, and each later line with an ability id becomes one entry,
 * returned in row order. A row may name a parent id from an earlier row; it then starts as a clone
 * of the parent's data, custom parameter slots included, and only its non-empty cells override.
 * Rows with no id, a repeated id or an unknown parent are skipped. Numeric cells that cannot be
 * read keep the current value.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityTableParser
{
    /// <summary>
    /// Number of paramNameN/paramValueN column pairs read per row, with N running from 1 to 8, and
    /// the size of each TempAbilityInfo slot array.
    /// </summary>
    private const int MaxCustomVars = 8;

    public static List<AbilityMetaData> ParseAbilities(string rawTextData)
    {
        List<AbilityMetaData> abilityList = new List<AbilityMetaData>();
        // Null input gives an empty list with a warning.
        if (rawTextData == null)
        {
            Debug.LogWarning("Null ability table");
            return abilityList;
        }

        char separator = '\t';
        // Stripping carriage returns first lets files with CRLF line endings split into clean
        // lines.
        string[] lines = rawTextData.Replace("\r", string.Empty).Split('\n');
        // Two or fewer lines means there is no row beyond the header and the skipped second line.
        if (lines.Length <= 2)
        {
            Debug.LogWarning("Data table has no actual entries");
            return abilityList;
        }

        // Map the title keywords to their column indexes
        Dictionary<string, int> keyMap = new Dictionary<string, int>();
        // Each title maps to its column index. For a repeated title the first column wins, and
        // empty titles are ignored, so blank columns can never be looked up.
        string[] titles = lines[0].Split(separator);
        for (int x = 0; x < titles.Length; ++x)
        {
            string key = titles[x];
            if (keyMap.ContainsKey(key))
            {
                Debug.LogWarning("Duplicate key '" + key + "'");
            }
            else if (key.Length > 0)
            {
                keyMap[key] = x;
            }
        }

        // Create the assets
        Dictionary<string, TempAbilityInfo> abilityMap = new Dictionary<string, TempAbilityInfo>();
        string keyInstId = "abilityId";
        string keyParentId = "parentAbilityId";
        string keyAbilityClass = "abilityClass";
        string keyDisplayName = "displayName";
        string keyInMenuDesc = "menuDescription";
        string keyShortDescription = "shortDescription";
        string keyIcon = "icon";
        string keyVfx = "vfx";
        string keyColor = "abilityColor";
        string keyIsPassive = "hasPassive";
        string keyIsActive = "hasActive";
        string keyIsAttackOverride = "hasAttackOverride";
        string keyIsPreattack = "hasPreattack";
        string keyIsPeriodic = "hasPeriodic";
        string keyAnnounceOnFire = "announceOnFire";
        string keyShowMeterForEnemy = "showMeterForEnemy";
        string keyDuration = "duration";
        string keyMaxUses = "maxUses";
        string keyAPCost = "APCost";
        string keyMinStreakReq = "minStreakReq";
        string keyChargeTime = "chargeTime";
        string keyCastTime = "castTime";
        string keyHealthRatio = "healthRatio";
        string keyAttackRatio = "attackRatio";
        string keyDpsRatio = "dpsRatio";
        string keyProcChance = "procChance";
        string keyActivationRule = "activationRule";

        // Rows start at index 2, so the file's second line is never read as data.
        for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
        {
            // Blank lines, such as the one produced by a trailing newline, are skipped.
            if (lines[lineIndex].Length <= 0)
            {
                continue;
            }
            string[] fields = lines[lineIndex].Split(separator);
            string instId = getValue(keyInstId, keyMap, fields);
            string parentId = getValue(keyParentId, keyMap, fields);

            if ((instId == null) || (instId.Length <= 0))
            {
                continue;
            }
            // The first row with a given id wins; later duplicates are logged and dropped.
            if (abilityMap.ContainsKey(instId))
            {
                Debug.LogError("Duplicate ability instanceId '" + instId + "'");
                continue;
            }

            TempAbilityInfo copyInfo = null;
            TempAbilityInfo thisInfo = null;
            // A parent must appear above its child, because abilityMap holds only rows already
            // read.
            if ((parentId != null) && (parentId.Length > 0))
            {
                if (!abilityMap.TryGetValue(parentId, out copyInfo))
                {
                    Debug.LogError("Could not find parent instanceId '" + parentId + "'");
                    continue;
                }
                // The copy constructor shares the parent's MetaData reference, so it is replaced
                // with a clone before any change. Without the clone, edits to the child would also
                // change the parent already in the result list. Clearing the clone's variables
                // lets them be rebuilt below from the inherited slot arrays merged with this row's
                // cells.
                thisInfo = new TempAbilityInfo(copyInfo);
                thisInfo.MetaData = copyInfo.MetaData.Clone();
                thisInfo.MetaData.ClearVariables();
            }
            else
            {
                thisInfo = new TempAbilityInfo();
                thisInfo.MetaData = new AbilityMetaData();
            }
            abilityMap.Add(instId, thisInfo);

            // getValue returns an empty string, never null, for a missing column or a short row.
            // The checks below treat empty as keeping the current value.
            string name = getValue(keyDisplayName, keyMap, fields);
            string desc = getValue(keyInMenuDesc, keyMap, fields);
            string aClass = getValue(keyAbilityClass, keyMap, fields);
            string shortDescription = getValue(keyShortDescription, keyMap, fields);
            string icon = getValue(keyIcon, keyMap, fields);
            string vfx = getValue(keyVfx, keyMap, fields);
            string colorString = getValue(keyColor, keyMap, fields);
            string isPassive = getValue(keyIsPassive, keyMap, fields);
            string isActive = getValue(keyIsActive, keyMap, fields);
            string isAttackOverride = getValue(keyIsAttackOverride, keyMap, fields);
            string isPreattack = getValue(keyIsPreattack, keyMap, fields);
            string isPeriodic = getValue(keyIsPeriodic, keyMap, fields);
            string announceOnFire = getValue(keyAnnounceOnFire, keyMap, fields);
            string showMeterForEnemy = getValue(keyShowMeterForEnemy, keyMap, fields);
            string duration = getValue(keyDuration, keyMap, fields);
            string maxUses = getValue(keyMaxUses, keyMap, fields);
            string APCost = getValue(keyAPCost, keyMap, fields);
            string minStreakReq = getValue(keyMinStreakReq, keyMap, fields);
            string chargeTime = getValue(keyChargeTime, keyMap, fields);
            string castTime = getValue(keyCastTime, keyMap, fields);
            string healthRatio = getValue(keyHealthRatio, keyMap, fields);
            string attackRatio = getValue(keyAttackRatio, keyMap, fields);
            string dpsRatio = getValue(keyDpsRatio, keyMap, fields);
            string procChance = getValue(keyProcChance, keyMap, fields);
            string activationRule = getValue(keyActivationRule, keyMap, fields);
            
            // fill out custom values first
            for (int v = 0; v < MaxCustomVars; ++v)
            {
                // Only a non-empty cell overrides a slot, so a child keeps its parent's name or
                // value wherever its own cell is blank. Example: parent slot 1 holds "heal" =
                // "10", and a child row with paramName1 empty and paramValue1 "20" ends with
                // "heal" = "20".
                string key = getValue("paramName"+(v+1), keyMap, fields);
                string val = getValue("paramValue"+(v+1), keyMap, fields);
                if (key.Length > 0)
                {
                    thisInfo.CustomKeys[v] = key;
                }
                if (val.Length > 0)
                {
                    thisInfo.CustomValues[v] = val;
                }
            }

            // Apply modifications
            AbilityMetaData data = thisInfo.MetaData;
            // The id is set from every row, so a child never keeps its parent's id.
            data.AbilityId = instId;

            if ((aClass != null) && (aClass.Length > 0))
            {
                data.AbilityClassName = aClass;
            }
            if ((name != null) && (name.Length > 0))
            {
                data.StrDisplayName = name;
            }
            if ((desc != null) && (desc.Length > 0))
            {
                data.StrInMenuDescription = desc;
            }
            if ((shortDescription != null) && (shortDescription.Length > 0))
            {
                data.StrShortDescription = shortDescription;
            }
            if ((icon != null) && (icon.Length > 0))
            {
                data.IconSprite = icon;
            }
            if ((vfx != null) && (vfx.Length > 0))
            {
                data.VfxModule = vfx;
            }
            if ((colorString != null) && (colorString.Length > 0))
            {
                // Red is passed as the fallback value for the color text.
                data.AbilityColor = GameUtil.ParseEnum<AbilityColor>(colorString, AbilityColor.Red);
            }
            if ((isPassive != null) && (isPassive.Length > 0))
            {
                data.HasPassive = parseBool(isPassive);
            }
            if ((isActive != null) && (isActive.Length > 0))
            {
                data.HasActive = parseBool(isActive);
            }
            if ((isAttackOverride != null) && (isAttackOverride.Length > 0))
            {
                data.HasAttackOverride = parseBool(isAttackOverride);
            }
            if ((isPreattack != null) && (isPreattack.Length > 0))
            {
                data.HasPreattack = parseBool(isPreattack);
            }
            if ((isPeriodic != null) && (isPeriodic.Length > 0))
            {
                data.HasPeriodic = parseBool(isPeriodic);
            }
            if ((announceOnFire != null) && (announceOnFire.Length > 0))
            {
                data.AnnounceOnFire = parseBool(announceOnFire);
            }
            if ((showMeterForEnemy != null) && (showMeterForEnemy.Length > 0))
            {
                data.ShowMeterForEnemy = parseBool(showMeterForEnemy);
            }
            if ((duration != null) && (duration.Length > 0))
            {
                // The current value is the fallback, so unreadable text leaves the inherited or
                // default value in place.
                data.Duration = parseFloat(duration, data.Duration);
            }
            if ((maxUses != null) && (maxUses.Length > 0))
            {
                data.MaxUses = parseInt(maxUses, data.MaxUses);
            }
            if ((APCost != null) && (APCost.Length > 0))
            {
                data.ActionPointCost = (uint)parseInt(APCost, (int)data.ActionPointCost);
            }
            if ((minStreakReq != null) && (minStreakReq.Length > 0))
            {
                data.MinStreakReq = parseInt(minStreakReq, data.MinStreakReq);
            }
            if ((chargeTime != null) && (chargeTime.Length > 0))
            {
                data.ChargeTime = parseFloat(chargeTime, data.ChargeTime);
            }
            if ((castTime != null) && (castTime.Length > 0))
            {
                data.CastTime = parseFloat(castTime, data.CastTime);
            }
            if ((healthRatio != null) && (healthRatio.Length > 0))
            {
                data.HealthRatio = parseFloat(healthRatio, data.HealthRatio);
            }
            if ((attackRatio != null) && (attackRatio.Length > 0))
            {
                data.AttackRatio = parseFloat(attackRatio, data.AttackRatio);
            }
            if ((dpsRatio != null) && (dpsRatio.Length > 0))
            {
                data.DpsRatio = parseFloat(dpsRatio, data.DpsRatio);
            }
            if ((procChance != null) && (procChance.Length > 0))
            {
                data.ProcChance = parseFloat(procChance, data.ProcChance);
            }
            if ((activationRule != null) && (activationRule.Length > 0))
            {
                data.ActivationRule = parseActivationRule(activationRule, data.ActivationRule);
            }
            for (int v = 0; v < MaxCustomVars; ++v)
            {
                // A slot becomes a variable only when it has a non-empty name and a value. A name
                // whose value was never given in this row or any parent is dropped.
                if ((thisInfo.CustomKeys[v] != null) && (thisInfo.CustomKeys[v].Length > 0) && (thisInfo.CustomValues[v] != null))
                {
                    data.AddVariable(thisInfo.CustomKeys[v], thisInfo.CustomValues[v]);
                }
            }

            // The object added here is the same one held in abilityMap; later children clone it
            // rather than edit it.
            abilityList.Add(data);
        }

        return abilityList;
    }

    /// <summary>
    /// Returns the cell in key's column, or an empty string with a warning when the column is
    /// absent or the row has too few cells. An absent column therefore warns on every call, once
    /// per row that asks for it.
    /// </summary>
    private static string getValue(string key, Dictionary<string, int> keyMap, string[] values)
    {
        int loc = -1;
        if (keyMap.TryGetValue(key, out loc))
        {
            if ((loc >= 0) && (loc < values.Length))
            {
                return values[loc];
            }
            else
            {
                Debug.LogWarning("Unit does not have value for key " + key);
            }
        }
        else
        {
            Debug.LogWarning("KeyMap does not have value for key " + key);
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns defaultValue when the text is not a whole number, such as "3.0".
    /// </summary>
    private static int parseInt(string value, int defaultValue)
    {
        int val = defaultValue;
        if (int.TryParse(value, out val))
        {
            return val;
        }
        return defaultValue;
    }

    /// <summary>
    /// Uses the invariant culture, so a dot is the decimal separator whatever the device locale;
    /// "0.25" reads as 0.25.
    /// </summary>
    private static Fx parseFloat(string value, Fx defaultValue)
    {
        float val;
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
        {
            return Fx.FromFloat(val);
        }
        return defaultValue;
    }

    /// <summary>
    /// "0", "no" and "false" in any letter case read as false; any other non-empty text, such as
    /// "yes" or "x", reads as true.
    /// </summary>
    private static bool parseBool(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }
        string lower = value.ToLower();
        if (lower.Equals("0") || lower.Equals("no") || lower.Equals("false"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Matches the five rule names exactly, letter case included, so "custom" is not recognised.
    /// Empty text gives None, and unknown text logs an error and gives None.
    /// </summary>
    private static AbilityActivationRule parseActivationRule(string rule, AbilityActivationRule defaultRule)
    {
        if (string.IsNullOrEmpty(rule))
        {
            return AbilityActivationRule.None;
        }
        string lower = rule;
        if (lower.Equals("Custom"))
        {
            return AbilityActivationRule.Custom;
        }
        if (lower.Equals("EnemyAny"))
        {
            return AbilityActivationRule.EnemyAny;
        }
        if (lower.Equals("EnemySameLane"))
        {
            return AbilityActivationRule.EnemySameLane;
        }
        if (lower.Equals("AllyAdjacent"))
        {
            return AbilityActivationRule.AllyAdjacent;
        }
        if (lower.Equals("EmptyTile"))
        {
            return AbilityActivationRule.EmptyTile;
        }
        Debug.LogError("Could not parse activation rule '" + rule + "'");
        return AbilityActivationRule.None;
    }
	
	/// <summary>
	/// Holds state while a row is built: the ability data plus the custom parameter names and
	/// values by slot. These are kept apart from the variable map so a child can inherit and
	/// override single slots.
	/// </summary>
	private class TempAbilityInfo
	{
		public TempAbilityInfo()
		{
			CustomKeys = new string[MaxCustomVars];
			CustomValues = new string[MaxCustomVars];
		}
		
		/// <summary>
		/// The slot arrays are copied, so a child's changes never reach the parent. MetaData stays
		/// the same reference until the caller swaps in a clone.
		/// </summary>
		public TempAbilityInfo(TempAbilityInfo other)
		{
			this.MetaData = other.MetaData;
			this.CustomKeys = new string[other.CustomKeys.Length];
			this.CustomValues = new string[other.CustomValues.Length];
			System.Array.Copy(other.CustomKeys, this.CustomKeys, CustomKeys.Length);
			System.Array.Copy(other.CustomValues, this.CustomValues, CustomValues.Length);
		}
		
		public AbilityMetaData MetaData;
		public string[] CustomKeys;
		public string[] CustomValues;
    }
}
