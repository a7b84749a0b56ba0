/*
 * Holds a map from file name to FileVersionInfo and converts it to and from the manifest's JSON
 * layout. ImportFromJson reads each entry through JSONUtil's defaulting getters, while
 * ExportToJson writes every field. As a result, a manifest imported and then exported gains its
 * optional fields with default values.
 */
using System.Collections.Generic;

/// <summary>
/// The list of data files and their versions, as JSON:
/// {"files": {"Common/GameData/Store.json": {"version": 1, "hash": 0, "size": 0, "priority": 0, "secure": false, "tags": []}, ...}}
/// Only "version" is needed; the other fields default to 0, false and no tags.
/// </summary>
public class FileManifest
{
    private const string KeyFiles = "files";
    private const string KeyVersion = "version";
    private const string KeyHash = "hash";
    private const string KeySize = "size";
    private const string KeyPriority = "priority";
    private const string KeySecure = "secure";
    private const string KeyTags = "tags";

    /// <summary>
    /// Keyed by each info's ExtendedFileName, which ImportFromJson sets from the same JSON key.
    /// </summary>
    private Dictionary<string, FileVersionInfo> m_fileInfos;

    public FileManifest()
    {
        m_fileInfos = new Dictionary<string, FileVersionInfo>();
    }

    public Dictionary<string, FileVersionInfo> FileInfos
    {
        // Returns the live dictionary, so callers that change it also change what ExportToJson
        // writes.
        get { return m_fileInfos; }
    }

    /// <returns>the manifest, or null when the data is malformed</returns>
    public static FileManifest ImportFromJson(Dictionary<string, object> jsonData)
    {
        Dictionary<string, object> filesData;
        // A missing or non-object "files" entry makes the whole manifest invalid, while an empty
        // object gives an empty manifest.
        if (!JSONUtil.TryGetObjectFromJSON(jsonData, KeyFiles, out filesData))
        {
            return null;
        }

        FileManifest manifest = new FileManifest();
        foreach (KeyValuePair<string, object> pair in filesData)
        {
            Dictionary<string, object> fileData = pair.Value as Dictionary<string, object>;
            if (fileData == null)
            {
                // One non-object entry discards everything read so far; the caller gets null, not
                // a partial manifest.
                return null;
            }

            FileVersionInfo info = new FileVersionInfo();
            info.ExtendedFileName = pair.Key;
            // A missing or non-numeric field becomes 0. A tags value with any non-string element
            // is replaced by an empty list.
            info.Version = JSONUtil.GetIntFromJSON(fileData, KeyVersion, 0);
            info.Hash = JSONUtil.GetIntFromJSON(fileData, KeyHash, 0);
            info.FileSize = JSONUtil.GetLongFromJSON(fileData, KeySize, 0);
            info.Priority = JSONUtil.GetIntFromJSON(fileData, KeyPriority, 0);
            info.Secure = JSONUtil.GetBoolFromJSON(fileData, KeySecure, false);
            info.Tags = JSONUtil.GetStringListFromJSON(fileData, KeyTags, new List<string>());
            manifest.m_fileInfos[info.ExtendedFileName] = info;
        }
        return manifest;
    }

    public string ExportToJson()
    {
        Dictionary<string, object> filesData = new Dictionary<string, object>();
        foreach (FileVersionInfo info in m_fileInfos.Values)
        {
            Dictionary<string, object> fileData = new Dictionary<string, object>();
            fileData.Add(KeyVersion, info.Version);
            // Hash is written as an int and read back with GetIntFromJSON, and FileSize is written
            // as a long and read with GetLongFromJSON, so both round-trip.
            fileData.Add(KeyHash, info.Hash);
            fileData.Add(KeySize, info.FileSize);
            fileData.Add(KeyPriority, info.Priority);
            fileData.Add(KeySecure, info.Secure);
            // ToObjectList produces the List<object> that GetStringListFromJSON needs on import. A
            // null Tags is written as null, which TryGetValue treats as missing, so it is read
            // back as an empty list.
            fileData.Add(KeyTags, JSONUtil.ToObjectList(info.Tags));
            // Add throws on a duplicate ExtendedFileName, which can only arise if FileInfos holds
            // an info under a key other than its own name.
            filesData.Add(info.ExtendedFileName, fileData);
        }

        Dictionary<string, object> jsonData = new Dictionary<string, object>();
        jsonData.Add(KeyFiles, filesData);
        return JSONUtil.Serialize(jsonData);
    }
}
