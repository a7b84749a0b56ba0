/**
 * Represents a network request to start a battle
 **/

using System;
using System.Collections.Generic;
using MiniJSON;


public class TStartBattle : YahooRequest {
    private int m_partyIndex;
    private string m_storyId;
    private int m_actIndex;
    private int m_chapterIndex;
	private string m_helperFriendId;
	private uint m_helperUnitId;

	/// <summary>
	/// Filled only by OnResponseSuccess; it stays 0 until a successful response arrives, and is
	/// also 0 when the response has no instanceCode.
	/// </summary>
	private uint m_responseInstanceCode;
    
    /// <summary>
    /// The helper friend id may be null or empty, which means no helper unit joins the battle.
    /// </summary>
    public TStartBattle(int partyIndex, string storyId, int actIndex, int chapterIndex, string helperFriendId, uint helperUnitId) {
        m_partyIndex = partyIndex;
        m_storyId = storyId;
        m_actIndex = actIndex;
        m_chapterIndex = chapterIndex;
		m_helperFriendId = helperFriendId;
		m_helperUnitId = helperUnitId;
    }

    public uint InstanceCode {
        get { return m_responseInstanceCode; }
    }

    public override void Send() {
        Dictionary<string, object> jsonDict = new Dictionary<string, object>();
        jsonDict.Add("partyIndex", m_partyIndex);
        jsonDict.Add("storyId", m_storyId);
        jsonDict.Add("actIndex", m_actIndex);
        jsonDict.Add("chapterIndex", m_chapterIndex);

        // The helper unit id is sent only together with a friend id, so a non-zero m_helperUnitId
        // is dropped from the payload when no friend id is given.
        if (!String.IsNullOrEmpty(m_helperFriendId)) {
            jsonDict.Add("helperFriendId", m_helperFriendId);
            jsonDict.Add("helperUnitId", m_helperUnitId);
        }
        string jsonString = Json.Serialize(jsonDict);

        // Every NetworkConnection.Send in these files passes the same two-element array: this
        // request's SequenceCode, then the JSON payload string.
        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TStartBattle,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        m_responseInstanceCode = JSONUtil.GetUintFromJSON(data, "instanceCode", 0);

        // send analytics when the player attempts a chapter not yet cleared
        string chapterId = m_storyId + "_" + m_actIndex + "_" + m_chapterIndex;
        // The chapter key joins story id, act and chapter with underscores, e.g. story "s1", act
        // 2, chapter 3 gives "s1_2_3".
        CompletionDataDB chapterData = GameMaster.Instance.LocalPlayerData.ProgressionData.GetChapterCompletion(chapterId);

        // A missing completion record counts as not cleared, so a first-ever attempt at a chapter
        // is reported too.
        if(chapterData == null || !chapterData.Cleared) {
            Dictionary<string, object> unclearedChapterAttemptedDict = new Dictionary<string, object>();
            unclearedChapterAttemptedDict.Add("chapter", chapterId);
            SendAnalytic.Send("unclearedChapterAttempted",unclearedChapterAttemptedDict);
        }
    }

    protected override void OnResponseFail(int errorCode, string reason)
    {
        base.OnResponseFail(errorCode, reason);

        // Failure analytics reuse the request fields with success set to false, then add the error
        // code with a prefix (code 5 becomes "Error_5") and the server's reason text.
        Dictionary<string, object> analyticsErrorDict = GetAnalyticDict(false);
        analyticsErrorDict.Add("errorCode", "Error_" + errorCode);
        analyticsErrorDict.Add("failReason", reason);
        SendAnalytic.Send("startBattleError",analyticsErrorDict);
    }

    /// <summary>
    /// Numbers get readable prefixes, e.g. party 1 becomes "Party_1", act 2 "Act_2" and helper unit
    /// 0 "UnitId_0"; the helper friend id goes in unchanged, null included.
    /// </summary>
    private Dictionary<string, object> GetAnalyticDict(bool success) {
        Dictionary<string, object> analyticsDict = new Dictionary<string, object>();
        analyticsDict.Add("partyIndex", "Party_" + m_partyIndex);
        analyticsDict.Add("story", m_storyId);
        analyticsDict.Add("act", "Act_" + m_actIndex);
        analyticsDict.Add("chapter", "Chapter_" + m_chapterIndex);
        analyticsDict.Add("helperFriendId", m_helperFriendId);
        analyticsDict.Add("helperUnitId", "UnitId_" + m_helperUnitId);
        analyticsDict.Add("success", success);
        return analyticsDict;
    }
}
