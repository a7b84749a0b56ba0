/*
 * Asks the server to sell a set of inventory units, sending their ids as a unitIds array. The ids
 * are copied into an array at construction, so later changes to the caller's list do not alter the
 * request, and a null list makes the constructor throw.
 */
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;


public class TSellUnits : YahooRequest {
    private uint[] m_unitIds;

    public TSellUnits(List<uint> unitIds) {
        m_unitIds = unitIds.ToArray();
    }

    public override void Send() {
        Dictionary<string, object> jsonDict = new Dictionary<string, object>();
        jsonDict.Add("unitIds", m_unitIds);
        string jsonString = Json.Serialize(jsonDict);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TSellUnits,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);
    }

}
