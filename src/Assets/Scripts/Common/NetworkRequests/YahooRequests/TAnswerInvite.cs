/*
 * Answers an invite for a single player id, a list of ids, or both. Send packs whichever of these
 * are non-null, plus the accepted flag, into JSON. A successful response then replaces the
 * failed-id list that IdFailed checks.
 */
using System;
using System.Collections.Generic;

public class TAnswerInvite : YahooRequest
{	
	private string m_playerId;
	private List<string> m_playerIds;
	private bool m_accepted;
	private List<string> m_failedIds;
		
	public TAnswerInvite(string playerId, List<string> playerIds, bool accepted) {
		m_playerId = playerId;
		m_playerIds = playerIds;
		m_accepted = accepted;
		// Starts empty, so IdFailed returns false for every id until a success response arrives.
		m_failedIds = new List<string>();
	}

	public bool IdFailed(string m_playerId)
	{
		return m_failedIds.Contains(m_playerId);
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		if(m_playerId != null)
			data.Add("playerId", m_playerId);
		if(m_playerIds != null) {
			data.Add("playerIds", JSONUtil.ToObjectList(m_playerIds));
		}
		data.Add("accepted", m_accepted);
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		m_failedIds = JSONUtil.GetStringListFromJSON(data, "failed", new List<string>());
	}
	
}
