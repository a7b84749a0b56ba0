/*
 * Holds completion records for three levels of progress: stories, acts and chapters. Each level is
 * a map from an id to a CompletionDataDB, and the class converts these maps to and from JSON-style
 * dictionaries. The typed Get and Set pairs all go through two private helpers, so lookups and
 * writes behave the same at every level. ImportFromJSON replaces a map only when its key is
 * present and builds the new map with ImportCompletionMap. ExportToJSON writes each non-null map
 * back under the same keys.
 */
using System.Collections.Generic;

/// <summary>
/// ProgressionData to be exchanged with the DB
/// </summary>
/// 
public class ProgressionDataDB
{
    /// <summary>
    /// ImportFromJSON and ExportToJSON both read these keys, so renaming one stops existing data
    /// from loading into that map.
    /// </summary>
    public const string DBKeyStoryProgressMap = "stories";
    public const string DBKeyActProgressMap = "acts";
    public const string DBKeyChapterProgressMap = "chapters";

    /// <summary>
    /// Each map starts empty. The setters and ImportFromJSON replace a map as a whole, so code
    /// holding an earlier map reference keeps the old dictionary.
    /// </summary>
    private Dictionary<string, CompletionDataDB> m_storyProgressMap;
    private Dictionary<string, CompletionDataDB> m_actProgressMap;
    private Dictionary<string, CompletionDataDB> m_chapterProgressMap;

    /// <summary>
    /// ProgressData constructor.
    /// </summary>
    public ProgressionDataDB()
    {
        m_storyProgressMap = new Dictionary<string, CompletionDataDB>();
        m_actProgressMap = new Dictionary<string, CompletionDataDB>();
        m_chapterProgressMap = new Dictionary<string, CompletionDataDB>();
    }

    /// <summary>
    /// Gets or sets the story progress map.
    /// </summary>
    public Dictionary<string, CompletionDataDB> StoryProgressMap
    {
        get { return m_storyProgressMap; }
        // A null map is allowed here, and ExportToJSON then omits that map's key.
        set { m_storyProgressMap = value; }
    }

    /// <summary>
    /// Returns null for an id with no record, instead of throwing.
    /// </summary>
    public CompletionDataDB GetStoryCompletion(string storyId)
    {
        return GetCompletionData(m_storyProgressMap, storyId);
    }

    public void SetStoryCompletion(string storyId, CompletionDataDB completionData)
    {
        SetCompletionData(m_storyProgressMap, storyId, completionData);
    }

    /// <summary>
    /// Gets or sets the act progress map.
    /// </summary>
    public Dictionary<string, CompletionDataDB> ActProgressMap
    {
        get { return m_actProgressMap; }
        set { m_actProgressMap = value; }
    }

    public CompletionDataDB GetActCompletion(string actId)
    {
        return GetCompletionData(m_actProgressMap, actId);
    }

    public void SetActCompletion(string actId, CompletionDataDB completionData)
    {
        SetCompletionData(m_actProgressMap, actId, completionData);
    }

    /// <summary>
    /// Gets or sets the chapter progress map.
    /// </summary>
    public Dictionary<string, CompletionDataDB> ChapterProgressMap
    {
        get { return m_chapterProgressMap; }
        set { m_chapterProgressMap = value; }
    }

    public CompletionDataDB GetChapterCompletion(string chapterId)
    {
        return GetCompletionData(m_chapterProgressMap, chapterId);
    }

    public void SetChapterCompletion(string chapterId, CompletionDataDB completionData)
    {
        SetCompletionData(m_chapterProgressMap, chapterId, completionData);
    }

