/*
 * Holds one message between players: message, sender and receiver ids, integer type and status
 * codes from the nested constant classes, title, body, sent time, a viewed flag and optional
 * rewards. ImportFromJSON only changes fields whose keys are present and builds rewards through
 * RewardsDataDB.ImportFromJSON. ExportToJSON writes every field, stores the sent time as a
 * ToBinary long, and adds rewards only when they are set. Setting HasBeenViewed, including during
 * import, asks the loaded ShellRoot, if there is one, to update its social counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageDataDB {
    // Json Keys
    public const string DBKeyMessageId = "messageId";
    public const string DBKeySendingPlayerId = "sender";
    public const string DBKeyReceivingPlayerId = "receiver";
    public const string DBKeyType = "type";
    public const string DBKeyStatus = "status";
    public const string DBKeyMessageTitle = "title";
    public const string DBKeyMessageBody = "body";
    public const string DBKeySentTime = "sentTime";
    public const string DBKeyHasBeenViewed = "viewed";
    public const string DBKeyRewards = "rewards";

    #region Message Type Constants
    /// <summary>
    /// Type holds a plain int, not an enum, so values outside these constants pass through import
    /// and export unchanged.
    /// </summary>
    public class MessageType {
        public const int Undefined = 0;
        public const int Text = 1;
        public const int Invite = 2;
    }
    #endregion

    #region Message Status Constants
    /// <summary>
    /// Likewise, Status keeps any int it is given; these constants are only the named values.
    /// </summary>
    public class MessageStatus {
        public const int Undefined = 0;
        public const int Disposed = 1;
        public const int Normal = 2;
    }
    #endregion

    #region Message Properties
    private string m_messageId;
    private string m_sendingPlayerId;
    private string m_receivingPlayerId;
    private int m_type;
    private int m_status;
    private string m_messageTitle;
    private string m_messageBody;
    private System.DateTime m_sentTime;
    private bool m_viewed;
    /// <summary>
    /// Null means the message carries no rewards, and export then omits the rewards key.
    /// </summary>
    private RewardsDataDB m_rewards;
    #endregion

    #region Property Getters and Setters
    public MessageDataDB() {
        m_messageId = string.Empty;
        m_sendingPlayerId = string.Empty;
        m_receivingPlayerId = string.Empty;
        // Zero matches both MessageType.Undefined and MessageStatus.Undefined.
        m_type = 0;
        m_status = 0;
        m_messageTitle = string.Empty;
        m_messageBody = string.Empty;
        m_sentTime = JSONUtil.NullDateTime;
        m_viewed = false;
        m_rewards = null;
    }

    #region Accessors
    public string MessageId {
        get { return m_messageId; }
        set { m_messageId = value; }
    }

    public string SendingPlayerId {
        get { return m_sendingPlayerId; }
        set { m_sendingPlayerId = value; }
    }

    public string ReceivingPlayerId {
        get { return m_receivingPlayerId; }
        set { m_receivingPlayerId = value; }
    }

    public int Type {
        get { return m_type; }
        set { m_type = value; }
    }

    public int Status {
        get { return m_status; }
        set { m_status = value; }
    }

    public string MessageTitle {
        get { return m_messageTitle; }
        set { m_messageTitle = value; }
    }

    public string MessageBody {
        get { return m_messageBody; }
        set { m_messageBody = value; }
    }

    public System.DateTime SentTime {
        get { return m_sentTime; }
        set { m_sentTime = value; }
    }

    public bool HasBeenViewed {
        get { return m_viewed; }
        // The refresh below runs on every assignment, even when the value does not change.
        set {
            m_viewed = value;

            // Refresh the unopened message number badge
            ShellRoot shellHandle = LoadableSceneContent.GetLoadedScene<ShellRoot>();
            // With no ShellRoot loaded, the flag is still stored; only the counter refresh is
            // skipped.
            if(shellHandle != null) {
                shellHandle.UpdateSocialCounter();
            }
        }
    }

    public RewardsDataDB Rewards {
        get { return m_rewards; }
        set { m_rewards = value; }
    }
    #endregion
    #endregion

    #region Conversion methods
    /// <summary>
    /// Update this instance from a JSON dictionary.
    /// </summary>
    /// <param name="jsonData">Json data.</param>
    public void ImportFromJSON(Dictionary<string, object> jsonData) {

        // Acts as a merge: absent keys keep the current values, and a null dictionary changes
        // nothing.
        if(jsonData != null) {

            string sValue;
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyMessageId, out sValue)) {
                MessageId = sValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeySendingPlayerId, out sValue)) {
                SendingPlayerId = sValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyReceivingPlayerId, out sValue)) {
                ReceivingPlayerId = sValue;
            }

            int iValue;
            bool bValue;
            System.DateTime dtValue;
            // The sent time is read back from the ToBinary long that ExportToJSON writes.
            if(JSONUtil.TryGetDateTimeFromJSON(jsonData, DBKeySentTime, out dtValue)) {
                SentTime = dtValue;
            }
            if(JSONUtil.TryGetIntFromJSON(jsonData, DBKeyType, out iValue)) {
                Type = iValue;
            }
            if(JSONUtil.TryGetIntFromJSON(jsonData, DBKeyStatus, out iValue)) {
                Status = iValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyMessageTitle, out sValue)) {
                MessageTitle = sValue;
            }
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyMessageBody, out sValue)) {
                MessageBody = sValue;
            }
            if(JSONUtil.TryGetBoolFromJSON(jsonData, DBKeyHasBeenViewed, out bValue)) {
                // Assigning through the property rather than the field means an imported viewed
                // key also triggers the ShellRoot counter refresh.
                HasBeenViewed = bValue;
            }

            // Unpack Rewards Data if present
            Dictionary<string, object> rewardsJson;
            // A new RewardsDataDB replaces any existing rewards. When the key is absent, the
            // current rewards, possibly null, stay.
            if(JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyRewards, out rewardsJson)) {
                RewardsDataDB rewardsDB = new RewardsDataDB();
                rewardsDB.ImportFromJSON(rewardsJson);
                Rewards = rewardsDB;
            }
        }
    }

    /// <summary>
    /// Export the unit data to a JSON-friendly format.
    /// </summary>
    /// <returns>The JSON dictionary format of the unit data.</returns>
    public Dictionary<string, object> ExportToJSON() {
        // Create the data dictionary
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        jsonObject.Add(DBKeyMessageId, MessageId);
        jsonObject.Add(DBKeySendingPlayerId, SendingPlayerId);
        jsonObject.Add(DBKeyReceivingPlayerId, ReceivingPlayerId);
        // ToBinary keeps the ticks and DateTimeKind in one long value.
        jsonObject.Add(DBKeySentTime, SentTime.ToBinary());
        jsonObject.Add(DBKeyType, Type);
        jsonObject.Add(DBKeyStatus, Status);
        jsonObject.Add(DBKeyMessageTitle, MessageTitle);
        jsonObject.Add(DBKeyMessageBody, MessageBody);
        // Reading the getter has no side effect; only the setter refreshes the counter.
        jsonObject.Add(DBKeyHasBeenViewed, HasBeenViewed);

        // Add rewards data, if any
        RewardsDataDB rewardsData = Rewards;
        if(rewardsData != null) {
            jsonObject.Add(DBKeyRewards, rewardsData.ExportToJSON());
        }

        // return the data dictionary
        return jsonObject;
    }
    #endregion
}
