/*
 * Asks the server to evolve a target unit with a given evolve id, consuming the listed input
 * units; the success handler runs only the base handling.
 */
using System.Collections.Generic;

public class TEvolveUnit : YahooRequest
{	
	private uint m_targetUnitId;
	private string m_evolveMetaId;
	private List<uint> m_inputUnitIds;		
	
	public TEvolveUnit(uint targetUnitId, string evolveMetaId, List<uint> inputUnitIds) {
		m_targetUnitId = targetUnitId;
		m_evolveMetaId = evolveMetaId;
		// Copies the caller's list, so later edits to it do not change what Send packs; a null
		// list throws here.
		m_inputUnitIds = new List<uint>(inputUnitIds);
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();		
		data.Add("targetUnitId", m_targetUnitId);
		data.Add("evolveMetaId", m_evolveMetaId);
		data.Add("inputUnitIds", JSONUtil.ToObjectList(m_inputUnitIds));		
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		
	}
}
