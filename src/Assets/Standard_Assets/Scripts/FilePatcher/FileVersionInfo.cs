using System;
using System.Collections.Generic;

/// <summary>
/// One file of a FileManifest: which version of it is where, its CRC32 hash and size, and the patch priority and
/// platform/resolution tags it is downloaded for.
/// </summary>
public class FileVersionInfo
{
    public string ExtendedFileName;
    public int Version;
    public int Hash;
    public Int64 FileSize;
    public int Priority;
    public bool Secure;
    public List<string> Tags;

    public FileVersionInfo()
    {
        ExtendedFileName = string.Empty;
        Version = 0;
        Hash = 0;
        FileSize = 0;
        Priority = 0;
        Secure = false;
        Tags = new List<string>();
    }
}
