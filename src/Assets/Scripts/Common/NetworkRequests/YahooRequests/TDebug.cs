/*
 * Sends a debug command that either fully resets the player or sets XP, coins, gems, energy and
 * bonus inventory and grants units.
 */
using System.Collections.Generic;

public class TDebug : YahooRequest {
	
	private bool m_fullReset;
	private long m_xp;
	private long m_coins;
	private long m_gems;
	private uint m_energy;
	private uint m_invSize;
	private string[] m_addUnits;
	
	public TDebug(bool fullReset, long xp, long coins, long gems, uint energy, uint invSize, List<string> addUnits) {
		m_fullReset = fullReset;
		m_xp = xp;
		m_coins = coins;
		m_gems = gems;
		m_energy = energy;
		m_invSize = invSize;
		// A null list leaves m_addUnits null, so Send omits the addUnits key.
		if(addUnits != null) {
			m_addUnits = addUnits.ToArray();
		}
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		// A full reset sends only the fullReset flag, and every other value is dropped.
		if(m_fullReset) {
			data.Add("fullReset", m_fullReset);
		}
		else {
			data.Add("xp", m_xp);
			data.Add("coins", m_coins);
			data.Add("gems", m_gems);
			data.Add("energy", m_energy);
			data.Add("bonusInventory", m_invSize);
			if(m_addUnits != null) {
				data.Add("addUnits", m_addUnits);
			}
		}
		
		// In the other case the numeric keys are always sent, even when their values are zero.
		string serialized = MiniJSON.Json.Serialize(data);
		
		GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized } );
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
	}
}
