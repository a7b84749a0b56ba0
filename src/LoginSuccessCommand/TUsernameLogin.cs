/**
 * Represents a network request requesting login with username-password
 **/

using System;
using UnityEngine;

using PlayerIOClient;

public class TUsernameLogin : YahooRequest {
    private string m_username;
    private string m_password;

    public TUsernameLogin(string username, string password) {
        m_username = username;
        m_password = password;

        m_requiresServiceRoom = false;
    }

    public override void Send() {
        String gameId = GameMaster.Instance.NetworkManager.ServerProfile.ServerGameId;
        String[] userIds = new String[0];

        // Connects with existing credentials; the outcome arrives through the OnSuccess or OnError
        // callbacks.
        PlayerIO.QuickConnect.SimpleConnect(gameId, m_username, m_password, userIds, OnSuccess, OnError);
    }

    /// <summary>
    /// Only the client handle is stored here; unlike TNewAccount, no credentials are saved to file.
    /// </summary>
    private void OnSuccess(PlayerIOClient.Client client) {
        GameMaster.Instance.NetworkManager.SetClientHandle(client);
        MarkDone(YahooNetworkRequestStatus.Ok, null);
    }

    private void OnError(PlayerIOClient.PlayerIOError error) {

        Debug.Log(this.GetType() + " fail: " + error.Message);
        // The PlayerIO error code is mapped to a request status before the request completes.
        MarkDone(StatusFromYahooErrorCode(error.ErrorCode), null);
    }

}
