/**
 * Represents a network request requesting the creation of a username-password account
 **/

using System;
using UnityEngine;

using PlayerIOClient;

public class TNewAccount : YahooRequest {
    private string m_username;
    private string m_password;

    public TNewAccount(string username, string password) {
        m_username = username;
        m_password = password;

        // Cleared before sending; Send below registers through PlayerIO QuickConnect directly
        // instead of through NetworkConnection.
        m_requiresServiceRoom = false;
    }

    public override void Send() {
        String gameId = GameMaster.Instance.NetworkManager.ServerProfile.ServerGameId;

        System.Collections.Generic.Dictionary<string, string> registrationData = new System.Collections.Generic.Dictionary<string, string>();
        String[] userIds = new String[0];

        // Registers with an empty registration data map and no user ids; the outcome arrives later
        // through OnSuccess or OnError, not from this call.
        PlayerIO.QuickConnect.SimpleRegister(gameId, m_username, m_password, null, null, null, registrationData, null, userIds, OnSuccess, OnError);
    }

    /// <summary>
    /// The client handle and credentials are stored on the network manager and written to file
    /// before MarkDone runs, so completion is signalled only once the login state is in place.
    /// </summary>
    private void OnSuccess(PlayerIOClient.Client client) {
        YahooNetworkManager manager = GameMaster.Instance.NetworkManager;

        manager.SetClientHandle(client);
        manager.UserId = m_username;
        manager.UserSecret = m_password;
        manager.SaveLoginDataToFile();

        MarkDone(YahooNetworkRequestStatus.Ok, null);

        // Send login analytics
        System.Collections.Generic.Dictionary<string, object> jsonDict = new System.Collections.Generic.Dictionary<string, object>();
        // A newly created account is reported as reaching rank 1, and the same data is written to
        // the analytics profile.
        jsonDict.Add("rank", 1);
        jsonDict.Add("platform", Application.platform);
        SendAnalytic.Send("rankUp",jsonDict);
        SendAnalytic.SetProfileData(jsonDict);
    }

    private void OnError(PlayerIOClient.PlayerIORegistrationError error) {
        // A null error cannot supply an error code, so it is mapped to ErrorUnknown; otherwise the
        // PlayerIO code is translated to a request status.
        if (error == null) {
            Debug.Log(this.GetType() + " fail: null error");
            MarkDone(YahooNetworkRequestStatus.ErrorUnknown, null);
        }
        else {
            Debug.Log(this.GetType() + " fail: " + error.Message);
            MarkDone(StatusFromYahooErrorCode(error.ErrorCode), null);
        }
    }
}
