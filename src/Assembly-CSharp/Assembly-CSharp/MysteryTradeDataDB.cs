/*
 * Tracks a trade entry: its status, the posted inventory unit, a delivery timestamp and a list of
 * blacklisted player ids, converting them to and from a JSON dictionary. Import only overwrites
 * fields whose keys are present and builds the posted unit through
 * InventoryUnitDataDB.ImportFromJSON. Export writes the status as a uint and the timestamp as a
 * ToBinary long, and skips the unit or blacklist when they are null.
 */
using UnityEngine;
using System.Collections.Generic;

public class MysteryTradeDataDB {
    public const string DBKeyStatus = "status";
    public const string DBKeyPostedUnitData = "unit";
    public const string DBKeyDeliveryTimestamp = "arrivalTime";
    public const string DBKeyBlacklistedPlayers = "blacklist";

    /// <summary>
    /// Explicit uint backing; the values are Idle 0, Searching 1 and Delivering 2.
    /// </summary>
    public enum TradeStatus : uint {
        Idle = 0,
        Searching,
        Delivering,
    }

    #region Properties
    private TradeStatus m_status;
    private InventoryUnitDataDB m_postedUnitData;
    private System.DateTime m_deliveryTime;
    private List<string> m_blacklistedPlayers;

    public MysteryTradeDataDB() {
        m_status = TradeStatus.Idle;
        // Null means no unit is posted, and export then omits the unit key.
        m_postedUnitData = null;
        m_deliveryTime = JSONUtil.NullDateTime;
        m_blacklistedPlayers = new List<string>();
    }

    public TradeStatus Status {
        get { return m_status; }
        set { m_status = value; }
    }

    public InventoryUnitDataDB PostedUnitData {
        get { return m_postedUnitData; }
        set { m_postedUnitData = value; }
    }

    public System.DateTime DeliveryTimestamp {
        get { return m_deliveryTime; }
        set { m_deliveryTime = value; }
    }

    public List<string> BlacklistedPlayers {
        get { return m_blacklistedPlayers; }
        set { m_blacklistedPlayers = value; }
    }
    #endregion

    /// <summary>
    /// Update this instance from a JSON dictionary.
    /// </summary>
    public void ImportFromJSON(Dictionary<string, object> jsonData) {

        // Acts as a merge: absent keys keep the current values, and a null dictionary changes
        // nothing.
        if(jsonData != null) {

            uint enumValue;
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyStatus, out enumValue)) {
                // C# enum casts do not range-check, so a stored 7 becomes a TradeStatus of 7 with
                // no error.
                Status = (TradeStatus)enumValue;
            }
            System.DateTime dtValue;
            List<string> listValue;
            Dictionary<string, object> objectValue;
            if(JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyPostedUnitData, out objectValue)) {
                InventoryUnitDataDB unitData = new InventoryUnitDataDB();
                unitData.ImportFromJSON(objectValue);
                // The posted unit is replaced by a freshly imported instance, not updated in
                // place.
                PostedUnitData = unitData;
            }
            if(JSONUtil.TryGetDateTimeFromJSON(jsonData, DBKeyDeliveryTimestamp, out dtValue)) {
                DeliveryTimestamp = dtValue;
            }
            if(JSONUtil.TryGetStringListFromJSON(jsonData, DBKeyBlacklistedPlayers, out listValue)) {
                // The list is copied, so this instance does not share the list object returned by
                // JSONUtil.
                BlacklistedPlayers = new List<string>(listValue);
            }
        }
    }

    /// <summary>
    /// Export the unit data to a JSON-friendly format.
    /// </summary>
    public Dictionary<string, object> ExportToJSON() {

        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        // Written as its uint value so that TryGetUintFromJSON can read it back.
        jsonObject.Add(DBKeyStatus, (uint)Status);

        InventoryUnitDataDB unitData = PostedUnitData;
        if(unitData != null) {
            jsonObject.Add(DBKeyPostedUnitData, unitData.ExportToJSON());
        }
        // Always written, even when the timestamp is still JSONUtil.NullDateTime.
        jsonObject.Add(DBKeyDeliveryTimestamp, DeliveryTimestamp.ToBinary());

        List<string> blacklistedPlayers = BlacklistedPlayers;
        if(blacklistedPlayers != null) {
            jsonObject.Add(DBKeyBlacklistedPlayers, JSONUtil.ToObjectList(blacklistedPlayers));
        }

        return jsonObject;
    }
}
