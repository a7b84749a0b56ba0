/*
 * Adds an inventory id and points to the basic unit record, and derives the unit's level from
 * stored experience through the unit's metadata. It extends the base JSON import and export with
 * the points field.
 */
using System.Collections.Generic;

/// <summary>
/// A unit in the player's inventory: the basic unit data plus its inventory id and points.
/// </summary>
public class InventoryUnitDataDB : BasicUnitDataDB {
    public const string DBKeyCurrentPoints = "points";

    private uint m_inventoryUnitId;
    private uint m_currentPoints;

    public InventoryUnitDataDB() {
        m_inventoryUnitId = 0;
        m_currentPoints = 0;
    }

    public InventoryUnitDataDB(BasicUnitDataDB basics) : this() {
        // this() runs first, so both inventory fields are zeroed before CopyFrom copies the basic
        // data.
        CopyFrom(basics);
    }

    public uint InventoryUnitId {
        get { return m_inventoryUnitId; }
        set { m_inventoryUnitId = value; }
    }

    public uint CurrentPoints {
        get { return m_currentPoints; }
        set { m_currentPoints = value; }
    }

    public uint Level {
        // Recomputed from m_totalXP on every read; a meta id that DataLibrary does not know gives
        // level 1.
        get {
            UnitMetaData metaData = DataLibrary.Instance.GetUnitMeta(m_unitMetaId);
            if (metaData == null) {
                return 1;
            }
            return metaData.CalculateLevelFromExperience(m_totalXP);
        }
    }

    public override void ImportFromJSON(Dictionary<string, object> jsonData) {
        base.ImportFromJSON(jsonData);
        // Skips the points read for null data; InventoryUnitId is neither imported nor exported by
        // this class.
        if (jsonData != null) {
            CurrentPoints = JSONUtil.GetUintFromJSON(jsonData, DBKeyCurrentPoints, 0);
        }
    }

    public override Dictionary<string, object> ExportToJSON() {
        Dictionary<string, object> jsonObject = base.ExportToJSON();
        // Dictionary.Add throws if the base export already contains a "points" key.
        jsonObject.Add(DBKeyCurrentPoints, CurrentPoints);
        return jsonObject;
    }
}
