/// <summary>
/// Keeps downloaded data out of the device's cloud backups. Only iOS backs up the app's data folder; elsewhere
/// there is nothing to mark.
/// </summary>
public static class PlatformBackups
{
    public static void MarkFileAsNoBackup(string path)
    {
    }
}
