/// <summary>
/// Exposes the fixed bundle version string, parsed once into a shared TrackedBundleVersionInfo.
/// </summary>
public class TrackedBundleVersion
{
    public const string BundleVersion = "1.0.0";

    private static readonly TrackedBundleVersionInfo s_current = new TrackedBundleVersionInfo(BundleVersion);

    public static TrackedBundleVersionInfo Current
    {
        get { return s_current; }
    }
}
