/**
 * Represents a network request to invite a friend. This is something that the server
 * must know, because it rewards points for invites that pan out.
 **/

using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


public class TSendInvite : YahooRequest {
    private string m_playerId;
    private string m_playerCode;
	/// <summary>
	/// Stays false until a success response says otherwise, and is reset to false on failure.
	/// </summary>
	private bool m_sent;

	public bool Sent {
		get { return m_sent; }
	}

    public TSendInvite(string playerId, string playerCode) {
        m_playerId = playerId;
        m_playerCode = playerCode;
    }

    public override void Send() {
        // When both values are null, an empty object is sent.
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        
        // since both of these are optional, test for nulls before setting
        if ( m_playerId != null ) {
            playerData.Add("playerId", m_playerId);
        }
        
        if ( m_playerCode != null ) {
            playerData.Add("playerCode", m_playerCode);
        }
        string jsonString = Json.Serialize(playerData);
        Debug.Log("jsonString for TSendInvite: " + jsonString);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TSendInvite,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        // A missing "sent" flag counts as not sent.
        m_sent = JSONUtil.GetBoolFromJSON(data, "sent", false);
    }
    
    protected override void OnResponseFail(int errorCode, string reason) {
        base.OnResponseFail(errorCode, reason);
        m_sent = false;
    }
}
