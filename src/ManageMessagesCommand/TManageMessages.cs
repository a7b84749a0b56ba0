/*
 * Tells the server, in one request, which messages the player has viewed and which to delete. Both
 * id lists are copied at construction. A null list leaves its key out of the payload entirely,
 * while an empty list is still sent as an empty array.
 */
using System.Collections.Generic;
using MiniJSON;

public class TManageMessages : YahooRequest {
    private List<string> m_messageIdsToView;
    private List<string> m_messageIdsToDelete;

    public TManageMessages(List<string> toView, List<string> toDelete) {
        if (toView != null) {
            m_messageIdsToView = new List<string>(toView);
        }
        if (toDelete != null) {
            m_messageIdsToDelete = new List<string>(toDelete);
        }
    }

    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();

        if (m_messageIdsToView != null) {
            playerData.Add("view", JSONUtil.ToObjectList(m_messageIdsToView));
        }
        if (m_messageIdsToDelete != null) {
            playerData.Add("delete", JSONUtil.ToObjectList(m_messageIdsToDelete));
        }

        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TManageMessages,
            new object[] { this.SequenceCode, jsonString }
        );
    }
}
