using System.Collections.Generic;

/// <summary>
/// Class that represents tutorial data given about a player.
/// </summary>
/// 
public class TutorialDataDB
{
    public const string TypeMenus = "menus";
    public const string TypeMissions = "missions";

    public const string DBKeyStarterSet = "starterSet";
    public const string DBKeyCurrentTutorial = "currTutorial";
    public const string DBKeyCurrentMenuTutorial = "currMenuTutorial";
    /// <summary>
    /// Import and export use the same four keys, so renaming one stops older saved values from
    /// loading.
    /// </summary>
    public const string DBKeyStarterUnits = "starterUnits";

    private string m_starterSet;
    private string m_currentTutorial;
    private string m_currentMenuTutorial;
    private List<uint> m_starterUnits;

    /// <summary>
    /// TutorialDataDB constructor.
    /// </summary>
    public TutorialDataDB()
    {
        // Strings start empty, yet the setters accept null, which ExportToJSON writes as is.
        m_starterSet = string.Empty;
        m_currentTutorial = string.Empty;
        m_currentMenuTutorial = string.Empty;
        m_starterUnits = new List<uint>();
    }

    /// <summary>
    /// Gets or sets the starter set.
    /// </summary>
    public string StarterSet
    {
        get { return m_starterSet; }
        set { m_starterSet = value; }
    }

    /// <summary>
    /// Gets or sets the current tutorial name. Can be null if there isn't one currently in progress.
    /// </summary>
    public string CurrentTutorial
    {
        get { return m_currentTutorial; }
        set { m_currentTutorial = value; }
    }

    /// <summary>
    /// Gets or sets the current menu tutorial name. Can be null if there isn't one currently in progress.
    /// </summary>
    public string CurrentMenuTutorial
    {
        get { return m_currentMenuTutorial; }
        set { m_currentMenuTutorial = value; }
    }
    
    /// <summary>
    /// Gets or sets the list of starter units.
    /// </summary>
    public List<uint> StarterUnits
    {
        get { return m_starterUnits; }
        set { m_starterUnits = value; }
    }

    /// <summary>
    /// Imports a tutorial data from Json.
    /// </summary>
    /// <param name="jsonData">Json object containing tutorial data.</param>
    public void ImportFromJSON(Dictionary<string, object> jsonData)
    {
        if (jsonData != null)
        {
            // Reused for all three string keys. Each field changes only when its key is present
            // and parses; otherwise the earlier value stays.
            string currTutorial;

            // parse starterSet name
            if (JSONUtil.TryGetStringFromJSON(jsonData, TutorialDataDB.DBKeyStarterSet, out currTutorial))
            {
                this.StarterSet = currTutorial;
            }

            // parse tutorial name
            if (JSONUtil.TryGetStringFromJSON(jsonData, TutorialDataDB.DBKeyCurrentTutorial, out currTutorial))
            {
                this.CurrentTutorial = currTutorial;
            }

            // parse starter units
            List<uint> subUnits;
            if (JSONUtil.TryGetUintListFromJSON(jsonData, TutorialDataDB.DBKeyStarterUnits, out subUnits))
            {
                // Copies the parsed list, so later edits to StarterUnits leave it untouched.
                this.StarterUnits = new List<uint>(subUnits);
            }

            // parse menu tutorial
            if (JSONUtil.TryGetStringFromJSON(jsonData, TutorialDataDB.DBKeyCurrentMenuTutorial, out currTutorial))
            {
                this.CurrentMenuTutorial = currTutorial;
            }
        }
    }

    /// <summary>
    /// Converts a tutorial data into Json.
    /// </summary>
    /// <returns>Tutorial data as a Json object.</returns>
    public Dictionary<string, object> ExportToJSON()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        // The three strings are always written; only StarterUnits is omitted, and only when null.
        dict.Add(TutorialDataDB.DBKeyStarterSet, this.StarterSet);
        dict.Add(TutorialDataDB.DBKeyCurrentTutorial, this.CurrentTutorial);
        dict.Add(TutorialDataDB.DBKeyCurrentMenuTutorial, this.CurrentMenuTutorial);

        List<uint> units = this.StarterUnits;
        if (units != null)
        {
            // Each uint id is boxed into a List<object>, keeping order.
            List<object> jsonUnits = new List<object>();
            int numUnits = units.Count;
            for (int unitIndex = 0; unitIndex < numUnits; ++unitIndex)
            {
                jsonUnits.Add(units[unitIndex]);
            }
            dict.Add(TutorialDataDB.DBKeyStarterUnits, jsonUnits);
        }

        return dict;
    }
}
