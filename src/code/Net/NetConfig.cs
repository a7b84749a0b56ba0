/// <summary>
/// Holds the selected server type in a static field, with Development as the default.
/// </summary>
public class NetConfig
{
    public enum ServerType
    {
        Development,
        Staging,
        Live,
        Release,
        REAL,
        PRODUCTION,
    }

    public static ServerType SERVER_TYPE = ServerType.Development;
}
