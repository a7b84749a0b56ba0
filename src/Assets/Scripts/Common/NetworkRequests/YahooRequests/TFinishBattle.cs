/*
 * Reports a finished battle to the server and turns the reply into per-event and total rewards
 * plus analytics. The constructor snapshots the current chapter, whether it was cleared, and the
 * player level. OnResponseSuccess compares these with local data read afterwards to detect a first
 * clear and rank-ups. BattleTime must be set before the response arrives for the time to appear in
 * analytics.
 */
using System.Collections.Generic;

public class TFinishBattle : YahooRequest {
	/// <summary>
	/// Key in the rewards object that holds the combined reward rather than one event's reward.
	/// </summary>
	private const string TOTAL_EVENT_KEY = "total";
	
	private uint              m_instanceCode;
	private bool 			  m_victory;
	private List<string>      m_events;
	
	// For analytics
	private string			  m_storyId;
	private uint			  m_actIndex;
	private uint 			  m_chapterIndex;
	private string 			  m_chapterId;
	private bool			  m_hasCompletedBefore;
	private int				  m_prevPlayerLevel;
	private float m_battleTime;
	private Dictionary<string, RewardsDataDB> m_rewards;
	private RewardsDataDB m_totalRewards;
	
	
	public TFinishBattle(uint instanceCode, bool victory, List<string> events) {
	
		m_rewards = new Dictionary<string, RewardsDataDB>();
		m_instanceCode = instanceCode;
		m_victory = victory;
		// Copying the list means a null events argument throws here.
		m_events = new List<string>(events);
		
		CombatSaveDataDB combatData = GameMaster.Instance.LocalPlayerData.CombatSaveData;
		if( combatData != null)
		{
			m_storyId = combatData.StoryId;
			m_actIndex = combatData.ActIndex;
			m_chapterIndex = combatData.ChapterIndex;
		}
		// With StoryId "s", act 0 and chapter 2 this gives "s_0_2"; with no combat save data it
		// becomes "_0_0".
		m_chapterId = m_storyId + "_" + m_actIndex + "_" + m_chapterIndex; 
		
		CompletionDataDB completionData = GameMaster.Instance.LocalPlayerData.ProgressionData.GetChapterCompletion(m_chapterId);
		if(completionData != null)
		{
			// Stays false when no completion record exists, so a chapter never played counts as
			// uncleared.
			m_hasCompletedBefore = (completionData != null) && completionData.Cleared;
		}
		
		long prevTotalXP = GameMaster.Instance.LocalPlayerData.Stats.TotalXP;
		// Taken before the server reply so that rank-ups can be counted later.
		m_prevPlayerLevel = (int)GameConstants.CalculatePlayerLevelFromTotalXp(prevTotalXP);
	}

	public Dictionary<string, RewardsDataDB> Rewards
	{
		get { return m_rewards; }
	}
	
	public RewardsDataDB TotalRewards
	{
		get { return m_totalRewards; }
	}
	
	public float BattleTime
	{
		get { return m_battleTime; }
		set { m_battleTime = value; }
	}
	
	public override void Send() {

		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("instanceCode", m_instanceCode);
		data.Add("victory", m_victory);
		data.Add("events", m_events.ToArray());
		
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		
		// Without a rewards object, no rewards are stored and no analytics events are sent.
		Dictionary<string, object> rewardData = JSONUtil.GetObjectFromJSON(data, "rewards", null);
		if(rewardData == null) {
			return;
		}	
		
		// Each other key is an event name, and its value becomes one RewardsDataDB when it is an
		// object.
		foreach(string key in rewardData.Keys)
		{
			if(key == TOTAL_EVENT_KEY)
			{
				continue;
			}
			
			UnityEngine.Debug.Log("-checking rewards for event " + key);
			Dictionary<string, object> eventRewardsData = JSONUtil.GetObjectFromJSON(rewardData, key, null);
			if(eventRewardsData == null) {
				continue;
			}
			
			RewardsDataDB newReward = new RewardsDataDB();
			newReward.ImportFromJSON(eventRewardsData);			
			// An entry with a repeated key overwrites the earlier one; the dictionary is never
			// cleared.
			m_rewards[key] = newReward;
		}	
		
		Dictionary<string, object> totalReward;
		if (JSONUtil.TryGetObjectFromJSON(rewardData, TOTAL_EVENT_KEY, out totalReward))
		{
			m_totalRewards = new RewardsDataDB();
			m_totalRewards.ImportFromJSON(totalReward);	
		}
		
		SendAnalytic.Send("finishBattle", GetAnalyticDict(true));
		
		CompletionDataDB newCompletionData = GameMaster.Instance.LocalPlayerData.ProgressionData.GetChapterCompletion(m_chapterId);		
		long newTotalXP = GameMaster.Instance.LocalPlayerData.Stats.TotalXP;
		int newPlayerLevel = (int)GameConstants.CalculatePlayerLevelFromTotalXp(newTotalXP);
		
		// All three first-clear events need a win, no earlier clear, and a completion record after
		// the reply.
		if(!m_hasCompletedBefore && m_victory && newCompletionData != null)
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("chapter", m_chapterId);
			eventData.Add("attempts", newCompletionData.Attempts);
			eventData.Add("rank", newPlayerLevel);
			SendAnalytic.Send("unclearedChapterCleared", eventData);
			UnityEngine.Debug.Log("unclearedChapterCleared: " + m_chapterId + " attempts: " + newCompletionData.Attempts);
			
			Dictionary<string, object> eventData2 = new Dictionary<string, object>();
					eventData2.Add(m_chapterId, newCompletionData.Attempts);
					eventData2.Add("rank", newPlayerLevel);
			SendAnalytic.Send("firstClearChapterAttempts", eventData2);
			
			Dictionary<string, object> eventData3 = new Dictionary<string, object>();
					eventData3.Add(m_chapterId, newPlayerLevel);
			SendAnalytic.Send("firstClearChapterAtRank", eventData3);
		}
		
		if(m_prevPlayerLevel < newPlayerLevel)
		{
			// Sends one rankUp event per level gained: going from level 4 to 6 sends ranks 5 and
			// 6.
			for(int i = m_prevPlayerLevel + 1; i <= newPlayerLevel; i++)
			{
				Dictionary<string, object> rankUpData = new Dictionary<string, object>();
				rankUpData.Add("rank", i);
				SendAnalytic.Send("rankUp", rankUpData);
				SendAnalytic.SetProfileData(rankUpData);
			}
		}
	}
	
	protected override void OnResponseFail(int errorCode, string reason)
	{
		base.OnResponseFail(errorCode, reason);
		
		Dictionary<string, object> eventData = GetAnalyticDict(false);
		// Error code 1109 is sent as "Error_1109".
		eventData.Add("errorCode", "Error_" + errorCode);
		eventData.Add("failReason", reason);
		SendAnalytic.Send("finishBattle", eventData);
	}
	
	Dictionary<string, object> GetAnalyticDict(bool success)
	{
		Dictionary<string, object> eventData = new Dictionary<string,object>();
		eventData.Add("victory", m_victory);
		eventData.Add("success", success);
		// BattleTime is in seconds, so 90 becomes 1.5 minutes; zero or less leaves the key out.
		if(m_battleTime > 0) {
			eventData.Add("timeMinutes", m_battleTime / 60f);
		}
		return eventData;
	}
}
