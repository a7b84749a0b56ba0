using UnityEngine;

public class VersionNumber : MonoBehaviour
{
    /// <summary>
    /// Read on each access, not cached.
    /// </summary>
    public string Version
    {
        get { return TrackedBundleVersion.Current.version; }
    }
}
