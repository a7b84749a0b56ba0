/// <summary>
/// Holds the settings for one server profile: a display name, a game id and whether to use a local
/// server. The parameterless constructor gives empty strings and false; the other stores its
/// arguments unchanged.
/// </summary>
public class YahooServerProfile
{
	public string ProfileName{ get { return m_profileName; } set { m_profileName = value; } }
	public string ServerGameId { get { return m_serverGameId; } set { m_serverGameId = value; } }
	public bool LocalServer { get { return m_localServer; } set { m_localServer = value; } }

	private string m_profileName;
	private string m_serverGameId;
	private bool m_localServer;

	public YahooServerProfile()
	{
		m_profileName = string.Empty;
		m_serverGameId = string.Empty;
		m_localServer = false;
	}

	public YahooServerProfile(string profileName, string gameId, bool localServer)
	{
		m_profileName = profileName;
		m_serverGameId = gameId;
		m_localServer = localServer;
	}
}
