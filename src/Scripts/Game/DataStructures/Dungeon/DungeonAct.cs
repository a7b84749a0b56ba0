/*
 * Holds a dungeon story's data as a tree: a story owns its acts, each act owns its chapters, and
 * the story also owns unit spawn knapsacks and optional first-time rewards. Lookup methods fetch
 * an act, a chapter or a knapsack by list position or id, and return null instead of throwing when
 * nothing matches. Each ExportToJsonObject builds a string-keyed dictionary and calls its
 * children's exports. The static ImportFromJsonObject methods read the same keys in the same
 * nesting through JSONUtil, so exporter and importer key names have to change together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Manages all instanced dungeon information/data
public class DungeonStory
{
    // This dungeon's Unique ID
    private string m_storyId;
    // This dungeon's descriptive name
    private string m_strName;
    // This dungeon's descriptive text
    private string m_strDescription;
    // List of Unit Knapsacks
    private List<UnitSpawnKnapsack> m_unitKnapsacks;
    // List of acts
    private List<DungeonAct> m_acts;
    // List of prerequisites
    private List<string> m_prereqs;
    // Is this a special story with extra content?
    private bool m_special;
    // Is this locked to certain demo builds?
    private bool m_demoLock;
    // Is this story hidden?
    private bool m_hidden;
    // If this story shouldnt be purchasable through normal channels
    private bool m_eventOnly;
    // Sort Order
    private int m_sortOrder;
    // Our menu icon
    private string m_menuIcon;
    // First Time Rewards
    private DungeonRewards m_firstTimeRewards;

    // Default Constructor
    public DungeonStory()
    {
        m_storyId = string.Empty;
        m_strName = string.Empty;
        m_strDescription = string.Empty;
        m_unitKnapsacks = new List<UnitSpawnKnapsack>();
        m_acts = new List<DungeonAct>();
        m_prereqs = new List<string>();
        m_special = false;
        m_demoLock = false;
        m_hidden = false;
        m_eventOnly = false;
        // A story made here sorts at int.MaxValue, but ImportFromJsonObject falls back to 0 when
        // the "sort" key is absent, so the two paths place such a story at opposite ends of an
        // ascending order.
        m_sortOrder = int.MaxValue;
        m_menuIcon = string.Empty;
        m_firstTimeRewards = null;
    }

    /// <summary>
    /// Linear search over the knapsack list by id. With duplicate ids the first one in list order
    /// wins, and null comes back when no id matches or the list is empty.
    /// </summary>
    public UnitSpawnKnapsack GetKnapsack(string knapsackId)
    {
        for (int i = 0; i < m_unitKnapsacks.Count; ++i)
        {
            if (m_unitKnapsacks[i].KnapsackId.Equals(knapsackId))
            {
                return m_unitKnapsacks[i];
            }
        }

        return null;
    }

    // Get an Act
    public DungeonAct GetAct(int act)
    {
        // The act number is a position in m_acts, not the act's ActIndex field; for example, with
        // three acts, 0 to 2 return an act and 3 or -1 return null.
        if (act >= 0 && act < m_acts.Count)
        {
            return m_acts[act];
        }

        return null;
    }

    // Get an Act and Chapter
    public DungeonChapter GetActChapter(int act, int chapter)
    {
        // Both numbers are list positions. A valid act with an out-of-range chapter gives null
        // just as an invalid act does, so the result alone doesn't show which index was out of
        // range.
        if (act >= 0 && act < m_acts.Count)
        {
            DungeonAct currAct = m_acts[act];
            if (chapter >= 0 && chapter < currAct.Chapters.Count)
            {
                return currAct.Chapters[chapter];
            }
        }

        return null;
    }

    // Accessors
    public string StoryId { get { return m_storyId; } set { m_storyId = value; } }
    public string StrName { get { return m_strName; } set { m_strName = value; } }
    public string StrDescription { get { return m_strDescription; } set { m_strDescription = value; } }
    /// <summary>
    /// The list properties have no setter, but they hand out the live list, so callers can add or
    /// remove entries in place.
    /// </summary>
    public List<UnitSpawnKnapsack> UnitKnapsacks { get { return m_unitKnapsacks; } }
    public List<DungeonAct> Acts { get { return m_acts; } }
    public List<string> Prereqs { get { return m_prereqs; } }
    public bool IsSpecial { get { return m_special; } set { m_special = value; } }
    public int SortOrder { get { return m_sortOrder; } set { m_sortOrder = value; } }
    public bool DemoLock { get { return m_demoLock; } set { m_demoLock = value; } }
    public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }
    public bool EventOnly { get { return m_eventOnly; } set { m_eventOnly = value; } }
    public string MenuIcon { get { return m_menuIcon; } set { m_menuIcon = value; } }
    public DungeonRewards FirstTimeRewards { get { return m_firstTimeRewards; } set { m_firstTimeRewards = value; } }

    #region JSON Methods
    // Exports this Dungeon Story's data into a jsonObject
    public Dictionary<string, object> ExportToJsonObject()
    {
        // A new dictionary each call, so the fixed Add calls below can't collide on an existing
        // key.
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();
        jsonObject.Add("storyId", m_storyId);
        jsonObject.Add("strName", m_strName);
        jsonObject.Add("strDescription", m_strDescription);
        // Sort order is written under "sort", the same key the importer reads back into
        // m_sortOrder.
        jsonObject.Add("sort", m_sortOrder);
        jsonObject.Add("special", m_special);
        jsonObject.Add("demoLock", m_demoLock);
        jsonObject.Add("hidden", m_hidden);
        jsonObject.Add("eventOnly", m_eventOnly);
        jsonObject.Add("menuIcon", m_menuIcon);

        // Rewards are written only when present. The importer leaves the field null when the key
        // is missing, so a null value survives a round trip.
        if (m_firstTimeRewards != null)
        {
            jsonObject.Add("firstTimeRewards", m_firstTimeRewards.ExportToJsonObject());
        }

        // Prereqs are written even when the list is empty, unlike knapsacks and acts. The null
        // check matters because import can store null in this field.
        if (m_prereqs != null)
        {
            jsonObject.Add("prereqs", JSONUtil.ToObjectList(m_prereqs));
        }

        // Add knapsacks
        if (m_unitKnapsacks != null && m_unitKnapsacks.Count > 0)
        {
            // Knapsacks are left out entirely when there are none. On import, a missing key keeps
            // the constructor's empty list, so an empty list still comes back empty.
            List<object> knapsackData = new List<object>();
            for (int i = 0; i < m_unitKnapsacks.Count; ++i)
            {
                knapsackData.Add(m_unitKnapsacks[i].ExportToJsonObject());
            }
            jsonObject.Add("knapsacks", knapsackData);
        }

        // Add all the acts create JSON objects for those as well
        if (m_acts != null && m_acts.Count > 0)
        {
            // Each act exports its own chapters, so this one list carries the whole act and
            // chapter tree in order.
            List<object> actData = new List<object>();
            for (int i = 0; i < m_acts.Count; ++i)
            {
                actData.Add(m_acts[i].ExportToJsonObject());
            }
            jsonObject.Add("acts", actData);
        }

        return jsonObject;
    }

    // Imports this Dungeon Story's data from the jsonData
    public static DungeonStory ImportFromJsonObject(Dictionary<string, object> jsonData)
    {
        // Starting from a fresh instance means rewards, knapsacks and acts keep their constructor
        // defaults when their keys are absent. The scalar fields are always overwritten, using the
        // fallbacks given below.
        DungeonStory dungeonStory = new DungeonStory();
        dungeonStory.m_storyId = JSONUtil.GetStringFromJSON(jsonData, "storyId", string.Empty);
        dungeonStory.m_strName = JSONUtil.GetStringFromJSON(jsonData, "strName", string.Empty);
        dungeonStory.m_strDescription = JSONUtil.GetStringFromJSON(jsonData, "strDescription", string.Empty);
        dungeonStory.m_sortOrder = JSONUtil.GetIntFromJSON(jsonData, "sort", 0);
        dungeonStory.m_special = JSONUtil.GetBoolFromJSON(jsonData, "special", false);
        dungeonStory.m_demoLock = JSONUtil.GetBoolFromJSON(jsonData, "demoLock", false);
        dungeonStory.m_hidden = JSONUtil.GetBoolFromJSON(jsonData, "hidden", false);
        dungeonStory.m_eventOnly = JSONUtil.GetBoolFromJSON(jsonData, "eventOnly", false);
        dungeonStory.m_menuIcon = JSONUtil.GetStringFromJSON(jsonData, "menuIcon", string.Empty);

        Dictionary<string, object> firstTimeRewards = JSONUtil.GetObjectFromJSON(jsonData, "firstTimeRewards", null);
        if (firstTimeRewards != null)
        {
            dungeonStory.m_firstTimeRewards = DungeonRewards.ImportFromJsonObject(firstTimeRewards);
        }

        // Null is passed as the fallback here, so Prereqs may come back null where the other lists
        // stay empty.
        dungeonStory.m_prereqs = JSONUtil.GetStringListFromJSON(jsonData, "prereqs", null);

        // Import the knapsacks
        List<object> knapsacksData = JSONUtil.GetListFromJSON(jsonData, "knapsacks", null);
        if (knapsacksData != null)
        {
            // The list is replaced rather than appended to, so the result holds only the knapsacks
            // found in the JSON.
            dungeonStory.m_unitKnapsacks = new List<UnitSpawnKnapsack>();
            for (int i = 0; i < knapsacksData.Count; ++i)
            {
                // Entries that aren't JSON objects are skipped without error, so the list can be
                // shorter than the JSON array.
                Dictionary<string, object> currKnapsack = knapsacksData[i] as Dictionary<string, object>;
                if (currKnapsack != null)
                {
                    dungeonStory.m_unitKnapsacks.Add(UnitSpawnKnapsack.ImportFromJsonObject(currKnapsack));
                }
            }
        }

        // Import the acts
        List<object> actsData = JSONUtil.GetListFromJSON(jsonData, "acts", null);
        if (actsData != null)
        {
            dungeonStory.m_acts = new List<DungeonAct>();
            for (int i = 0; i < actsData.Count; ++i)
            {
                // Acts are kept in JSON order, which is the order GetAct and GetActChapter index
                // into. A skipped non-object entry shifts every later act down by one position.
                Dictionary<string, object> currActData = actsData[i] as Dictionary<string, object>;
                if (currActData != null)
                {
                    dungeonStory.m_acts.Add(DungeonAct.ImportFromJsonObject(currActData));
                }
            }
        }

        return dungeonStory;
    }

    #endregion
}

// Manages an instanced dungeon act data
public class DungeonAct
{
    // This dungeon's Unique ID
    private string m_actId;
    // This dungeon's descriptive name
    private string m_strName;
    // This dungeon's descriptive text
    private string m_strDescription;
    // Our act index
    private int m_actIndex;
    // List of chapters
    private List<DungeonChapter> m_chapters;
    // List of prerequisites
    private List<int> m_prereqs;
    // First Time Completion Rewards
    private DungeonRewards m_firstTimeRewards;
    // Our Image
    private string m_image;
    // Our Menu Icon
    private string m_menuIcon;
    // Are we demo locked?
    private bool m_demoLock;
    // Are we hidden?
    private bool m_hidden;

    // Default Constructor
    public DungeonAct()
    {
        m_actId = string.Empty;
        m_strName = string.Empty;
        m_strDescription = string.Empty;
        // -1 marks an act with no index set. ImportFromJsonObject uses the same -1 fallback, so a
        // missing "actIndex" key gives the same value on both paths.
        m_actIndex = -1;
        m_chapters = new List<DungeonChapter>();
        m_prereqs = new List<int>();
        m_firstTimeRewards = null;
        m_image = string.Empty;
        m_menuIcon = string.Empty;
        m_demoLock = false;
        m_hidden = false;
    }

    // Get a Chapter
    public DungeonChapter GetChapter(int chapter)
    {
        // The chapter number is a list position, so with two chapters only 0 and 1 return a
        // chapter.
        if (chapter >= 0 && chapter < m_chapters.Count)
        {
            return m_chapters[chapter];
        }

        return null;
    }

    // Accessors
    public string ActId { get { return m_actId; } set { m_actId = value; } }
    public string StrName { get { return m_strName; } set { m_strName = value; } }
    public string StrDescription { get { return m_strDescription; } set { m_strDescription = value; } }
    public int ActIndex { get { return m_actIndex; } set { m_actIndex = value; } }
    public List<DungeonChapter> Chapters { get { return m_chapters; } }
    /// <summary>
    /// Act prereqs are ints while story prereqs are strings, so the two are read with different
    /// JSONUtil list calls.
    /// </summary>
    public List<int> Prereqs { get { return m_prereqs; } }
    public DungeonRewards FirstTimeRewards { get { return m_firstTimeRewards; } set { m_firstTimeRewards = value; } }
    public string Image { get { return m_image; } set { m_image = value; } }
    public string MenuIcon { get { return m_menuIcon; } set { m_menuIcon = value; } }
    public bool DemoLock { get { return m_demoLock; } set { m_demoLock = value; } }
    public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }

    #region JSON Methods
    // Exports this Dungeon Act's data into a jsonObject
    public Dictionary<string, object> ExportToJsonObject()
    {
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();
        jsonObject.Add("actId", m_actId);
        jsonObject.Add("strName", m_strName);
        jsonObject.Add("strDescription", m_strDescription);
        jsonObject.Add("actIndex", m_actIndex);
        jsonObject.Add("image", m_image);
        jsonObject.Add("menuIcon", m_menuIcon);
        jsonObject.Add("demoLock", m_demoLock);
        jsonObject.Add("hidden", m_hidden);

        if (m_firstTimeRewards != null)
        {
            jsonObject.Add("firstTimeRewards", m_firstTimeRewards.ExportToJsonObject());
        }

        // Written whenever the list exists, even when it is empty. Import passes null as the
        // fallback to GetIntListFromJSON, which is why this field is checked.
        if (m_prereqs != null)
        {
            jsonObject.Add("prereqs", JSONUtil.ToObjectList(m_prereqs));
        }

        // Add all the chapters create JSON objects for those as well
        if (m_chapters != null && m_chapters.Count > 0)
        {
            // Chapters are written only when there is at least one. A missing key on import keeps
            // the constructor's empty list.
            List<object> chapterData = new List<object>();
            for (int i = 0; i < m_chapters.Count; ++i)
            {
                chapterData.Add(m_chapters[i].ExportToJsonObject());
            }
            jsonObject.Add("chapters", chapterData);
        }

        return jsonObject;
    }

    // Imports this Dungeon Act's data from the jsonData
    public static DungeonAct ImportFromJsonObject(Dictionary<string, object> jsonData)
    {
        DungeonAct dungeonAct = new DungeonAct();
        dungeonAct.m_actId = JSONUtil.GetStringFromJSON(jsonData, "actId", string.Empty);
        dungeonAct.m_strName = JSONUtil.GetStringFromJSON(jsonData, "strName", string.Empty);
        dungeonAct.m_strDescription = JSONUtil.GetStringFromJSON(jsonData, "strDescription", string.Empty);
        // A missing or unreadable index falls back to -1, matching the constructor's value for an
        // act with no index.
        dungeonAct.m_actIndex = JSONUtil.GetIntFromJSON(jsonData, "actIndex", -1);
        dungeonAct.m_image = JSONUtil.GetStringFromJSON(jsonData, "image", string.Empty);
        dungeonAct.m_menuIcon = JSONUtil.GetStringFromJSON(jsonData, "menuIcon", string.Empty);
        dungeonAct.m_demoLock = JSONUtil.GetBoolFromJSON(jsonData, "demoLock", false);
        dungeonAct.m_hidden = JSONUtil.GetBoolFromJSON(jsonData, "hidden", false);

        Dictionary<string, object> firstTimeRewards = JSONUtil.GetObjectFromJSON(jsonData, "firstTimeRewards", null);
        if (firstTimeRewards != null)
        {
            dungeonAct.m_firstTimeRewards = DungeonRewards.ImportFromJsonObject(firstTimeRewards);
        }

        dungeonAct.m_prereqs = JSONUtil.GetIntListFromJSON(jsonData, "prereqs", null);

        // Import the chapters
        List<object> chaptersData = JSONUtil.GetListFromJSON(jsonData, "chapters", null);
        if (chaptersData != null)
        {
            // The constructor's list is replaced, so chapters from the JSON are not added after
            // any existing ones.
            dungeonAct.m_chapters = new List<DungeonChapter>();
            for (int i = 0; i < chaptersData.Count; ++i)
            {
                // Non-object entries are dropped, so the positions GetChapter uses count only the
                // entries that parsed as objects.
                Dictionary<string, object> currChapterData = chaptersData[i] as Dictionary<string, object>;
                if (currChapterData != null)
                {
                    dungeonAct.m_chapters.Add(DungeonChapter.ImportFromJsonObject(currChapterData));
                }
            }
        }

        return dungeonAct;
    }

    #endregion
}
