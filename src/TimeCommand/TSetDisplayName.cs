/**
 * Represents a network request to set the player's display name
 **/

using System.Collections.Generic;
using MiniJSON;


public class TSetDisplayName : YahooRequest {
    private string m_displayName;

    public TSetDisplayName(string displayName) {
        m_displayName = displayName;
    }

    /// <summary>
    /// Sends the name unchanged under displayName; the class adds no response handling of its own.
    /// </summary>
    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        playerData.Add("displayName", m_displayName);
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TSetDisplayName,
            new object[] {this.SequenceCode, jsonString}
        );
    }
}
