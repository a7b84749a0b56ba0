/**
 * Represents a network request for the player's social data (messages and friends)
 **/

using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


public class TGetSocial : YahooRequest {

    // Time to wait in between repeated calls
    private const double MIN_CHECK_TIME = 30.0;
    /// <summary>
    /// Shared by all instances and set only on a successful response; starting at DateTime.MinValue
    /// lets the first call through.
    /// </summary>
    private static DateTime s_lastSocialCheck = DateTime.MinValue;

    public TGetSocial() {
    }

    public override void Send() {

        // Throttle example: a success at time t followed by Send at t+12 s gives 12, under 30, so
        // the request finishes Ok without any network traffic; at t+31 s it is sent.
        if (DateTime.UtcNow.Subtract(s_lastSocialCheck).TotalSeconds < MIN_CHECK_TIME) {
            this.MarkDone(YahooNetworkRequestStatus.Ok, null);
            return;
        }

        Dictionary<string, object> playerData = new Dictionary<string, object>();
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TGetSocial,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        // The timestamp is updated even when the response then lacks playerData and nothing is
        // applied.
        TGetSocial.s_lastSocialCheck = DateTime.UtcNow;

        // Update player data
        PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;

        // Start with the data we want
        Dictionary<string, object> playerDataToUse = JSONUtil.GetObjectFromJSON(data, "playerData", null);

        if (playerDataToUse == null) {
            return;
        }

        // Entries that are not JSON objects are skipped; a missing messages key gives an empty
        // list, which clears the local messages.
        List<object> messagesList = JSONUtil.GetListFromJSON(playerDataToUse, "messages", new List<object>());
        List<MessageDataDB> messages = new List<MessageDataDB>();

        foreach (object msgObject in messagesList) {
            Dictionary<string, object> msgDict = msgObject as Dictionary<string, object>;
            if (msgDict != null) {
                MessageDataDB msg = new MessageDataDB();
                msg.ImportFromJSON(msgDict);
                messages.Add(msg);
            }
        }

        // The messages and friends lists are replaced as a whole, not merged with what was held
        // before.
        localPlayerData.AllMessages = messages;

        List<string> friends = JSONUtil.GetStringListFromJSON(playerDataToUse, "friends", new List<string>());
        localPlayerData.Friends = friends;            

        // The social counter is refreshed only when the shell scene is loaded.
        ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
        if (shellRoot != null) {
            shellRoot.UpdateSocialCounter();
        }
    }
    


}
