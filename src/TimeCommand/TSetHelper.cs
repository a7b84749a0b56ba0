/**
 * Represents a network request to set a unit as a helper
 **/

using System.Collections.Generic;
using MiniJSON;


public class TSetHelper : YahooRequest {
    private uint m_unitInventoryId;

    public TSetHelper(uint unitInventoryId) {
        m_unitInventoryId = unitInventoryId;
    }

    public override void Send() {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        // The inventory id goes out under the key unitId.
        playerData.Add("unitId", m_unitInventoryId);
        string jsonString = Json.Serialize(playerData);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TSetHelper,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);
        // The unit is looked up after the base handler runs; if it is not found, no analytics are
        // sent. The event and the profile both record the unit's meta id, not its inventory id.
        InventoryUnitDataDB helperUnit = GameMaster.Instance.LocalPlayerData.GetUnit(m_unitInventoryId);
        if(helperUnit != null)
        {
            Dictionary<string, object> analyticsDict = new Dictionary<string, object>();
            analyticsDict.Add("helper", helperUnit.UnitMetaId);
            SendAnalytic.Send("setHelper",analyticsDict);
            SendAnalytic.SetProfileData(analyticsDict);
        }
    }
}