    /// <summary>
    /// Looks the id up with TryGetValue and returns null when it is absent, for example for an act
    /// id that was never set or imported. A null id makes Dictionary throw ArgumentNullException.
    /// </summary>
    private CompletionDataDB GetCompletionData(Dictionary<string, CompletionDataDB> category, string entryName)
    {
        CompletionDataDB result;
        if (category.TryGetValue(entryName, out result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// The indexer adds or overwrites, so setting the same id twice keeps only the second record.
    /// </summary>
    private void SetCompletionData(Dictionary<string, CompletionDataDB> category, string entryName, CompletionDataDB completionData)
    {
        category[entryName] = completionData;
    }

    /// <summary>
    /// Builds a new map from a JSON object of ids to nested objects. Null input gives an empty map.
    /// Entries whose value is not a Dictionary&lt;string, object&gt; are skipped without error, so
    /// an input of s1 mapped to an object and s2 mapped to 5 yields only s1.
    /// </summary>
    private Dictionary<string, CompletionDataDB> ImportCompletionMap(Dictionary<string, object> jsonData)
    {
        Dictionary<string, CompletionDataDB> result = new Dictionary<string, CompletionDataDB>();
        if (jsonData != null)
        {
            foreach (KeyValuePair<string, object> pair in jsonData)
            {
                Dictionary<string, object> map = pair.Value as Dictionary<string, object>;
                if (map != null)
                {
                    CompletionDataDB completionData = new CompletionDataDB();
                    completionData.ImportFromJSON(map);
                    result.Add(pair.Key, completionData);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Imports a progression data from Json.
    /// </summary>
    /// <param name="jsonData">Json object containing progression data.</param>
    public void ImportFromJSON(Dictionary<string, object> jsonData)
    {
        if (jsonData != null)
        {
            Dictionary<string, object> completionData;
            // A missing key leaves the current map as it is, so importing a partial object
            // replaces only the levels it contains. The same out variable is reused for each key.
            if (JSONUtil.TryGetObjectFromJSON(jsonData, ProgressionDataDB.DBKeyStoryProgressMap, out completionData))
            {
                this.StoryProgressMap = ImportCompletionMap(completionData);
            }
            if (JSONUtil.TryGetObjectFromJSON(jsonData, ProgressionDataDB.DBKeyActProgressMap, out completionData))
            {
                this.ActProgressMap = ImportCompletionMap(completionData);
            }
            if (JSONUtil.TryGetObjectFromJSON(jsonData, ProgressionDataDB.DBKeyChapterProgressMap, out completionData))
            {
                this.ChapterProgressMap = ImportCompletionMap(completionData);
            }
        }
    }

    /// <summary>
    /// Converts a progression data into Json.
    /// </summary>
    /// <returns>Progression data as a Json object.</returns>
    public Dictionary<string, object> ExportToJSON()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        Dictionary<string, CompletionDataDB> progressMap;

        // The maps are written chapters, then acts, then stories. This affects only insertion
        // order, and each map goes under the key that ImportFromJSON reads.
        progressMap = this.ChapterProgressMap;
        if (progressMap != null)
        {
            Dictionary<string, object> jsonMap = new Dictionary<string, object>();
            foreach (KeyValuePair<string, CompletionDataDB> pair in progressMap)
            {
                // Each record exports itself, giving one nested dictionary per id.
                jsonMap.Add(pair.Key, pair.Value.ExportToJSON());
            }
            dict.Add(ProgressionDataDB.DBKeyChapterProgressMap, jsonMap);
        }

        progressMap = this.ActProgressMap;
        if (progressMap != null)
        {
            Dictionary<string, object> jsonMap = new Dictionary<string, object>();
            foreach (KeyValuePair<string, CompletionDataDB> pair in progressMap)
            {
                jsonMap.Add(pair.Key, pair.Value.ExportToJSON());
            }
            dict.Add(ProgressionDataDB.DBKeyActProgressMap, jsonMap);
        }

        progressMap = this.StoryProgressMap;
        if (progressMap != null)
        {
            Dictionary<string, object> jsonMap = new Dictionary<string, object>();
            foreach (KeyValuePair<string, CompletionDataDB> pair in progressMap)
            {
                jsonMap.Add(pair.Key, pair.Value.ExportToJSON());
            }
            dict.Add(ProgressionDataDB.DBKeyStoryProgressMap, jsonMap);
        }

        return dict;
    }

}
