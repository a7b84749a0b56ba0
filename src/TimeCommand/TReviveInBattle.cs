/**
 * Represents a network request to revive the party in battle
 **/

using System.Collections.Generic;
using MiniJSON;


public class TReviveInBattle : YahooRequest {
    private uint m_instanceCode;
    /// <summary>
    /// Gem balance taken when Send runs; the difference after a success is the revive cost.
    /// </summary>
    private long m_startingGems;

    public TReviveInBattle(uint instanceCode) {
        m_instanceCode = instanceCode;
    }

    public override void Send() {
        m_startingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;

        Dictionary<string, object> playerData = new Dictionary<string, object>();
        playerData.Add("instanceCode", m_instanceCode);
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TReviveInBattle,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        long endingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;

        // For example, 120 gems before and 70 after reports 50 under the revive key; no drop means
        // no spentGems event.
        if(endingGems < m_startingGems)
        {
            Dictionary<string, object> analyticsDict = new Dictionary<string, object>();
            analyticsDict.Add("revive", (int)(m_startingGems - endingGems));
            SendAnalytic.Send("spentGems",analyticsDict);
        }
        

        Dictionary<string,object> analyticsDict2 = new Dictionary<string, object>();
        CombatSaveDataDB combatSaveData = GameMaster.Instance.LocalPlayerData.CombatSaveData;
        // Without combat save data the revive event is still sent, only with no chapterId; with
        // it, the id takes the story_act_chapter form, e.g. "s1_2_3".
        if(combatSaveData != null)
        {
            analyticsDict2.Add("chapterId", combatSaveData.StoryId + "_" + combatSaveData.ActIndex + "_" + combatSaveData.ChapterIndex );
        }
        SendAnalytic.Send("revive",analyticsDict2);
    }
}
