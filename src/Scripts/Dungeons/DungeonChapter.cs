/*
 * Models a dungeon chapter: its identity, display strings, energy cost, power level, battles,
 * rewards and a list of prerequisite ints. It converts to and from a Dictionary<string, object>
 * tree in the same way as the battle and reward types it contains. Export writes every scalar
 * field unconditionally and hands battles and both reward sets to their own ExportToJsonObject.
 * Import starts from the constructor defaults and overwrites fields from keys read through
 * JSONUtil, using the nested types' static ImportFromJsonObject.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A single chapter, or level, within a dungeon.
/// </summary>
public class DungeonChapter
{
  // Public Methods
  public DungeonChapter()
  {
    m_chapterId = string.Empty;
    m_strName = string.Empty;
    // -1 is also the import fallback for "chapterIndex", so a fresh chapter and one imported
    // without the key agree.
    m_chapterIndex = -1;
    m_energyCost = 0;
    // A fresh chapter has power level 1, but import falls back to 0 when "powerLevel" is missing.
    m_powerLevel = 1;
    m_battles = new List<DungeonBattle>();
    m_rewards = new DungeonRewards();
    // Null means no first-time rewards, and export then writes no "firstTimeRewards" key.
    m_firstTimeRewards = null;
    m_prereqs = new List<int>();
    m_image = string.Empty;
    m_bannerImage = string.Empty;
    m_loadingText = string.Empty;
    m_environment = string.Empty;
  }

  // Public Accessors
  public string ChapterId { get { return m_chapterId; } set { m_chapterId = value; } }
  public string StrName { get { return m_strName; } set { m_strName = value; } }
  public int ChapterIndex { get { return m_chapterIndex; } set { m_chapterIndex = value; } }
  public uint EnergyCost { get { return m_energyCost; } set { m_energyCost = value; } }
  public int PowerLevel { get { return m_powerLevel; } set { m_powerLevel = value; } }
  public List<DungeonBattle> Battles { get { return m_battles; } }
  public DungeonRewards Rewards { get { return m_rewards; } set { m_rewards = value; } }
  public DungeonRewards FirstTimeRewards { get { return m_firstTimeRewards; } set { m_firstTimeRewards = value; } }
  public List<int> Prereqs { get { return m_prereqs; } }
  public string Image { get { return m_image; } set { m_image = value; } }
  public string BannerImage { get { return m_bannerImage; } set { m_bannerImage = value; } }
  public string LoadingText { get { return m_loadingText; } set { m_loadingText = value; } }
  public string Environment { get { return m_environment; } set { m_environment = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    Dictionary<string, object> jsonObject = new Dictionary<string, object>();

    jsonObject.Add("chapterId", m_chapterId);
    jsonObject.Add("strName", m_strName);
    jsonObject.Add("chapterIndex", m_chapterIndex);
    // The uint energy cost is stored as a boxed uint.
    jsonObject.Add("energyCost", m_energyCost);
    jsonObject.Add("powerLevel", m_powerLevel);
    jsonObject.Add("image", m_image);
    jsonObject.Add("bannerImage", m_bannerImage);
    jsonObject.Add("loadingText", m_loadingText);
    jsonObject.Add("environment", m_environment);

    if (m_rewards != null)
    {
      jsonObject.Add("rewards", m_rewards.ExportToJsonObject());
    }

    if (m_firstTimeRewards != null)
    {
      jsonObject.Add("firstTimeRewards", m_firstTimeRewards.ExportToJsonObject());
    }

    // Written whenever the list is non-null, including as an empty list.
    if (m_prereqs != null)
    {
      jsonObject.Add("prereqs", JSONUtil.ToObjectList(m_prereqs));
    }

    // Battles are omitted when empty, and import then keeps the constructor's empty list.
    if (m_battles != null && m_battles.Count > 0)
    {
      List<object> battleList = new List<object>();

      for (int i = 0; i < m_battles.Count; ++i)
      {
        battleList.Add(m_battles[i].ExportToJsonObject());
      }

      jsonObject.Add("battles", battleList);
    }

    return jsonObject;
  }

  public static DungeonChapter ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    DungeonChapter dungeonChapter = new DungeonChapter();

    dungeonChapter.m_chapterId = JSONUtil.GetStringFromJSON(jsonData, "chapterId", string.Empty);
    dungeonChapter.m_strName = JSONUtil.GetStringFromJSON(jsonData, "strName", string.Empty);
    dungeonChapter.m_chapterIndex = JSONUtil.GetIntFromJSON(jsonData, "chapterIndex", -1);
    dungeonChapter.m_energyCost = JSONUtil.GetUintFromJSON(jsonData, "energyCost", 0);
    dungeonChapter.m_powerLevel = JSONUtil.GetIntFromJSON(jsonData, "powerLevel", 0);
    dungeonChapter.m_image = JSONUtil.GetStringFromJSON(jsonData, "image", string.Empty);
    dungeonChapter.m_bannerImage = JSONUtil.GetStringFromJSON(jsonData, "bannerImage", string.Empty);
    dungeonChapter.m_loadingText = JSONUtil.GetStringFromJSON(jsonData, "loadingText", string.Empty);
    dungeonChapter.m_environment = JSONUtil.GetStringFromJSON(jsonData, "environment", string.Empty);

    // A missing "rewards" key keeps the constructor's empty DungeonRewards, so Rewards stays
    // non-null.
    Dictionary<string, object> rewardsData = JSONUtil.GetObjectFromJSON(jsonData, "rewards", null);
    if (rewardsData != null)
    {
      dungeonChapter.m_rewards = DungeonRewards.ImportFromJsonObject(rewardsData);
    }

    Dictionary<string, object> firstTimeRewardsData = JSONUtil.GetObjectFromJSON(jsonData, "firstTimeRewards", null);
    if (firstTimeRewardsData != null)
    {
      dungeonChapter.m_firstTimeRewards = DungeonRewards.ImportFromJsonObject(firstTimeRewardsData);
    }

    // Assigned directly with a null fallback, so a missing "prereqs" key leaves Prereqs null
    // rather than empty. Callers must check for null, and a later export writes no "prereqs" key.
    dungeonChapter.m_prereqs = JSONUtil.GetIntListFromJSON(jsonData, "prereqs", null);

    List<object> battleList = JSONUtil.GetListFromJSON(jsonData, "battles", null);
    if (battleList != null)
    {
      dungeonChapter.m_battles = new List<DungeonBattle>();

      for (int i = 0; i < battleList.Count; ++i)
      {
        // Entries that are not dictionaries are skipped, so the battle count can be lower than the
        // JSON array length.
        Dictionary<string, object> battleData = battleList[i] as Dictionary<string, object>;
        if (battleData != null)
        {
          dungeonChapter.m_battles.Add(DungeonBattle.ImportFromJsonObject(battleData));
        }
      }
    }

    return dungeonChapter;
  }

  // Private Members
  private string m_chapterId;
  private string m_strName;
  private int m_chapterIndex;
  private uint m_energyCost;
  private int m_powerLevel;
  private List<DungeonBattle> m_battles;
  private DungeonRewards m_rewards;
  private DungeonRewards m_firstTimeRewards;
  private List<int> m_prereqs;
  private string m_image;
  private string m_bannerImage;
  private string m_loadingText;
  private string m_environment;
}
