/**
 * Represents a network request to remove a friend
 **/

using System.Collections.Generic;
using MiniJSON;

using UnityEngine;

public class TRemoveFriend : YahooRequest {
    private string m_playerId;

    public TRemoveFriend(string playerId) {
        m_playerId = playerId;
    }

    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        // Only the friend's player id is sent.
        playerData.Add("playerId", m_playerId);
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TRemoveFriend,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        // Doesn't return updated player data
        if (!this.UpdatedPlayerData) {
            // The friend is removed locally only when the response carried no updated player data;
            // otherwise the local list is left to that update.
            PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;
            localPlayerData.RemoveFriend(m_playerId);
        }
    }
}
