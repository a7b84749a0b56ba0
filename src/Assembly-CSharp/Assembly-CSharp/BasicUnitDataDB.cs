/*
 * Holds a unit's meta id, total XP, trait id list and foil flag, and converts them to and from a
 * string-keyed dictionary of JSON values. Import and export read and write the same four key
 * constants. CopyFrom copies every field from another instance and gives the trait list its own
 * storage. The conversion methods are virtual, so subclasses can extend them.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasicUnitDataDB {
    // The database key strings and their corresponding property variables.
    public const string DBKeyUnitMetaId = "umd";
    public const string DBKeyTotalXP = "xp";
    public const string DBKeyTraits = "traits";
    public const string DBKeyIsFoil = "foil";

    protected string m_unitMetaId;
    protected uint m_totalXP;
    /// <summary>
    /// May become null through the Traits setter; CopyFrom and ExportToJSON both allow for that.
    /// </summary>
    protected List<string> m_traits; // the trait ids
    protected bool m_isFoil;

    public BasicUnitDataDB() {
        m_unitMetaId = string.Empty;
        m_totalXP = 0;
        m_traits = new List<string>();
        m_isFoil = false;
    }

    public string UnitMetaId {
        get { return m_unitMetaId; }
        set { m_unitMetaId = value; }
    }

    public uint TotalXP {
        get { return m_totalXP; }
        set { m_totalXP = value; }
    }

    public List<string> Traits {
        get { return m_traits; }
        set { m_traits = value; }
    }

    public bool IsFoil {
        get { return m_isFoil; }
        set { m_isFoil = value; }
    }

    /// <summary>
    /// Copies the base properties from the other db object.
    /// </summary>
    public void CopyFrom(BasicUnitDataDB other) {
        this.UnitMetaId = other.UnitMetaId;
        this.TotalXP = other.TotalXP;
        this.IsFoil = other.IsFoil;

        // A null source list becomes an empty list rather than null. Otherwise the list is copied,
        // so later edits to one instance's traits do not reach the other.
        if(other.Traits == null) {
            this.Traits = new List<string>();
        }
        else {
            this.Traits = new List<string>(other.Traits);
        }
    }

    //
    // Conversion to and from external formats
    //

    /// <summary>
    /// Update this instance from a JSON dictionary.
    /// </summary>
    public virtual void ImportFromJSON(Dictionary<string, object> jsonData) {

        // A null dictionary leaves the instance unchanged.
        if(jsonData != null) {
            // Unlike the TryGet calls in the other data classes, every field is assigned here. The
            // third argument is the fallback value passed for each key.
            UnitMetaId = JSONUtil.GetStringFromJSON(jsonData, DBKeyUnitMetaId, string.Empty);
            TotalXP = JSONUtil.GetUintFromJSON(jsonData, DBKeyTotalXP, 0);
            Traits = JSONUtil.GetStringListFromJSON(jsonData, DBKeyTraits, new List<string>());
            IsFoil = JSONUtil.GetBoolFromJSON(jsonData, DBKeyIsFoil, false);
        }
    }

    /// <summary>
    /// Export the base unit data to a JSON-friendly format.
    /// </summary>
    public virtual Dictionary<string, object> ExportToJSON() {

        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        jsonObject.Add(DBKeyUnitMetaId, UnitMetaId);
        jsonObject.Add(DBKeyTotalXP, TotalXP);

        // The traits key is left out when the list has been set to null, rather than writing a
        // null entry.
        List<string> traits = Traits;
        if(traits != null) {
            jsonObject.Add(DBKeyTraits, JSONUtil.ToObjectList(traits));
        }
        jsonObject.Add(DBKeyIsFoil, IsFoil);

        return jsonObject;
    }
}
