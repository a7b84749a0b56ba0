/**
 * Represents a network request to poke a friend
 **/

using System.Collections.Generic;
using MiniJSON;


public class TPokeFriend : YahooRequest {
    private string m_playerId;

    public TPokeFriend(string playerId) {
        m_playerId = playerId;
    }

    /// <summary>
    /// Sends only the friend's player id; success changes nothing locally, since OnResponseSuccess
    /// does no more than the base handler.
    /// </summary>
    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        playerData.Add("playerId", m_playerId);
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TPokeFriend,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);
    }
}
