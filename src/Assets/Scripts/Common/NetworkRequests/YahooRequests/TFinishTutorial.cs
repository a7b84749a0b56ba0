/*
 * Marks a tutorial as finished on the server and, on success, sends a tutorialCleared analytics
 * event.
 */
using System.Collections.Generic;

public class TFinishTutorial : YahooRequest
{	
	private string m_missionId;
	private string m_tutorialType;
	
	public TFinishTutorial(string missionId)
	{
		m_missionId = missionId;
		// The one-argument form defaults the tutorial type to "missions".
		m_tutorialType = "missions";
	}
	
	public TFinishTutorial(string missionId, string tutorialType)
	{
		m_missionId = missionId;
		m_tutorialType = tutorialType;
	}
	
	public override void Send() {
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("missionId", m_missionId);
		data.Add("tutorialType", m_tutorialType);
		string serialized = MiniJSON.Json.Serialize(data);
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		Dictionary<string, object> analyticsData = new Dictionary<string, object>();
		// Null or empty values are left out of the event rather than sent as blanks, so the event
		// may carry no keys at all.
		if(!string.IsNullOrEmpty(m_missionId))
		{
			analyticsData.Add("missionId", m_missionId);
		}
		if (!string.IsNullOrEmpty(m_tutorialType))
		{
			analyticsData.Add("type", m_tutorialType);
		}
		SendAnalytic.Send("tutorialCleared", analyticsData);
	}

}
