/**
 * Represents a network request requesting refreshed login data
 **/

using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using PlayerIOClient;


public class TLoginRefresh : YahooRequest {
    private int m_timezoneOffsetMinutes;
    private string m_languageCode;
    private string m_platform;
    private string m_clientVersion;
    private string m_requestedPatchVersion;

    /// <summary>
    /// Response values: each stays null, or 0 for helper points, unless a successful response
    /// supplies it.
    /// </summary>
    private string m_minRequiredVersion;
    private string m_updateURL;
    private string m_actualPatchVersionToUse;
    /// <summary>
    /// The reward sets are built only when the response contains them, so null means the response
    /// carried none.
    /// </summary>
    private RewardsDataDB m_dailyLoginRewards;
    private RewardsDataDB m_helperRewards;
    private uint m_helperPoints;
    public const string DS_DAILY_LOGIN_REWARDS = "dailyLoginRewardsToShow";
    public const string DS_HELPER_REWARDS = "helperRewardsToShow";
    public const string DS_HELPER_POINTS = "helperPointsToShow";

    public TLoginRefresh(int timezoneOffsetMinutes, string languageCode, string platform, string clientVersion, string patchVersion) {
        m_timezoneOffsetMinutes = timezoneOffsetMinutes;
        m_languageCode = languageCode;
        m_platform = platform;
        m_clientVersion = clientVersion;
        m_requestedPatchVersion = patchVersion;
        m_dailyLoginRewards = null;
        m_helperRewards = null;
        m_helperPoints = 0;
    }

    /// <summary>
    /// The getters below expose parsed response data; before a successful response they return the
    /// constructor's values.
    /// </summary>
    public string MinRequiredVersion {
        get { return m_minRequiredVersion; }
    }

    public string UpdateURL {
        get { return m_updateURL; }
    }

    public string ActualPatchVersionToUse {
        get { return m_actualPatchVersionToUse; }
    }

    public RewardsDataDB DailyLoginRewards {
        get { return m_dailyLoginRewards; }
    }

    public RewardsDataDB HelperRewards {
        get { return m_helperRewards; }
    }

    public uint HelperPoints {
        get { return m_helperPoints; }
    }

    public override void Send() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Timezone offset and language code are always sent; platform, version and patch are left
        // out when null.
        data.Add("timezoneOffsetMinutes", m_timezoneOffsetMinutes);
        data.Add("languageCode", m_languageCode);
        if (m_platform != null) {
            data.Add("platform", m_platform);
        }
        if (m_clientVersion != null) {
            // The client and patch versions go out under the keys version and patch, not under the
            // field names.
            data.Add("version", m_clientVersion);
        }
        if (m_requestedPatchVersion != null) {
            data.Add("patch", m_requestedPatchVersion);
        }

        string jsonString = Json.Serialize(data);

        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TLoginRefresh,
            new object[] {this.SequenceCode, jsonString}
        );
    }

    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

        Dictionary<string, object> versionData;
        // minVersion and updateURL are read only from inside a versionData object, and patch only
        // from inside patchData.
        if (JSONUtil.TryGetObjectFromJSON(data, "versionData", out versionData)) {

            JSONUtil.TryGetStringFromJSON(versionData, "minVersion", out m_minRequiredVersion);
            JSONUtil.TryGetStringFromJSON(versionData, "updateURL", out m_updateURL);
        }

        Dictionary<string, object> patchData;
        if (JSONUtil.TryGetObjectFromJSON(data, "patchData", out patchData)) {
            JSONUtil.TryGetStringFromJSON(patchData, "patch", out m_actualPatchVersionToUse);
        }

        Dictionary<string,object> dailyLoginRewardsData;
        if (JSONUtil.TryGetObjectFromJSON(data, "dailyLoginRewards", out dailyLoginRewardsData)) {

            // A fresh RewardsDataDB is built from the nested object whenever the key appears.
            m_dailyLoginRewards = new RewardsDataDB();
            m_dailyLoginRewards.ImportFromJSON(dailyLoginRewardsData);
        }
        Dictionary<string,object> helperRewardsData;
        if (JSONUtil.TryGetObjectFromJSON(data, "helperRewards", out helperRewardsData)) {

            m_helperRewards = new RewardsDataDB();
            m_helperRewards.ImportFromJSON(helperRewardsData);
        }

        uint helperPointsData;
        // Parsing into a local first means m_helperPoints changes only on a successful uint read;
        // otherwise the constructor's 0 remains.
        if (JSONUtil.TryGetUintFromJSON(data, "helperPoints", out helperPointsData)) {

            m_helperPoints = helperPointsData;
        }

    }
}
