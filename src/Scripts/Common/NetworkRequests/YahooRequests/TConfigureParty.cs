/*
 * Sends the unit ids assigned to one party slot. The caller's list is copied at construction, so
 * later edits do not change what is sent; a null list throws there.
 */
using System.Collections.Generic;

public class TConfigureParty : YahooRequest
{	
	private uint m_partyIndex;
	private List<uint> m_inventoryIds;
	
	public TConfigureParty(uint partyIndex, List<uint> inventoryIds) {
		m_partyIndex = partyIndex;
		m_inventoryIds = new List<uint>(inventoryIds);
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("partyIndex", m_partyIndex);
		data.Add("unitIds", JSONUtil.ToObjectList(m_inventoryIds));
		
		
		
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
}
