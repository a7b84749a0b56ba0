/*
 * Sends the chosen starter set to the server and, once the server accepts it, records the choice
 * as a choseStarter analytics event and as profile data.
 */
using System.Collections.Generic;

public class TChooseStarter : YahooRequest
{	
	private string m_starterSet;
	public TChooseStarter(string starterSet)
	{
		m_starterSet = starterSet;		
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("starterSet", m_starterSet);		
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		
		Dictionary<string, object> analyticsData = new Dictionary<string, object>(); 
		analyticsData.Add("starter", m_starterSet);
		// The same dictionary is used for both the event payload and the profile data, so the
		// profile gets a starter property.
		SendAnalytic.Send("choseStarter", analyticsData);
		SendAnalytic.SetProfileData(analyticsData);
	}
}
