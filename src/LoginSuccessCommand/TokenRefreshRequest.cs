/*
 * Posts a refresh-token grant to the OAuth endpoint through the AuthTransaction base, trading the
 * supplied refresh token for new credentials; RequestFinished adds nothing beyond the base
 * handling.
 */
using UnityEngine;

public class TokenRefreshRequest : AuthTransaction {
    public TokenRefreshRequest(string refreshToken) : base("https://oauth.gamestudio.example/index.php") {
        m_postData = new WWWForm();
        m_postData.AddField("grant_type", "refresh_token");
        m_postData.AddField("client_id", "YOUR_CLIENT_ID");
        m_postData.AddField("client_secret", "YOUR_CLIENT_SECRET");
        m_postData.AddField("refresh_token", refreshToken);
    }

    public override void RequestFinished() {
        base.RequestFinished();
    }
}
