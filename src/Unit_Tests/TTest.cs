/**
 * Represents a network request requesting refreshed login data
 **/

using System.Collections.Generic;

public class TTest : YahooRequest {

    public TTest() {
    }

    public override void Send() {
        // Reuses the TLoginRefresh transaction with a fixed JSON payload of timezone offset and
        // language code instead of building one.
        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TLoginRefresh,
            new object[] {this.SequenceCode, "{\"timezoneOffsetMinutes\":-480,\"languageCode\":\"en\"}"}
        );
    }

    /// <summary>
    /// Empty body: the base success handler is not called from here.
    /// </summary>
    protected override void OnResponseSuccess(Dictionary<string, object> data) {
    }
}
