/*
 * Turns a tab-separated unit table into a list of UnitMetaData. The first row names the columns
 * and is mapped to column indexes, and the second row is skipped. Each later row becomes one unit
 * whose cells are read by column name through getValue. A row may name an earlier row as its
 * parent: it then starts from a copy of the parent's data, and its blank cells keep the inherited
 * values. Ability and descriptor columns are held per slot in a temporary record, so inherited
 * slots can be overridden or cleared before they are flattened into the unit's lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTableParser
{
    /// <summary>
    /// Per-row working state kept by unit id. Its slot arrays remember which ability or descriptor
    /// came from which numbered column, which the flattened lists do not keep.
    /// </summary>
    private class TempUnitInfo
    {
        public UnitMetaData MetaData;
        public string[] Abilities;
        public string[] Descriptors;

        public TempUnitInfo()
        {
            Abilities = new string[MaxAbilities];
            Descriptors = new string[MaxDescriptors];
        }

        /// <summary>
        /// Copies into new arrays, so a child row writing its own slots never changes the parent's
        /// arrays. MetaData is shared here only until the caller replaces it with a clone.
        /// </summary>
        public TempUnitInfo(TempUnitInfo other)
        {
            MetaData = other.MetaData;
            Abilities = new string[other.Abilities.Length];
            System.Array.Copy(other.Abilities, Abilities, Abilities.Length);
            Descriptors = new string[other.Descriptors.Length];
            System.Array.Copy(other.Descriptors, Descriptors, Descriptors.Length);
        }
    }

    /// <summary>
    /// Columns ability1 to ability6 and descriptor1 to descriptor4 are read; header numbering
    /// starts at 1.
    /// </summary>
    private const int MaxAbilities = 6;
    private const int MaxDescriptors = 4;

    public UnitTableParser()
    {
    }

    public static List<UnitMetaData> ParseUnits(string rawTextData)
    {
        List<UnitMetaData> units = new List<UnitMetaData>();

        // Null input logs an error and yields an empty list rather than throwing.
        if (null == rawTextData)
        {
            Debug.LogError("Null unit data");
            return units;
        }

        char delimiter = '\t';
        // newlines are \r\n, remove \r
        string parsableStr = rawTextData.Replace("\r", string.Empty);
        string[] rows = parsableStr.Split('\n');

        // first row has the keys with tab delimiters, entries start at the third row
        // test if array has actual rows we can parse first
        if (rows.Length <= 2)
        {
            Debug.LogWarning("Data table has no actual entries");
            return units;
        }

        Dictionary<string, int> keyMap = new Dictionary<string, int>();
        string[] keys = rows[0].Split(delimiter);
        // The first column with a given name wins and later duplicates only warn. Blank header
        // cells are never mapped, so cells under them are never read.
        for (int j = 0; j < keys.Length; j++)
        {
            string key = keys[j];
            if (keyMap.ContainsKey(key))
            {
                Debug.LogWarning("Duplicate key '" + key + "'");
            }
            else
            {
                if (key.Length > 0)
                {
                    keyMap[key] = j;
                }
            }
        }

        // Holds every accepted row so later rows can inherit from it; a parent must therefore
        // appear above its children.
        Dictionary<string, TempUnitInfo> unitIdToInfo = new Dictionary<string, TempUnitInfo>();

        string KeyUnitId = "unitId";
        string KeyParentUnitId = "parentUnitId";
        string KeyCardNumber = "cardNumber";
        string KeyDisplayName = "displayName";
        string KeySubName = "subName";
        string KeyPortrait = "portrait";
        string KeyFoilPortrait = "foilPortrait";
        string KeyMinigameStyle = "minigameStyle";
        string KeyType = "type";
        string KeyRarity = "rarity";
        string KeyCost = "teamCost";
        string KeyIsBasic = "isBasic";
        string KeyIsMaterial = "isMaterial";
        string KeyHealthBase = "baseHealth";
        string KeyAttackBase = "baseAttack";
        string KeyHealthNext = "endHealth";
        string KeyAttackNext = "endAttack";
        string KeyMaxLevel = "maxLevel";
        string KeyNumAttacks = "numAttacks";
        string KeyRate = "interval";
        string KeyCanAttack = "canAttack";
        string KeyAbility = "ability";
        string KeyDescriptor = "descriptor";
        string KeyFodderXp = "fodderXp";
        string KeySellValue = "sellValue";
        string KeyMaxLevelXp = "maxLevelXp";

        // entries start at the third row
        for (int i = 2; i < rows.Length; i++)
        {
            string row = rows[i];
            if (row.Length <= 0)
            {
                continue;
            }

            string[] values = row.Split(delimiter);
            string unitId = getValue(KeyUnitId, keyMap, values);
            string parentUnitId = getValue(KeyParentUnitId, keyMap, values);
            // Rows whose unitId cell is blank, or missing from a short row, are dropped without a
            // further message.
            if (string.IsNullOrEmpty(unitId))
            {
                // skip empty ids
                continue;
            }

            // A repeated id is logged and the whole row is ignored; the first row with that id
            // stays in effect.
            if (unitIdToInfo.ContainsKey(unitId))
            {
                Debug.LogError("Duplicate unitId '" + unitId + "'");
            }
            else
            {
                TempUnitInfo parentTempInfo = null;
                TempUnitInfo tempInfo = null;
                if (!string.IsNullOrEmpty(parentUnitId))
                {
                    // The child copies the parent's slot arrays and a clone of its metadata. The
                    // cloned lists are emptied because they are rebuilt from the slot arrays at
                    // the end of the row, which would otherwise add inherited entries twice.
                    if (unitIdToInfo.TryGetValue(parentUnitId, out parentTempInfo))
                    {
                        tempInfo = new TempUnitInfo(parentTempInfo);
                        tempInfo.MetaData = parentTempInfo.MetaData.Clone();
                        // reset these because we might have inherited bad data
                        tempInfo.MetaData.Abilities.Clear();
                        tempInfo.MetaData.Descriptors.Clear();
                    }
                    else
                    {
                        // An unknown parent skips the row before its id is registered, so any
                        // child naming this row is rejected too.
                        Debug.LogError("Could not find parent unitId '" + parentUnitId + "'");
                        continue;
                    }
                }
                else
                {
                    tempInfo = new TempUnitInfo();
                    tempInfo.MetaData = new UnitMetaData();
                }

                // Registered before the cells are parsed. Later rows that inherit from it still
                // see the finished values, because each row is completed before the next one
                // begins.
                unitIdToInfo.Add(unitId, tempInfo);

                string cardNumber = getValue(KeyCardNumber, keyMap, values);
                string displayName = getValue(KeyDisplayName, keyMap, values);
                string subName = getValue(KeySubName, keyMap, values);
                string portrait = getValue(KeyPortrait, keyMap, values);
                string foilPortrait = getValue(KeyFoilPortrait, keyMap, values);
                string minigameStyle = getValue(KeyMinigameStyle, keyMap, values);
                string type = getValue(KeyType, keyMap, values);
                string rarity = getValue(KeyRarity, keyMap, values);
                string cost = getValue(KeyCost, keyMap, values);
                string basic = getValue(KeyIsBasic, keyMap, values);
                string material = getValue(KeyIsMaterial, keyMap, values);
                string healthBase = getValue(KeyHealthBase, keyMap, values);
                string attackBase = getValue(KeyAttackBase, keyMap, values);
                string healthNext = getValue(KeyHealthNext, keyMap, values);
                string attackNext = getValue(KeyAttackNext, keyMap, values);
                string maxLevel = getValue(KeyMaxLevel, keyMap, values);
                string numAttacks = getValue(KeyNumAttacks, keyMap, values);
                string canAttack = getValue(KeyCanAttack, keyMap, values);
                string rate = getValue(KeyRate, keyMap, values);
                string fodderXp = getValue(KeyFodderXp, keyMap, values);
                string sellValue = getValue(KeySellValue, keyMap, values);
                string maxLevelXP = getValue(KeyMaxLevelXp, keyMap, values);

                // A blank cell leaves the inherited or empty slot alone, while null in any letter
                // case clears it. Example: parent slots [Fire, Ice] with a blank ability1 and NULL
                // in ability2 give slots [Fire, null] and the list [Fire].
                for (int aIdx = 0; aIdx < MaxAbilities; ++aIdx)
                {
                    string ability = getValue(KeyAbility + (aIdx + 1), keyMap, values);
                    if (!string.IsNullOrEmpty(ability))
                    {
                        if (ability.ToLower().Equals("null"))
                        {
                            tempInfo.Abilities[aIdx] = null;
                        }
                        else
                        {
                            tempInfo.Abilities[aIdx] = ability;
                        }
                    }
                }

                for (int aIdx = 0; aIdx < MaxDescriptors; ++aIdx)
                {
                    string descriptor = getValue(KeyDescriptor + (aIdx + 1), keyMap, values);
                    if (!string.IsNullOrEmpty(descriptor))
                    {
                        // Descriptors are trimmed before the null check and before storing;
                        // abilities are not.
                        string desc = descriptor.Trim();
                        if (desc.ToLower().Equals("null"))
                        {
                            tempInfo.Descriptors[aIdx] = null;
                        }
                        else
                        {
                            tempInfo.Descriptors[aIdx] = desc;
                        }
                    }
                }

                UnitMetaData metaData = tempInfo.MetaData;
                metaData.MetaId = unitId;
                // Each field is overwritten only when its cell is non-empty, so a blank keeps the
                // parent's value or the UnitMetaData default.
                if (!string.IsNullOrEmpty(cardNumber))
                {
                    // An unparsable cell falls back to the given default: 0 here and for the xp
                    // and sell columns, 1 for the stats. A negative number wraps when cast to
                    // uint, so -1 becomes 4294967295.
                    metaData.CardNumber = (uint)parseInt(cardNumber, 0);
                }
                if (!string.IsNullOrEmpty(displayName))
                {
                    metaData.StrDisplayName = displayName;
                }
                if (!string.IsNullOrEmpty(subName))
                {
                    metaData.StrSubName = subName;
                }
                if (!string.IsNullOrEmpty(portrait))
                {
                    metaData.PortraitSpriteName = portrait;
                }
                if (!string.IsNullOrEmpty(foilPortrait))
                {
                    metaData.FoilPortraitName = foilPortrait;
                }
                if (!string.IsNullOrEmpty(minigameStyle))
                {
                    metaData.MinigameStyle = minigameStyle;
                }
                if (!string.IsNullOrEmpty(type))
                {
                    metaData.UnitType = parseType(type, DamageType.None);
                }
                if (!string.IsNullOrEmpty(rarity))
                {
                    metaData.Rarity = (uint)parseInt(rarity, 1);
                }
                if (!string.IsNullOrEmpty(cost))
                {
                    metaData.TeamCost = (uint)parseInt(cost, 1);
                }
                if (!string.IsNullOrEmpty(basic))
                {
                    metaData.IsBasic = parseBool(basic);
                }
                if (!string.IsNullOrEmpty(material))
                {
                    metaData.IsMaterial = parseBool(material);
                }
                if (!string.IsNullOrEmpty(healthBase))
                {
                    metaData.MaxHealthBase = (uint)parseInt(healthBase, 1);
                }
                if (!string.IsNullOrEmpty(attackBase))
                {
                    metaData.AttackDamageBase = (uint)parseInt(attackBase, 1);
                }
                if (!string.IsNullOrEmpty(healthNext))
                {
                    metaData.MaxHealthCap = (uint)parseInt(healthNext, 1);
                }
                if (!string.IsNullOrEmpty(attackNext))
                {
                    metaData.AttackDamageCap = (uint)parseInt(attackNext, 1);
                }
                if (!string.IsNullOrEmpty(maxLevel))
                {
                    metaData.MaxLevel = (uint)parseInt(maxLevel, 1);
                }
                if (!string.IsNullOrEmpty(numAttacks))
                {
                    metaData.NumAttacks = (uint)parseInt(numAttacks, 1);
                }
                if (!string.IsNullOrEmpty(canAttack))
                {
                    metaData.CanAttack = parseBool(canAttack);
                }
                if (!string.IsNullOrEmpty(rate))
                {
                    // An unparsable interval falls back to Fx.One. A positive interval sets
                    // ActionSpeed to Fx.One divided by it, while zero or a negative value logs a
                    // warning and uses Fx.One.
                    Fx val = parseFloat(rate, Fx.One);
                    if (val > Fx.Zero)
                    {
                        metaData.ActionSpeed = Fx.One / val;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid interval " + rate + ": Must be greater than 0");
                        metaData.ActionSpeed = Fx.One;
                    }
                }
                if (!string.IsNullOrEmpty(fodderXp))
                {
                    metaData.FodderXp = (uint)parseInt(fodderXp, 0);
                }
                if (!string.IsNullOrEmpty(sellValue))
                {
                    metaData.SellValue = (uint)parseInt(sellValue, 0);
                }
                if (!string.IsNullOrEmpty(maxLevelXP))
                {
                    metaData.LevelCurveXp = (uint)parseInt(maxLevelXP, 0);
                }

                // Slots are flattened in column order and null or blank slots are dropped, so the
                // lists have no gaps.
                for (int aIdx = 0; aIdx < tempInfo.Abilities.Length; ++aIdx)
                {
                    if (!string.IsNullOrEmpty(tempInfo.Abilities[aIdx]))
                    {
                        metaData.Abilities.Add(tempInfo.Abilities[aIdx]);
                    }
                }

                for (int aIdx = 0; aIdx < tempInfo.Descriptors.Length; ++aIdx)
                {
                    if (!string.IsNullOrEmpty(tempInfo.Descriptors[aIdx]))
                    {
                        metaData.Descriptors.Add(tempInfo.Descriptors[aIdx]);
                    }
                }

                units.Add(metaData);
            }
        }

        return units;
    }

    /// <summary>
    /// A column missing from the header, or beyond the end of a short row, logs a warning on every
    /// row and reads as an empty string. Callers treat that like a blank cell.
    /// </summary>
    private static string getValue(string key, Dictionary<string, int> keyMap, string[] values)
    {
        int idx = -1;
        if (keyMap.TryGetValue(key, out idx))
        {
            if (idx >= 0 && idx < values.Length)
            {
                return values[idx];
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
    /// Uses int.TryParse with the current culture; on failure the supplied default is returned, so
    /// 12abc gives the default.
    /// </summary>
    private static int parseInt(string value, int defaultValue)
    {
        int returnVar = defaultValue;
        if (int.TryParse(value, out returnVar))
        {
            return returnVar;
        }
        return defaultValue;
    }

    /// <summary>
    /// Parses with the invariant culture, so 0.5 reads the same under any device locale, before
    /// passing the float to Fx.FromFloat.
    /// </summary>
    private static Fx parseFloat(string value, Fx defaultValue)
    {
        float returnVar = 0.0f;
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out returnVar))
        {
            return Fx.FromFloat(returnVar);
        }
        return defaultValue;
    }

    private static DamageType parseType(string value, DamageType defaultValue)
    {
        return GameUtil.ParseEnum<DamageType>(value, defaultValue);
    }

    /// <summary>
    /// Only null, empty, 0, no and false (compared after lowercasing) give false. Any other text,
    /// such as yes, 1 or x, gives true.
    /// </summary>
    private static bool parseBool(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }
        string lowercase = value.ToLower();
        if (lowercase.Equals("0") || lowercase.Equals("no") || lowercase.Equals("false"))
        {
            return false;
        }
        return true;
    }
}
