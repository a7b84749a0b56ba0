/**
 * Represents a network request to roll a booster pack
 **/

using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


public class TRollBoosterPack : YahooRequest {
    private string m_boosterPackId;
    private uint m_numRolls;
    /// <summary>
    /// Gem balance captured when Send runs, so the success handler can measure what the roll cost.
    /// </summary>
    private long m_startingGems;

    /// <summary>
    /// Null until a successful response; then it holds the response's unitIds, or an empty list
    /// when that key is absent.
    /// </summary>
    private List<uint> m_returnUnitIds;

    public TRollBoosterPack(string boosterPackId, uint numRolls) {
        m_boosterPackId = boosterPackId;
        m_numRolls = numRolls;
    }

    public List<uint> ReturnUnitIds {
        get { return m_returnUnitIds; }
    }

    public override void Send() {
        m_startingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;

        Dictionary<string, object> jsonDict = new Dictionary<string, object>();
        jsonDict.Add("boosterPackId", m_boosterPackId);
        jsonDict.Add("numRolls", m_numRolls);

        ShellRoot shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();
        // While the shell scene is loaded and its tutorial is active, the request also carries the
        // gotoNextMenuTutorial flag.
        if(shell != null && shell.TutorialActive() ) {
            jsonDict.Add("gotoNextMenuTutorial", true);
        }

        string jsonString = Json.Serialize(jsonDict);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TRollBoosterPack,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        m_returnUnitIds = JSONUtil.GetUintListFromJSON(data, "unitIds", new List<uint>());

        long endingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;

        // Gems are read after the base success handler has run; a drop from 500 to 200 is reported
        // as 300 spent under the booster pack id as key, and no drop sends nothing.
        if(endingGems < m_startingGems)
        {
            Dictionary<string, object> analyticsDict = new Dictionary<string, object>();
            analyticsDict.Add(m_boosterPackId, (int)(m_startingGems - endingGems));
            SendAnalytic.Send("spentGems",analyticsDict);
        }

    }
}
