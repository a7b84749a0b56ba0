/*
 * Holds a list of weighted entries, each with an id and a level range, and picks one entry by
 * weight from a random integer the caller supplies. Entries load from and save to a JSON-style
 * dictionary under the "entries" key with short field names. Import and export use the same keys,
 * so entries round-trip, but the table id is in neither. PickEntry reads the list as it stands, so
 * it sees the last import and any edits made through Entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootTable
{
    public class Entry
    {
        public Entry() 
        {
            m_entryId = string.Empty;
            m_weight = 0;
            m_minLevel = 0;
            m_maxLevel = 0;
        }
        
        /// <summary>
        /// Copies every field of other; a null argument throws.
        /// </summary>
        public Entry(Entry other)
        {
            m_entryId = other.m_entryId;
            m_weight = other.m_weight;
            m_minLevel = other.m_minLevel;
            m_maxLevel = other.m_maxLevel;
        }
        
        public string EntryId { get { return m_entryId; } set { m_entryId = value; } }
        public int Weight { get { return m_weight; } set { m_weight = value; } }
        public int MinLevel { get { return m_minLevel; } set { m_minLevel = value; } }
        public int MaxLevel { get { return m_maxLevel; } set { m_maxLevel = value; } }
        
        private string m_entryId;
        private int m_weight;
        private int m_minLevel;
        private int m_maxLevel;
    }

    public LootTable()
    {
        m_tableId = string.Empty;
        m_entries = new List<Entry>();
    }

    public string TableId { get { return m_tableId; } set { m_tableId = value; } }
    public List<Entry> Entries { get { return m_entries; } }

    /// <summary>
    /// Treats each entry as a band of width max(0, Weight), laid end to end, and returns the entry
    /// whose band holds |randomNumber| mod total. It returns null when no entry has positive
    /// weight. Example: weights 3, 0 and 5 give a total of 8, and randomNumber -13 becomes 13 % 8 =
    /// 5. The first band leaves 2, the zero-weight entry is passed over, and the third band leaves
    /// -3, so the third entry is returned.
    /// </summary>
    public Entry PickEntry(int randomNumber)
    {
        // Get total weight
        int totalWeight = 0;
        foreach (Entry e in m_entries)
        {
            totalWeight += Mathf.Max(0, e.Weight);
        }

        if (totalWeight <= 0)
        {
            return null;
        }

        // Bringing the number into 0..total-1 keeps it inside the summed bands that the loop below
        // walks.
        int weightedRandom = Mathf.Abs(randomNumber) % totalWeight;

        // Pick the lowest value segment that our random number falls into
        foreach (Entry e in m_entries)
        {
            int weight = Mathf.Max(0, e.Weight);
            weightedRandom -= weight;

            // The weight check keeps zero- and negative-weight entries from ever being returned.
            if ((weight > 0) && (weightedRandom < 0))
            {
                return e;
            }
        }

        // Fail
        return null;
    }

    public void ImportFromJsonData(Dictionary<string, object> jsonData)
    {
        // Existing entries are dropped first, so an import replaces the table rather than merging.
        // List items that are not dictionaries are skipped, and missing fields take zero or empty
        // defaults.
        m_entries.Clear();
        List<object> entries = JSONUtil.GetListFromJSON(jsonData, "entries", null);
        if (entries != null)
        {
            for (int i = 0; i < entries.Count; ++i)
            {
               Dictionary<string, object> e = entries[i] as Dictionary<string, object>;
               if (e != null)
               {
                   Entry entry = new Entry();
                   entry.EntryId = JSONUtil.GetStringFromJSON(e, "entryId", string.Empty);
                   entry.Weight = JSONUtil.GetIntFromJSON(e, "weight", 0);
                   entry.MinLevel = JSONUtil.GetIntFromJSON(e, "minL", 0);
                   entry.MaxLevel = JSONUtil.GetIntFromJSON(e, "maxL", 0);
                   m_entries.Add(entry);
               }
            }
        }
    }

    public Dictionary<string, object> ExportToJsonData()
    {
        Dictionary<string, object> jsonData = new Dictionary<string, object>();

        List<object> entries = new List<object>();
        for (int i = 0; i < m_entries.Count; ++i)
        {
            Entry e = m_entries[i];
            Dictionary<string, object> o = new Dictionary<string, object>();
            o.Add("entryId", e.EntryId);
            o.Add("weight", e.Weight);
            o.Add("minL", e.MinLevel);
            o.Add("maxL", e.MaxLevel);
            entries.Add(o);
        }
        jsonData.Add("entries", entries);

        return jsonData;
    }

    private string m_tableId;
    private List<Entry> m_entries;
}
