/// <summary>
/// Declared worst to best, so the values rise from Miss (0) to Perfect (2).
/// </summary>
public enum TimingScore
{
    Miss,
    Good,
    Perfect,
}
