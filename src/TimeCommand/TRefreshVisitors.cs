/**
 * Represents a network request to refresh session visitors
 **/

using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class TRefreshVisitors : YahooRequest {
    
    public TRefreshVisitors() {
    }

    /// <summary>
    /// The request body is an empty JSON object with no parameters.
    /// </summary>
    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TRefreshVisitors,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        // A missing helperData object leaves the helper cache untouched.
        Dictionary<string, object> extraHelperData = JSONUtil.GetObjectFromJSON(data, "helperData", null);
        if(extraHelperData != null)
        {
            foreach(KeyValuePair<string, object> entry in extraHelperData)
            {
                // Only player ids with no known helper data are added; an existing entry is kept
                // rather than replaced by newer data.
                if(TGetHelper.GetHelperDataFromPlayerId(entry.Key) == null)
                {
                    // Each value is read as one helper unit's JSON object and stored in
                    // TGetHelper's shared dictionary under its player id.
                    Dictionary<string, object> helperUnit = entry.Value as Dictionary<string, object>;
                    HelperUnitDataDB helperUnitData = new HelperUnitDataDB();
                    helperUnitData.ImportFromJSON(helperUnit);
                    TGetHelper.HelperDict.Add(entry.Key, helperUnitData);
                }
            }
        }
    }
}
