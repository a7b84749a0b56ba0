/*
 * Buys a store item by id and, on success, reports the gems spent by comparing a gem snapshot
 * taken in Send with the local count read after the base handler runs.
 */
using System.Collections.Generic;

public class TBuyStoreItem : YahooRequest
{	
	private string				m_itemId;
	private long m_startingGems;	
	
	public TBuyStoreItem(string itemId)
	{
		m_itemId = itemId;
	}
	
	public override void Send() {
		m_startingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("itemId", m_itemId);		
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		long endingGems = GameMaster.Instance.LocalPlayerData.Stats.Gems;
		// Only a drop is reported, keyed by item id: 120 before and 70 after sends 50.
		if(endingGems < m_startingGems)
		{
			Dictionary<string, object> send = new Dictionary<string, object>();
			send.Add(m_itemId, (int)(m_startingGems - endingGems));
			SendAnalytic.Send("spentGems",send);
		}
	}
}
