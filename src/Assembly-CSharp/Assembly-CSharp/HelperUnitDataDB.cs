/*
 * Holds a player's identity fields (id, code, display name), an inventory id, a fake flag, a time
 * zone offset in minutes, player XP, one unit's BasicUnitDataDB and a last activity time.
 * ImportFromJSON only overwrites fields whose keys are present, and rebuilds the nested unit
 * through BasicUnitDataDB.ImportFromJSON. ExportToJSON writes every field, stores the timestamp as
 * the long from DateTime.ToBinary, and includes the unit only when it is not null. PlayerLevel is
 * not stored or exported; it is computed from the XP on each read.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelperUnitDataDB {
    // Keys for unit data map
    public const string DBKeyPlayerId = "playerId";
    public const string DBKeyPlayerCode = "playerCode";
    public const string DBKeyDisplayName = "display";
    public const string DBKeyInventoryId = "inventoryId";
    public const string DBKeyIsFake = "fake";
    public const string DBKeyTimeZoneOffsetMinutes = "timeZoneOffsetMinutes";
    public const string DBKeyPlayerXP = "playerXP";
    public const string DBKeyBasicUnitData = "basics";
    public const string DBKeyLastActivityTime = "lastActivityTime";

    private string m_playerId;
    private string m_playerCode;
    private string m_displayName;
    private uint m_inventoryId;
    private bool m_isFake;
    private int m_timeZoneOffsetMinutes;
    /// <summary>
    /// A long, unlike the uint total XP on the unit's own data.
    /// </summary>
    private long m_playerXP;
    private BasicUnitDataDB m_basics;
    private System.DateTime m_lastActivityTime;

    public HelperUnitDataDB() {
        m_playerId = string.Empty;
        m_playerCode = string.Empty;
        m_displayName = string.Empty;
        m_inventoryId = 0;
        m_isFake = false;
        m_timeZoneOffsetMinutes = 0;
        m_playerXP = 0;
        // Starts as an empty BasicUnitDataDB rather than null, so a fresh instance still exports a
        // basics entry.
        m_basics = new BasicUnitDataDB();
        // The timestamp starts at JSONUtil.NullDateTime and is exported as that value until it is
        // set or imported.
        m_lastActivityTime = JSONUtil.NullDateTime;
    }

    public string PlayerId {
        get { return m_playerId; }
        set { m_playerId = value; }
    }

    public string PlayerCode {
        get { return m_playerCode; }
        set { m_playerCode = value; }
    }

    public string DisplayName {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    public uint InventoryId {
        get { return m_inventoryId; }
        set { m_inventoryId = value; }
    }

    public bool IsFake {
        get { return m_isFake; }
        set { m_isFake = value; }
    }

    public int TimeZoneOffsetMinutes {
        get { return m_timeZoneOffsetMinutes; }
        set { m_timeZoneOffsetMinutes = value; }
    }

    public long PlayerXP {
        get { return m_playerXP; }
        set { m_playerXP = value; }
    }

    public BasicUnitDataDB BasicUnitData {
        get { return m_basics; }
        set { m_basics = value; }
    }

    public System.DateTime LastActivityTime {
        get { return m_lastActivityTime; }
        set { m_lastActivityTime = value; }
    }

    /// <summary>
    /// Recomputed through GameConstants on every read, so any change to PlayerXP shows up at once.
    /// </summary>
    public uint PlayerLevel {
        get {
            return GameConstants.CalculatePlayerLevelFromTotalXp(m_playerXP);
        }
    }

    //
    // Data Conversion Methods
    //

    /// <summary>
    /// Update this instance from a JSON dictionary.
    /// </summary>
    public void ImportFromJSON(Dictionary<string, object> jsonData) {

        // Acts as a merge: absent keys keep the current values, and a null dictionary changes
        // nothing.
        if(jsonData != null) {

            // Text settings
            string sValue;
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyPlayerId, out sValue)) {
                PlayerId = sValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyPlayerCode, out sValue)) {
                PlayerCode = sValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyDisplayName, out sValue)) {
                DisplayName = sValue;
            }

            // Numeric settings
            uint uiValue;
            // A signed int, so offsets west of UTC can be stored as negative minutes.
            int iValue;
            long lValue;
            bool bValue;
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyInventoryId, out uiValue)) {
                InventoryId = uiValue;
            }
            if(JSONUtil.TryGetBoolFromJSON(jsonData, DBKeyIsFake, out bValue)) {
                IsFake = bValue;
            }
            if(JSONUtil.TryGetIntFromJSON(jsonData, DBKeyTimeZoneOffsetMinutes, out iValue)) {
                TimeZoneOffsetMinutes = iValue;
            }
            if(JSONUtil.TryGetLongFromJSON(jsonData, DBKeyPlayerXP, out lValue)) {
                PlayerXP = lValue;
            }
            
            // object settings
            Dictionary<string, object> objectValue;
            // A new BasicUnitDataDB replaces the existing one rather than being merged into it.
            if(JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyBasicUnitData, out objectValue)) {
                BasicUnitDataDB unitData = new BasicUnitDataDB();
                unitData.ImportFromJSON(objectValue);
                BasicUnitData = unitData;
            }

            // non-display settings
            System.DateTime dtValue;
            // Read through JSONUtil, which counterpart to the ToBinary long written on export.
            if(JSONUtil.TryGetDateTimeFromJSON(jsonData, DBKeyLastActivityTime, out dtValue)) {
                LastActivityTime = dtValue;
            }
        }
    }

    /// <summary>
    /// Export the unit data to a JSON-friendly format.
    /// </summary>
    public Dictionary<string, object> ExportToJSON() {
        // Create the data dictionary
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        jsonObject.Add(DBKeyPlayerId, PlayerId);
        jsonObject.Add(DBKeyPlayerCode, PlayerCode);
        jsonObject.Add(DBKeyDisplayName, DisplayName);
        jsonObject.Add(DBKeyInventoryId, InventoryId);
        jsonObject.Add(DBKeyIsFake, IsFake);
        jsonObject.Add(DBKeyTimeZoneOffsetMinutes, TimeZoneOffsetMinutes);
        jsonObject.Add(DBKeyPlayerXP, PlayerXP);

        BasicUnitDataDB basicData = BasicUnitData;
        if(basicData != null) {
            jsonObject.Add(DBKeyBasicUnitData, basicData.ExportToJSON());
        }
        // ToBinary packs the ticks and the DateTimeKind into one long, so the kind survives
        // alongside the time.
        jsonObject.Add(DBKeyLastActivityTime, LastActivityTime.ToBinary());

        // return the data dictionary
        return jsonObject;
    }
}
