/**
 * Represents a network request for a guest login token
 **/

using UnityEngine;


public class TGuestLogin : AuthTransaction {
    /// <summary>
    /// Builds a fixed password-grant form for the OAuth endpoint handed to the base class; every
    /// field is a constant, so each guest login request is identical.
    /// </summary>
    public TGuestLogin() : base("https://oauth.gamestudio.example/index.php") {
        m_postData = new WWWForm();
        m_postData.AddField("grant_type", "password");
        m_postData.AddField("auth_type", "oudid");
        m_postData.AddField("client_id", "YOUR_CLIENT_ID");
        m_postData.AddField("client_secret", "YOUR_CLIENT_SECRET");
        m_postData.AddField("password", "1234567890123456");
    }

    public override void RequestFinished() {
        base.RequestFinished();
    }
}
