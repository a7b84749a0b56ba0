/*
 * Fuses the listed units into a target unit. A successful reply fills the fuse bonus, fuse XP and
 * final XP that the read-only properties expose.
 */
using System.Collections.Generic;

public class TFuseUnits : YahooRequest
{	
	private uint m_targetUnitId;
	private List<uint> m_fuseUnitIds;
	private uint m_outFuseBonus;
	private uint m_outFuseXp;
	private uint m_outFinalXp;
	
	public TFuseUnits(uint targetUnitId, List<uint> fuseUnitIds) {
		m_targetUnitId = targetUnitId;
		// Copying means a null list throws here, and later caller edits do not reach Send.
		m_fuseUnitIds = new List<uint>(fuseUnitIds);
	}
	
	public uint FuseBonus
	{
		get {
			return m_outFuseBonus;
		}
	}
	
	public uint FuseXp
	{
		get {
			return m_outFuseXp;
		}
	}
	
	public uint FinalXp
	{
		get {
			return m_outFinalXp;
		}
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();		
		data.Add("targetUnitId", m_targetUnitId);
		data.Add("inputUnitIds", JSONUtil.ToObjectList(m_fuseUnitIds));
		ShellRoot shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		// While the shell reports an active tutorial, the request also carries the
		// gotoNextMenuTutorial flag.
		if (shell != null && shell.TutorialActive())
		{
			data.Add("gotoNextMenuTutorial",true);
		}
			string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		
		// Missing keys read as 0, and all three values stay 0 until a success reply arrives.
		m_outFuseBonus = JSONUtil.GetUintFromJSON(data, "fuseBonus", 0);
		m_outFuseXp = JSONUtil.GetUintFromJSON(data, "fuseXp", 0);
		m_outFinalXp = JSONUtil.GetUintFromJSON(data, "finalXp", 0);
	}
}
