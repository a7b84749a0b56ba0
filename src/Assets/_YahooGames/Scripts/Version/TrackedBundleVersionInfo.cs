/// <summary>
/// A "major.minor.patch" version; missing or unreadable parts count as 0.
/// </summary>
public class TrackedBundleVersionInfo
{
    public readonly string version;

    /// <summary>
    /// Always three entries, so any two instances can be compared part by part.
    /// </summary>
    private readonly int[] m_parts;

    public TrackedBundleVersionInfo(string version)
    {
        this.version = version;
        m_parts = new int[3];

        string[] parts = version.Split('.');
        for (int i = 0; i < parts.Length && i < m_parts.Length; ++i)
        {
            // A part that fails to parse stays 0, so "1.x.2" gives 1, 0, 2; any parts after the
            // third are ignored.
            int.TryParse(parts[i], out m_parts[i]);
        }
    }

    /// <summary>
    /// Compares major, then minor, then patch as numbers, so 1.2.0 is before 1.10.0; equal versions
    /// give false.
    /// </summary>
    public bool Before(TrackedBundleVersionInfo other)
    {
        for (int i = 0; i < m_parts.Length; ++i)
        {
            if (m_parts[i] != other.m_parts[i])
            {
                return m_parts[i] < other.m_parts[i];
            }
        }
        return false;
    }
}
