/*
 * Keeps downloaded content files on disk up to date against a server manifest, and resolves where
 * each content file should be loaded from: the built-in Resources bundle, a temporary Resources
 * subfolder, or the local cache folder. Awake loads the disk, bundle and temp-bundle manifests and
 * clears leftovers from interrupted writes. CheckForUpdates stores the server manifest and builds
 * the list of outdated files. BeginPatching first checks any background-downloaded temp files,
 * then MainPatchRoutine runs several downloader coroutines and one writer coroutine over a shared
 * PatchWorkingData. The writer moves each temp file into place and rewrites the disk manifest.
 * OnApplicationPause hands queued files to a background downloader and takes them back on resume.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The request for getting latest content is kept simple. It checks if there are
/// any files that match an available bundled asset's name ("extended name") but
/// the downloaded version is newer than the disk version that would otherwise be
/// used (or has a different hash, in the event of a canceled patch that left
/// behind broken files). The check must be smart also because earlier version
/// may have had different files and first download always just gets all files.
/// </summary>
public class FilePatcher : MonoBehaviour
{
    /// <summary>
    /// Resources subfolder name used both to find the temp bundle manifest and as the prefix of
    /// asset paths chosen from that manifest.
    /// </summary>
    public const string TempLocalBundleFolderName = "TempLocalBundle";
    /// <summary>
    /// Upper bound on tries per file in downloaderPipeline; a fourth consecutive failure of the
    /// same file ends the whole patch with ConnectionFailed.
    /// </summary>
    public const int MaxDownloadAttempts = 4;
    public const int SimultaneousDownloads = 2;

    private const string CachedDataFolder = "CachedData";
    private const string DiskTempExtension = ".temp";
    private const string DiskBackupExtension = ".backup";
    private const string DiskManifestFile = "manifest.json";

    /// <summary>
    /// Result code passed to OnCheckedForUpdates, OnPatchComplete and the polled output objects;
    /// Unknown is the initial value and is also reported when a call is rejected because the
    /// patcher is busy.
    /// </summary>
    public enum StatusType
    {
        Success,
        ConnectionFailed,
        MalformedData,
        DiskIOError,

        Unknown,
    };

    /// <summary>
    /// Polled result for CheckForUpdates, for callers that check Done each frame instead of
    /// subscribing to OnCheckedForUpdates; both are filled from the same values at the end of
    /// MainCheckUpdates.
    /// </summary>
    public class UpdateCheckOutput
    {
        private bool m_done;
        private bool m_updatesAvailable;
        private int m_highestPriorityAvailable;
        private StatusType m_status;
        
        public UpdateCheckOutput()
        {
            m_done = false;
            m_updatesAvailable = false;
            m_highestPriorityAvailable = 0;
            m_status = StatusType.Unknown;
        }
        
        public bool Done
        {
            get { return m_done; }
            set { m_done = value; }
        }
        
        public bool UpdatesAvailable
        {
            get { return m_updatesAvailable; }
            set { m_updatesAvailable = value; }
        }
        
        public int HighestPriorityAvailable
        {
            get { return m_highestPriorityAvailable; }
            set { m_highestPriorityAvailable = value; }
        }
        
        public StatusType Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        /// <summary>
        /// Sets Done together with the result fields in one call, so a poller that sees Done also
        /// sees matching Status and counts.
        /// </summary>
        public void SetDone(StatusType status, bool updatesAvailable, int highestPriority)
        {
            m_done = true;
            m_status = status;
            m_updatesAvailable = updatesAvailable;
            m_highestPriorityAvailable = highestPriority;
        }
    }

    /// <summary>
    /// Polled result for BeginPatching; MainPatchRoutine calls SetDone with the same status it
    /// passes to OnPatchComplete.
    /// </summary>
    public class PatchOutput
    {
        private bool m_done;
        private StatusType m_status;
        
        public PatchOutput()
        {
            m_done = false;
            m_status = StatusType.Unknown;
        }
        
        public bool Done
        {
            get { return m_done; }
            set { m_done = value; }
        }

        public StatusType Status
        {
            get { return m_status; }
            set { m_status = value; }
        }
        
        public void SetDone(StatusType status)
        {
            m_done = true;
            m_status = status;
        }
    }

    ///////////////////////////////////////////////////////////////////////////

    public delegate void UpdateCheckDelegate(StatusType status, bool newUpdatesAvailable, int highestPriorityAvailable);
    /// <summary>
    /// Raised once per accepted CheckForUpdates call, after the state has returned to Idle, so a
    /// handler may start BeginPatching directly.
    /// </summary>
    public event UpdateCheckDelegate OnCheckedForUpdates;

    public delegate void PatchDelegate(StatusType status);
    /// <summary>
    /// Raised once per patch run after m_state is Idle and m_workingData is cleared.
    /// </summary>
    public event PatchDelegate OnPatchComplete;
    
    /// <summary>
    /// Static counter appended to temp names so that two names built in the same instant still
    /// differ; it is shared by every FilePatcher instance.
    /// </summary>
    private static int s_uniqueTempCount = 0;

    /// <summary>
    /// State shared by MainPatchRoutine, every downloaderPipeline, writerPipeline,
    /// CheckBgDownloadedFiles and OnApplicationPause for one patch run. Unity coroutines run on the
    /// main thread between yields, so these lists are changed without locks.
    /// </summary>
    private class PatchWorkingData
    {
        /// <summary>
        /// Abort flag: any pipeline that hits an error sets it false together with Status and
        /// ErrorMsg, and every other loop checks it to stop.
        /// </summary>
        public bool Active;
        public string PatchVersion;

        /// <summary>
        /// Queue of server manifest keys still to download; downloaders take items from the end,
        /// and the pause handler moves all of them to the background downloader.
        /// </summary>
        public List<string> TodoServerFiles;
        public List<DownloadItem> InProgressDownloads;
        public List<DownloadItem> FinishedDownloads;

        /// <summary>
        /// TotalItems is the number of files selected in BeginPatching; CompletedItems counts files
        /// the writer has moved into place, and the patch succeeds only when the two are equal.
        /// </summary>
        public int TotalItems;
        public int CompletedItems;
        public Int64 TotalBytes;
        public Int64 CompletedBytes;
        public StatusType Status;
        public string ErrorMsg;

        public PatchWorkingData()
        {
            Active = false;
            PatchVersion = "0";
            TodoServerFiles = new List<string>();
            InProgressDownloads = new List<DownloadItem>();
            FinishedDownloads = new List<DownloadItem>();
            TotalItems = 0;
            CompletedItems = 0;
            TotalBytes = 0;
            CompletedBytes = 0;
            Status = StatusType.Success;
            ErrorMsg = string.Empty;
        }
    };

    /// <summary>
    /// One file on its way from the server to its final path: first a download or background temp
    /// file, then an entry in FinishedDownloads for the writer.
    /// </summary>
    private class DownloadItem
    {
        /// <summary>
        /// Key into the server manifest and the path of the file relative to LocalContentPath.
        /// </summary>
        public string ExtendedFileName;
        /// <summary>
        /// Temp file name relative to LocalContentPath, built by createUniqueTempName, so it lies
        /// in the same folder as the final file.
        /// </summary>
        public string TempFilePath;
        public WWW URLRequest;
        /// <summary>
        /// CRC32 of the downloaded bytes for secure files, otherwise a copy of the server hash; the
        /// writer stores it in the disk manifest.
        /// </summary>
        public int Hash;
        public Int64 FileSize;
        
        public DownloadItem()
        {
            ExtendedFileName = string.Empty;
            TempFilePath = string.Empty;
            URLRequest = null;
            Hash = 0;
            FileSize = 0;
        }
    };

    /// <summary>
    /// Only Idle accepts CheckForUpdates or BeginPatching; FatalError is set only by Awake and is
    /// never left, so a patcher in that state rejects both calls.
    /// </summary>
    public enum PatcherState
    {
        FatalError,
        Idle,
        CheckingUpdates,
        Patching,
    };

    ///////////////////////////////////////////////////////////////////////////

    // All data which is written to by the background download process
    List<DownloadItem> m_bgDownloadItems;
    /// <summary>
    /// Maps each pending background item to its server manifest key; CheckBgDownloadedFiles skips
    /// items no longer in the map and removes each item it handles.
    /// </summary>
    Dictionary<DownloadItem,string> m_bgDownloadItemMap;

    /// <summary>
    /// Persistent cache folder under Application.persistentDataPath; every temp, backup and final
    /// file path and the disk manifest path are combined from it.
    /// </summary>
    string m_localContentPath;
    /// <summary>
    /// m_diskManifest describes files in the cache folder, m_bundleManifest and
    /// m_tempBundleManifest describe Resources content, and m_serverManifest is empty until a check
    /// succeeds.
    /// </summary>
    FileManifest m_diskManifest;
    FileManifest m_bundleManifest;
    FileManifest m_tempBundleManifest;
    FileManifest m_serverManifest;

    /// <summary>
    /// Server manifest keys found outdated by the last FindOutdatedFiles call; BeginPatching
    /// filters it by priority.
    /// </summary>
    List<string> m_outdatedFiles;
    PatcherState m_state;

    /// <summary>
    /// Non-null only while a patch run is set up or running; OnApplicationPause uses it to tell
    /// whether there is work to hand off.
    /// </summary>
    PatchWorkingData m_workingData;

    /// <summary>
    /// Fraction of TotalBytes done, written by the downloaders and CheckBgDownloadedFiles and read
    /// through GetProgress.
    /// </summary>
    float m_progress;
    /// <summary>
    /// Seconds left, estimated from elapsed time and progress; stays -1 until the first download in
    /// a run finishes.
    /// </summary>
    float m_timeRemaining;

    ////////////////////////////////////////////////////////////////////

    public PatcherState State
    {
        get { return m_state; }
    }

    public string LocalContentPath
    {
        get { return m_localContentPath; }
    }
    
    /// <summary>
    /// Runs before any other method here, so every public call can rely on the manifests being
    /// non-null, except when folder creation failed and the method returned early.
    /// </summary>
    void Awake()
    {
        m_progress = 0.0f;
        // -1 marks "no estimate yet" for GetTimeRemaining.
        m_timeRemaining = -1.0f;
        m_state = PatcherState.Idle;
        m_outdatedFiles = new List<string>();

        m_localContentPath = Path.Combine(Application.persistentDataPath, CachedDataFolder);
        Debug.Log("LocalContentPath = " + LocalContentPath);

        // Creating the folder is attempted only when it is missing; if creation throws, the state
        // becomes FatalError and no manifests are loaded.
        DirectoryInfo localContentInfo = new DirectoryInfo(m_localContentPath);
        if (!localContentInfo.Exists)
        {
            try
            {
                localContentInfo.Create();
            }
            catch (IOException e)
            {
                m_state = PatcherState.FatalError;
                Debug.LogError("Could not create cached data folder " + m_localContentPath + " - " + e);
                return;
            }
        }
        
        // Load up disk manifest
        string diskManifestPath = Path.Combine(LocalContentPath, DiskManifestFile);
        // A missing or unreadable disk manifest leaves m_diskManifest null, and the check below
        // swaps in an empty one, so every server file is then compared against no disk entry.
        if (File.Exists(diskManifestPath))
        {
            try
            {
                using (StreamReader diskManifestFile = new StreamReader(diskManifestPath))
                {
                    string data = diskManifestFile.ReadToEnd();
                    // MiniJSON returns an untyped object; the cast yields null for JSON that is
                    // not an object, and ImportFromJson then gets that null.
                    m_diskManifest = FileManifest.ImportFromJson(MiniJSON.Json.Deserialize(data) as Dictionary<string, object>);
                    diskManifestFile.Close();
                }
            }
            catch (IOException e)
            {
                Debug.LogError("Error reading disk manifest - " + e);
            }
        }

        // Also covers the case where ImportFromJson returned null for a file that was read without
        // error.
        if (m_diskManifest == null)
        {
            m_diskManifest = new FileManifest();
        }

        // Load up bundle manifest
        TextAsset bundleManifestFile = Resources.Load<TextAsset>("manifest");
        // Resources.Load takes the path without extension, so this looks for a text asset named
        // manifest at the Resources root.
        if (bundleManifestFile != null)
        {
            m_bundleManifest = FileManifest.ImportFromJson(MiniJSON.Json.Deserialize(bundleManifestFile.text) as Dictionary<string, object>);
        }
        else
        {
            m_bundleManifest = new FileManifest();
        }

        // Load up temp bundle manifest - used for data that is not part of the first APK but gets pushed alongside it
        TextAsset tempBundleManifestFile = Resources.Load<TextAsset>(TempLocalBundleFolderName + "/" + "manifest");
        // Same lookup inside the TempLocalBundle Resources subfolder; a missing manifest there
        // gives an empty one, so locateDataHelper never picks that folder.
        if (tempBundleManifestFile != null)
        {
            m_tempBundleManifest = FileManifest.ImportFromJson(MiniJSON.Json.Deserialize(tempBundleManifestFile.text) as Dictionary<string, object>);
        }
        else
        {
            m_tempBundleManifest = new FileManifest();
        }

        // Make empty server manifest until we get a new one
        m_serverManifest = new FileManifest();

        // Dumps all three manifests through PatchLog.
        PatchLog("DiskManifest:\n" + m_diskManifest.ToString());
        PatchLog("BundleManifest:\n" + m_bundleManifest.ToString());
        PatchLog("TempBundleManifest:\n" + m_tempBundleManifest.ToString());

        // Just in case we have leftover temp/backup data, clean it up now
        DirectoryInfo localContentFolderRoot = new DirectoryInfo(LocalContentPath);
        // Must run before any patching so that stale .temp files are gone and interrupted replaces
        // are rolled back before the disk manifest is trusted.
        CleanupDirectory(localContentFolderRoot);
    }

    /// <summary>
    /// Walks the tree depth first: .temp files are deleted, and each .backup file is either
    /// restored to its original name or deleted. For example, "maps/a.bundle.backup" with no
    /// "maps/a.bundle" beside it is renamed back to "maps/a.bundle"; if "maps/a.bundle" exists, the
    /// backup is deleted. Failures are logged and the walk goes on.
    /// </summary>
    private void CleanupDirectory(DirectoryInfo dir)
    {
        if (dir.Exists)
        {
            // Look for *.temp or *.backup files at this level
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo info in files)
            {
                // Only names ending in the temp extension are removed; every name from
                // createUniqueTempName ends that way.
                if (info.Name.EndsWith(DiskTempExtension)) // case-sensitive temp extension to limit temp files and false positives
                {
                    // get rid of downloaded file that never got moved into proper place before game shutdown

                    try
                    {
                        info.Delete();
                    }
                    catch (IOException e)
                    {
                        Debug.Log("Failed to delete temp file " + info.FullName + " - " + e);
                    }
                }
                else if (info.Name.EndsWith(DiskBackupExtension))
                {
                    // get rid of backup file, dl file must have failed to write before game shutdown

                    string unbackedUpPath = info.FullName.Substring(0, info.FullName.Length - DiskBackupExtension.Length);
                    // A missing main file means a replace stopped after the old file was moved to
                    // backup, so the backup is the only copy left.
                    bool backupNeeded = !File.Exists(unbackedUpPath);

                    // put backup file back in its place
                    if (backupNeeded)
                    {
                        try
                        {
                            // Restores the pre-patch file; the disk manifest still describes that
                            // file because the writer saves the manifest only after a successful
                            // move.
                            File.Move(info.FullName, unbackedUpPath);
                        }
                        catch (IOException e)
                        {
                            Debug.Log("Failed to move backup file " + info.FullName + " back to proper place " + unbackedUpPath + " - " + e);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Main file exists, so the replace finished and the backup is the
                            // superseded copy.
                            info.Delete();
                        }
                        catch (IOException e)
                        {
                            Debug.Log("Failed to delete backup file " + info.FullName + " - " + e);
                        }
                    }
                }
            }

            // Recurse on subdirectories - this is not protected against symbolic links
            DirectoryInfo[] subdirs = dir.GetDirectories();
            // Subfolders matter because extended file names can contain folders, and
            // createUniqueTempName places temp files beside their targets.
            foreach (DirectoryInfo subdir in subdirs)
            {
                CleanupDirectory(subdir);
            }
        }
    }

    /// <summary>
    /// Returns true for every server type except Live and Staging. When true, bundled content may
    /// win over disk and server versions; when false, secure disk files always win and a bundle
    /// copy never suppresses an update.
    /// </summary>
    public bool CanTrustClient()
    {
        NetConfig.ServerType serverType = NetConfig.SERVER_TYPE;
        return serverType != NetConfig.ServerType.Live && serverType != NetConfig.ServerType.Staging;
    }

    /// <summary>
    /// Always resets progress; when not Idle it fills output with Unknown and returns without
    /// starting work or raising the event. Otherwise the result comes later, from the coroutine.
    /// </summary>
    public void CheckForUpdates(Dictionary<string, object> manifestJsonData, UpdateCheckOutput output)
    {
        m_progress = 0.0f;

        if (m_state != PatcherState.Idle)
        {
            if (output != null)
            {
                output.Done = true;
                output.UpdatesAvailable = false;
                output.Status = StatusType.Unknown;
            }
            Debug.LogError("Cannot check for updates while in state " + m_state);
            return;
        }
        // The state is set before the coroutine starts, so a second call in the same frame is
        // rejected.
        m_state = PatcherState.CheckingUpdates;
        StartCoroutine(MainCheckUpdates(manifestJsonData, output));
    }

    private IEnumerator MainCheckUpdates(Dictionary<string, object> suggestedManifestJsonData, UpdateCheckOutput output)
    {
        // The caller's dictionary is used as the manifest.
        Dictionary<string, object> manifestJsonData = suggestedManifestJsonData;
        bool getManifestFromWeb = false;
        if (getManifestFromWeb)
        {
            string manifestURL = "https://patch-host.example/Okra/data/manifest.json";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            WWW manifestReq = new WWW(manifestURL, null, headers);
            yield return manifestReq;

            if (string.IsNullOrEmpty(manifestReq.error))
            {
                manifestJsonData = MiniJSON.Json.Deserialize(manifestReq.text) as Dictionary<string, object>;
                if (manifestJsonData == null)
                {
                    Debug.LogError("Malformed manifest data:\n" + manifestReq.text);
                }
            }
            else
            {
                m_state = PatcherState.Idle;

                if (OnCheckedForUpdates != null)
                {
                    OnCheckedForUpdates(StatusType.ConnectionFailed, false, 0);
                }
                if (output != null)
                {
                    output.SetDone(StatusType.ConnectionFailed, false, 0);
                }
                yield break;
            }
        }

        // A null dictionary or a null import result both end in MalformedData, with the state back
        // at Idle and both the event and output signalled.
        FileManifest manifest = null;
        if (manifestJsonData != null)
        {
            manifest = FileManifest.ImportFromJson(manifestJsonData);
        }

        if (manifest == null)
        {
            Debug.LogError("Malformed manifest data");
            m_state = PatcherState.Idle;

            if (OnCheckedForUpdates != null)
            {
                OnCheckedForUpdates(StatusType.MalformedData, false, 0);
            }
            if (output != null)
            {
                output.SetDone(StatusType.MalformedData, false, 0);
            }
            yield break;
        }

        // Store the server manifest
        PatchLog("Got updated server manifest:\n" + m_serverManifest.ToString());
        // The previous server manifest is dropped; BeginPatching and the pipelines later index
        // into this one by key.
        m_serverManifest = manifest;
        
        // Update any secure files' hash based on actual data, which we don't get from server, to make sure they aren't overwritten
        foreach (var pair in m_diskManifest.FileInfos)
        {
            // For each disk file the server marks secure, the stored hash is replaced by a CRC32
            // of the bytes really on disk, so FindOutdatedFiles sees any local change to that
            // file.
            FileVersionInfo serverInfo;
            // Disk entries the server does not list, or lists as not secure, keep their stored
            // hash.
            if (m_serverManifest.FileInfos.TryGetValue(pair.Key, out serverInfo))
            {
                if (serverInfo.Secure)
                {
                    try
                    {
                        // Copies the secure flag into the disk entry so locateDataHelper can later
                        // refuse bundle copies of this file on untrusted builds.
                        pair.Value.Secure = serverInfo.Secure;
                        string filePath = Path.Combine(LocalContentPath, pair.Key);
                        Byte[] fileBytes = File.ReadAllBytes(filePath);
                        if (fileBytes != null)
                        {
                            // CRC32 is unsigned; the cast to int keeps the bit pattern, so the
                            // value matches the signed hash stored by the download path.
                            UInt32 hash = DamienG.Security.Cryptography.Crc32.Compute(fileBytes);
                            pair.Value.Hash = (int)hash;
                        }
                        else
                        {
                            Debug.LogError("Got null bytes from " + filePath);
                        }
                    }
                    catch (IOException e)
                    {
                        // An unreadable or missing file gets hash 0, which differs from any
                        // nonzero server hash and so queues the file for download.
                        Debug.LogError("Could not read file, assuming 0 hash - " + e);
                        pair.Value.Hash = 0;
                    }
                }
            }
        }
        
        // Saving is best effort: a failure is logged and the check still finishes with Success.
        try
        {
            // We save the manifest here because really it has no relation to the other programmatic patches we do
            string manifestPath = Path.Combine(LocalContentPath, DiskManifestFile);
            File.WriteAllText(manifestPath, m_diskManifest.ExportToJson());
            // Called after each manifest write here and after each file write in writerPipeline.
            PlatformBackups.MarkFileAsNoBackup(manifestPath);
        }
        catch (IOException e)
        {
            Debug.LogError("Resave of disk manifest failed...o well - " + e);
        }
        
        // Must follow the secure-hash refresh above, because it compares disk hashes with server
        // hashes.
        FindOutdatedFiles();

        // Set back to Idle before the event is raised, so handlers may call BeginPatching at once.
        m_state = PatcherState.Idle;

        // Highest priority among outdated files. It starts at 0, so if every outdated file has
        // priority -2, 0 is reported; with priorities 1 and 5, 5 is reported.
        int highestPriority = 0;
        foreach (string extendedFileName in m_outdatedFiles)
        {
            FileVersionInfo fvi;
            if (m_serverManifest.FileInfos.TryGetValue(extendedFileName, out fvi))
            {
                highestPriority = Mathf.Max(highestPriority, fvi.Priority);
            }
        }

        // UpdatesAvailable is true when at least one file passed the tag filter and was found
        // outdated.
        if (OnCheckedForUpdates != null)
        {
            OnCheckedForUpdates(StatusType.Success, (m_outdatedFiles.Count > 0), highestPriority);
        }
        if (output != null)
        {
            output.SetDone(StatusType.Success, (m_outdatedFiles.Count > 0), highestPriority);
        }
    }

    /// <summary>
    /// Rebuilds m_outdatedFiles from scratch. A file is a candidate when the disk copy is missing,
    /// has another hash, or is older than the server copy; a trusted client then skips it if the
    /// bundle holds the server version or newer. Example: no disk entry, bundle version 3, server
    /// version 3 gives not outdated on a trusted build, but outdated on Live or Staging.
    /// </summary>
    private void FindOutdatedFiles()
    {
        m_outdatedFiles.Clear();
        foreach (var pair in m_serverManifest.FileInfos)
        {
            // Server files whose tags do not match this build are never downloaded, even if
            // missing on disk.
            if (!PatchConfig.Instance.MatchesTags(pair.Value.Tags))
            {
                continue;
            }

            string extendedFileName = pair.Key;
            FileVersionInfo serverInfo = pair.Value;

            FileVersionInfo clientInfo = null;
            FileVersionInfo diskInfo = null;
            // TryGetValue leaves the out value null when the key is missing, which both checks
            // below rely on.
            m_bundleManifest.FileInfos.TryGetValue(extendedFileName, out clientInfo);
            m_diskManifest.FileInfos.TryGetValue(extendedFileName, out diskInfo);

            bool fileOutdated = false;
            // A matching hash with a newer disk version also skips the file, so a disk copy ahead
            // of the server is kept.
            if (diskInfo == null || (diskInfo.Hash != serverInfo.Hash) || diskInfo.Version < serverInfo.Version)
            {
                if (clientInfo != null && CanTrustClient())
                {
                    // Only a strictly newer server version beats the bundle; equal versions count
                    // as up to date.
                    fileOutdated = (serverInfo.Version > clientInfo.Version);
                }
                else
                {
                    // Without a bundle copy, or on an untrusted build, any mismatch forces a
                    // download.
                    fileOutdated = true;
                }
            }

            if (fileOutdated)
            {
                PatchLog("File '" + extendedFileName + "' requires patching");
                m_outdatedFiles.Add(extendedFileName);
            }
        }
    }

    /// <summary>
    /// Uses the list from the last CheckForUpdates and the server manifest it stored, so a
    /// successful check must come first; otherwise both are empty and nothing is patched. Only
    /// files whose priority is at least priorityLevel are taken; with priorities 1, 3 and 5 and
    /// level 3, two files are patched. patchVersion becomes part of every download URL.
    /// </summary>
    public void BeginPatching(string patchVersion, int priorityLevel, PatchOutput output)
    {
        if (m_state != PatcherState.Idle)
        {
            Debug.LogError("Can only begin patching when idle");
            if (output != null)
            {
                output.SetDone(StatusType.Unknown);
            }
            return;
        }

        // Patching is entered before any coroutine starts, so further Check or Begin calls are
        // rejected until MainPatchRoutine sets Idle.
        m_state = PatcherState.Patching;
        
        Int64 totalBytes = 0;

        List<String> outdatedFiles = new List<string>();
        foreach (var outdatedFile in m_outdatedFiles)
        {
            FileVersionInfo info;
            // TotalBytes sums manifest sizes, so progress is measured against what the server
            // manifest claims, not against real download sizes.
            if (m_serverManifest.FileInfos.TryGetValue(outdatedFile, out info) && info.Priority >= priorityLevel)
            {
                outdatedFiles.Add(outdatedFile);
                totalBytes += info.FileSize;
            }
        }
        
        // A fresh working data object per run; coroutines from an earlier run keep a reference to
        // their own object and cannot affect this one.
        m_workingData = new PatchWorkingData();
        m_workingData.Active = true;
        m_workingData.PatchVersion = patchVersion;

        // May include data downloaded but not yet saved to disk
        m_bgDownloadItems = new List<DownloadItem>();
        m_bgDownloadItemMap = new Dictionary<DownloadItem, string>();

        foreach (string extendedFileName in outdatedFiles)
        {
            FileVersionInfo info = m_serverManifest.FileInfos[extendedFileName];

            DownloadItem dlItem = new DownloadItem();
            dlItem.ExtendedFileName = info.ExtendedFileName;
            dlItem.TempFilePath = createUniqueTempName(dlItem.ExtendedFileName);
            dlItem.URLRequest = null;
            
            m_bgDownloadItems.Add(dlItem);
            m_bgDownloadItemMap.Add(dlItem, extendedFileName);
        }
        
        // Filled by CheckBgDownloadedFiles, which must run before MainPatchRoutine reads the
        // queue.
        m_workingData.TodoServerFiles = new List<string>();
        m_workingData.TotalItems = outdatedFiles.Count;
        m_workingData.TotalBytes = totalBytes;

        // With doPatchRoutineAfter true, the check coroutine starts MainPatchRoutine when it
        // finishes, passing output on.
        StartCoroutine(CheckBgDownloadedFiles(true, output));
    }
    
    private IEnumerator MainPatchRoutine(PatchWorkingData workingData, PatchOutput output)
    {
        // Stays Success unless the run ends with fewer completed items than total, and is then
        // copied from the working data status.
        StatusType status = StatusType.Success;
        // With no queued files, no pipelines start and the run reports Success at once.
        if (workingData.TodoServerFiles.Count > 0)
        {
            // Patch all outdated files
            foreach (string extendedFileName in workingData.TodoServerFiles)
            {
                PatchLog("Will patch: " + extendedFileName);
            }

            // Starts SimultaneousDownloads downloader coroutines; each takes the next queued file,
            // so two files can download side by side.
            for (int downloaders = 0; downloaders < FilePatcher.SimultaneousDownloads; ++downloaders)
            {
                StartCoroutine(downloaderPipeline(workingData));
            }

            // One writer moves finished files into place in turn, so file replaces and manifest
            // writes never overlap.
            StartCoroutine(writerPipeline(workingData));

            // Polls five times a second until every item is written or a pipeline clears Active.
            while (workingData.Active && workingData.CompletedItems < workingData.TotalItems)
            {
                yield return new WaitForSeconds(0.2f);
            }

            // CompletedItems counts writes, so reaching TotalItems means every selected file is in
            // place and recorded in the disk manifest.
            if (workingData.CompletedItems != workingData.TotalItems)
            {
                Debug.LogError("Patch failed - " + workingData.ErrorMsg);
                status = workingData.Status;
            }
        }
        
        m_state = PatcherState.Idle;
        
        // Clears the shared reference only if it still points at this run's data.
        if (m_workingData == workingData)
        {
            m_workingData = null;
        }

        if (OnPatchComplete != null)
        {
            OnPatchComplete(status);
        }
        if (output != null)
        {
            output.SetDone(status);
        }
    }

    /// <summary>
    /// Builds "&lt;extendedFileName&gt;&lt;hash of UTC now&gt;x&lt;hash of
    /// realtime&gt;x&lt;counter&gt;.temp". The counter alone makes names unique within one session;
    /// the time parts keep them apart across sessions. Keeping the original path as prefix places
    /// the temp file in the target's folder, and the suffix lets CleanupDirectory find it.
    /// </summary>
    private string createUniqueTempName(string extendedFileName)
    {
        s_uniqueTempCount++;

        return extendedFileName + string.Empty
             + DateTime.UtcNow.GetHashCode() + "x"
             + Time.realtimeSinceStartup.GetHashCode() + "x"
             + s_uniqueTempCount
             + DiskTempExtension;
    }

    private IEnumerator downloaderPipeline(PatchWorkingData workingData)
    {
        // An empty header dictionary is passed to every request.
        Dictionary<string, string> noCacheHeaders = new Dictionary<string, string>();

        // Check that we may have downloading left to do, that the patch is still active
        // If there are any BG downloaded files that haven't been written to disk yet
        float startTime = Time.realtimeSinceStartup;

        // Keeps running while files are queued, or while background items are pending, since those
        // can move back into the queue on resume.
        while ((workingData.Active && workingData.TodoServerFiles.Count > 0) || (m_bgDownloadItems != null && m_bgDownloadItems.Count > 0))
        {
            // While background downloads are still being checked and no server files are queued, yield until more get added
            while (m_bgDownloadItems != null && m_bgDownloadItems.Count > 0 && workingData.TodoServerFiles.Count == 0)
            {
                // Parks here while a pause handoff is pending: the queue is empty but background
                // items remain until CheckBgDownloadedFiles runs.
                yield return null;
            }
            
            // If patching is no longer active, pipeline has ended
            if (!workingData.Active)
            {
                // Stops without touching queued items; another pipeline or the pause handler may
                // still own them.
                PatchLog("Aborting downloader");
                break;
            }
            
            if (workingData.TodoServerFiles.Count == 0)
            {
                continue;
            }

            // Remove file to patch from server list so that other pipelines are working simultaneously
            string todoServerFile = workingData.TodoServerFiles[workingData.TodoServerFiles.Count - 1];
            // Removing before any yield means no other downloader can take the same file.
            workingData.TodoServerFiles.RemoveAt(workingData.TodoServerFiles.Count - 1);
            FileVersionInfo info = m_serverManifest.FileInfos[todoServerFile];

            // Keep track of record for this download
            DownloadItem di = new DownloadItem();
            // A new item with a new temp name is made for the live download.
            di.ExtendedFileName = info.ExtendedFileName;
            di.TempFilePath = createUniqueTempName(di.ExtendedFileName);
            di.URLRequest = null;
            workingData.InProgressDownloads.Add(di);

            string contentURL = GameMaster.Instance.NetworkManager.GetURL("/patches/" + workingData.PatchVersion + "/" + info.ExtendedFileName);

            // This is the download loop, it should finish before doing disk IO
            int attempts = 0;
            // Set only when Active turns false during a download, so the outer loop exits too.
            bool shouldAbort = false;
            Int64 currentTotalBytes = 0;
            // Each failed try retries the same URL at once with a new request; there is no delay
            // between attempts.
            while (attempts < MaxDownloadAttempts)
            {
                attempts++;
                
                // Disposing the request at the end of each try releases it before the next try or
                // the next file.
                using (WWW urlRequest = new WWW(contentURL, null, noCacheHeaders))
                {
                    // Do the actual download
                    di.URLRequest = urlRequest;

                    PatchLog("Downloading " + di.ExtendedFileName + " from " + di.URLRequest.url);
                    // While the request runs, progress is estimated from the manifest size.
                    // Example: 300 bytes done before this file, a 200-byte file half done and
                    // TotalBytes 1000 give 300 + 100 = 400 and progress 0.4.
                    while (!urlRequest.isDone)
                    {
                        currentTotalBytes = workingData.CompletedBytes + (long)(info.FileSize * urlRequest.progress);
                        m_progress = (float)(currentTotalBytes / (double)workingData.TotalBytes);
                        yield return null;
                    }

                    // After completion the real byte count replaces the estimate.
                    currentTotalBytes = workingData.CompletedBytes + urlRequest.bytesDownloaded;
                    m_progress = (float)(currentTotalBytes / (double)workingData.TotalBytes);

                    if (currentTotalBytes > workingData.TotalBytes)
                    {
                        Debug.LogWarning("warning: downloaded more bytes than are in total available, check manifest for wrong size");
                    }

                    // The lower clamp keeps the next division finite.
                    m_progress = Mathf.Clamp(m_progress, 0.0001f, 1.0f);
                    float timeSinceStart = Time.realtimeSinceStartup - startTime;
                    // Remaining = elapsed / progress - elapsed; with 10 s elapsed at progress 0.4,
                    // that is 25 - 10 = 15 s. startTime is per downloader, so each pipeline
                    // measures from its own start.
                    m_timeRemaining = (timeSinceStart / m_progress) - timeSinceStart;

                    Debug.Log("timeSinceStart: " + timeSinceStart  + ", m_progress: " + m_progress + ", timeRemaining: " + m_timeRemaining);

                    PatchLog("Download finished - " + di.ExtendedFileName);
                    
                    // Check that the patch was not aborted during the download
                    if (!workingData.Active)
                    {
                        // Anything already received is dropped; the item stays in
                        // InProgressDownloads.
                        PatchLog("Aborting downloader");
                        shouldAbort = true;
                        break;
                    }

                    // Check for errors in the download.
                    if (string.IsNullOrEmpty(di.URLRequest.error))
                    {
                        // On success store the data and queue the file for writing to disk.
                        if (info.Secure)
                        {
                            // Always recalculate hash for "secure" files because we need to trust client to put down unmodified files :(
                            di.Hash = (int)(DamienG.Security.Cryptography.Crc32.Compute(di.URLRequest.bytes));
                        }
                        else
                        {
                            // Non-secure files take the server hash as theirs, so the hash check
                            // below can only fail for secure files.
                            di.Hash = info.Hash;
                        }
                        
                        // CompletedBytes grows by the real size, so a wrong manifest size can push
                        // progress past 1 before the clamp.
                        di.FileSize = (long)(di.URLRequest.bytes.Length);
                        workingData.CompletedBytes += di.FileSize;

                        PatchLog("'" + di.ExtendedFileName + "' hash=" + di.Hash);

                        // Save the download to our temp file
                        string tempFilePath = Path.Combine(LocalContentPath, di.TempFilePath);
                        // Stays null when creating the folder or starting the write throws, which
                        // skips the wait below.
                        AsyncFileWrite afw = null;
                        try
                        {
                            // make sure directory exists
                            FileInfo tempInfo = new FileInfo(tempFilePath);
                            DirectoryInfo tempDirInfo = tempInfo.Directory;
                            // Extended names can include folders that do not exist yet in the
                            // cache folder.
                            tempDirInfo.Create(); // will do nothing if dir exists

                            // Do this async so user can still download even into low memory situations
                            afw = new AsyncFileWrite();
                            // The completion callback is empty; the result is read by polling
                            // Update and GetError below.
                            afw.WriteFile(tempFilePath, di.URLRequest.bytes, delegate (bool success) {});
                        }
                        catch (IOException e)
                        {
                            workingData.Active = false;
                            workingData.ErrorMsg = "Download save to file failed - " + e;
                            workingData.Status = StatusType.DiskIOError;
                        }

                        // Update returns true once the write has finished; the coroutine yields a
                        // frame per poll.
                        if (afw != null)
                        {
                            while (!afw.Update())
                            {
                                yield return null;
                            }

                            // A write error clears Active, yet the item is still handed to
                            // FinishedDownloads below; the writer loop checks Active before taking
                            // it.
                            if (afw.GetError() != null)
                            {
                                workingData.Active = false;
                                workingData.ErrorMsg = "Download save to file failed - " + afw.GetError();
                                workingData.Status = StatusType.DiskIOError;
                            }
                        }

                        // The item moves to the writer's list even when the hash check below
                        // fails.
                        workingData.InProgressDownloads.Remove(di);
                        workingData.FinishedDownloads.Add(di);

                        int dlHash = di.Hash;
                        // Example: a secure file whose bytes give CRC 123 while the server lists
                        // 456 ends the patch with MalformedData.
                        if (dlHash != info.Hash)
                        {
                            workingData.Active = false;
                            workingData.ErrorMsg = "Downloaded file " + di.ExtendedFileName + " has different hash - got " + dlHash + " but server said it should be " + info.Hash;
                            workingData.Status = StatusType.MalformedData;
                        }
                       
                        // Leaves the retry loop after the first successful download, whatever the
                        // later checks found.
                        break;
                    }
                    else
                    {
                        // in failure situations, check if we should try again
                        
                        if (attempts >= MaxDownloadAttempts)
                        {
                            // Only the last failed try ends the patch; earlier failures fall
                            // through to another attempt.
                            workingData.Active = false;
                            workingData.ErrorMsg = "Download failed for URL " + di.URLRequest.url + " - " + di.URLRequest.error;
                            workingData.Status = StatusType.ConnectionFailed;
                            break;
                        }
                    }
                }
            }

            // Drops the reference to the disposed request.
            if (di.URLRequest != null)
            {
                di.URLRequest = null;
            }

            if (shouldAbort)
            {
                break;
            }
        }

        PatchLog("Downloader ended");

        yield break;
    }

    /// <summary>
    /// Takes finished downloads from the end of the list and moves each temp file to its final
    /// name, keeping a .backup of any existing file while the replace happens. It then records the
    /// new hash and version in the disk manifest and saves it. Any IO failure clears Active and
    /// stops the patch.
    /// </summary>
    private IEnumerator writerPipeline(PatchWorkingData workingData)
    {
        // Keep writing/copying until we are done with all the files
        while (workingData.Active && workingData.CompletedItems < workingData.TotalItems)
        {
            // Wait until we have downloaded files
            while (workingData.Active && workingData.FinishedDownloads.Count <= 0)
            {
                // Waits a frame at a time until a download arrives or the run is aborted.
                yield return null;
            }

            // If patching is no longer active, stop
            if (!workingData.Active)
            {
                PatchLog("Aborting writer");
                break;
            }

            // After downloading we rename the temp downloaded file to its proper name, first backing up any existing file (first download it doesn't already exist)
            int index = workingData.FinishedDownloads.Count - 1; // go backwards
            // Logs how many finished items are waiting.
            Debug.Log("writerPipeline finisheddownloads: " + workingData.FinishedDownloads.Count);
            DownloadItem dlItem = workingData.FinishedDownloads[index];
            workingData.FinishedDownloads.RemoveAt(index);

            PatchLog("Writing '" + dlItem.ExtendedFileName + "' to disk");

            // Immediately move downloaded file update into place
            string properPath = Path.Combine(LocalContentPath, dlItem.ExtendedFileName);
            string dlPath = Path.Combine(LocalContentPath, dlItem.TempFilePath);
            // The backup name is fixed per file, unlike temp names, so CleanupDirectory can map it
            // back to the original by removing the extension.
            string backupPath = Path.Combine(LocalContentPath, dlItem.ExtendedFileName + DiskBackupExtension);

            // Clears any backup left by an earlier interrupted run before it is used again.
            FileInfo backupFileInfo = new FileInfo(backupPath);
            if (backupFileInfo.Exists)
            {
                try
                {
                    File.Delete(backupPath);
                }
                catch (IOException e)
                {
                    Debug.Log("pre-delete backup file " + backupPath + " failed, oh well - " + e);
                }
            }

            // The existence test picks between File.Replace, which needs a file to replace, and a
            // plain move for a file new on disk.
            FileInfo mainFileInfo = new FileInfo(properPath);
            try
            {
                DirectoryInfo properDirInfo = mainFileInfo.Directory;
                properDirInfo.Create(); // will do nothing if dir exists

                if (mainFileInfo.Exists)
                {
                    // File.Replace moves the downloaded file to the proper path and the old file
                    // to backupPath in one call.
                    File.Replace(dlPath, properPath, backupPath);
                }
                else
                {
                    // New file on disk, so there is nothing to back up.
                    File.Move(dlPath, properPath);
                }
            }
            catch (IOException e)
            {
                // The downloaded temp file is left in place; CleanupDirectory deletes it on the
                // next start.
                workingData.Active = false;
                workingData.ErrorMsg = "Failed to replace file " + properPath + " with downloaded file " + dlPath + " - " + e;
                workingData.Status = StatusType.DiskIOError;
                break;
            }

            try
            {
                // Reached only after a successful move.
                File.Delete(backupPath);
            }
            catch (IOException e)
            {
                Debug.Log("Delete backup file " + backupPath + " failed, oh well - " + e);
            }

            // Save data to disk manifest
            FileVersionInfo serverInfo = m_serverManifest.FileInfos[dlItem.ExtendedFileName];
            // A new entry holding the hash from the download step and the server version.
            FileVersionInfo diskInfo = new FileVersionInfo();
            diskInfo.ExtendedFileName = serverInfo.ExtendedFileName;
            diskInfo.Hash = dlItem.Hash;
            diskInfo.Version = serverInfo.Version;
            // Adds or overwrites the entry for this file in memory; the file on disk follows on
            // the next line.
            m_diskManifest.FileInfos[diskInfo.ExtendedFileName] = diskInfo;

            try
            {
                // Saved after each file, so an interrupted patch still leaves a manifest that
                // describes what is really on disk.
                File.WriteAllText(Path.Combine(LocalContentPath, DiskManifestFile), m_diskManifest.ExportToJson());
            }
            catch (IOException e)
            {
                workingData.Active = false;
                workingData.ErrorMsg = "Failed to save manifest - " + e;
                workingData.Status = StatusType.DiskIOError;
                break;
            }
            
            // Marks the final file with PlatformBackups.MarkFileAsNoBackup, as done for the disk
            // manifest.
            PlatformBackups.MarkFileAsNoBackup(properPath);

            // Counted only after the file and the manifest are both saved; MainPatchRoutine
            // compares this with TotalItems.
            workingData.CompletedItems++;
        }

        PatchLog("Writer ended");

        yield break;
    }

    ////////////////////////////////////////////////////////////////////////////////////

    public float GetProgress()
    {
        // Progress of the current or last patch run from 0 to 1; CheckForUpdates resets it to 0.
        return m_progress;
    }

    public float GetTimeRemaining()
    {
        // Returns -1 until a download in a run has finished.
        return m_timeRemaining;
    }

    ////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Given an input file, attempts to locate the resource within the bundles or on disk.
    /// Returns true if we found the file, false otherwise. If the function returns true,
    /// either assetPath will be a path within the bundle or filePath a path on disk.
    /// </summary>
    /// <param name="extendedFileName">Input extended file name for an asset (i.e. includes extension)</param>
    /// <param name="assetPath">Path of the asset within the bundle, or null</param>
    /// <param name="filePath">Path of the file on disk, or null</param>
    /// <returns>true if this file was found, false otherwise</returns>
    private bool locateDataHelper(string extendedFileName, out string assetPath, out string filePath)
    {
        // The three lookups leave each info null when the file is not listed in that manifest.
        FileVersionInfo bundleInfo = null;
        FileVersionInfo tempBundleInfo = null;
        FileVersionInfo fileInfo = null;
        m_bundleManifest.FileInfos.TryGetValue(extendedFileName, out bundleInfo);
        m_tempBundleManifest.FileInfos.TryGetValue(extendedFileName, out tempBundleInfo);
        m_diskManifest.FileInfos.TryGetValue(extendedFileName, out fileInfo);

        assetPath = null;
        filePath = null;

        // The temp bundle wins only with a strictly higher version or when the main bundle lacks
        // the file; at equal versions the main bundle is used.
        FileVersionInfo bestBundleInfo = bundleInfo;
        if (tempBundleInfo != null)
        {
            if (bundleInfo == null || tempBundleInfo.Version > bundleInfo.Version)
            {
                bestBundleInfo = tempBundleInfo;
            }
        }

        // Example: a disk entry marked secure on a Live build keeps the disk copy even when the
        // bundle holds version 9 and the disk version 2.
        bool secureFile = (fileInfo != null) && fileInfo.Secure;
        bool trustClient = CanTrustClient();

        // Disk is the default; the bundle replaces it only with a strictly newer version, so at
        // equal versions the disk copy is loaded.
        FileVersionInfo chosenInfo = fileInfo;
        if ((!secureFile || trustClient) && bestBundleInfo != null)
        {
            if (fileInfo == null || bestBundleInfo.Version > fileInfo.Version)
            {
                chosenInfo = bestBundleInfo;
            }
        }

        // Null means no manifest lists the file, so neither out path is set.
        if (chosenInfo == null)
        {
            Debug.LogError("File '" + extendedFileName + "' not listed anywhere");
            return false;
        }
        else if (chosenInfo == bundleInfo || chosenInfo == tempBundleInfo)
        {
            string fileWithoutExtension = extendedFileName;
            // Resources.Load paths omit the extension, so it is cut at the last dot:
            // "ui/icons.png" becomes "ui/icons". A dot at index 0 is not treated as an extension,
            // so ".cfg" stays ".cfg".
            int extensionIndex = extendedFileName.LastIndexOf(".");
            if (extensionIndex > 0)
            {
                fileWithoutExtension = extendedFileName.Substring(0, extensionIndex);
            }
            
            assetPath = fileWithoutExtension;
            // The temp bundle lives under its own Resources subfolder, so its path gets that
            // prefix.
            if (chosenInfo == tempBundleInfo)
            {
                assetPath = TempLocalBundleFolderName + "/" + fileWithoutExtension;
            }
            PatchLog("Located '" + extendedFileName + "' at assetPath='" + assetPath + "' using bundled version " + chosenInfo.Version + " hash " + chosenInfo.Hash);
            return true;
        }
        else if (chosenInfo == fileInfo)
        {
            // Joined with "/" rather than Path.Combine.
            filePath = LocalContentPath + "/" + extendedFileName;
            PatchLog("Located '" + extendedFileName + "' at filePath='" + filePath + "' using disk version " + chosenInfo.Version + " hash " + chosenInfo.Hash);
            return true;
        }
        else
        {
            Debug.LogError("Super logic fail how is this possible");
            return false;
        }
    }

    /// <summary>
    /// Asks locateDataHelper for exactly one location and reads text from either a Resources
    /// TextAsset or a file in the cache folder. Any lookup, load or IO failure logs and returns
    /// null.
    /// </summary>
    public string LoadStringFromFile(string extendedFileName) // returns null on failure
    {
        // Check our location comparison table to load up initial file
        string assetPath;
        string filePath;
        if (locateDataHelper(extendedFileName, out assetPath, out filePath))
        {
            // locateDataHelper sets only one of the two paths, so this order never has to pick
            // between them.
            if (!string.IsNullOrEmpty(assetPath))
            {
                TextAsset textAsset = Resources.Load<TextAsset>(assetPath);
                if (textAsset != null)
                {
                    return textAsset.text;
                }
                else
                {
                    Debug.LogError("Could not load asset " + assetPath + " from bundle");
                }
            }
            else if (!string.IsNullOrEmpty(filePath))
            {
                // Only IOException is caught here; other exceptions from ReadAllText pass to the
                // caller.
                try
                {
                    string text = File.ReadAllText(filePath);
                    return text;
                }
                catch (IOException e)
                {
                    Debug.LogError("Failed to read file " + filePath + " - " + e);
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same lookup as LoadStringFromFile, but returns a Texture2D: a Resources texture, or one
    /// decoded from PNG or JPG bytes in the cache folder. Returns null on any failure.
    /// </summary>
    public Texture2D LoadTextureFromFile(string extendedFileName) // returns null on failure
    {
        // Check our location comparison table to load up initial file
        string assetPath;
        string filePath;
        if (locateDataHelper(extendedFileName, out assetPath, out filePath))
        {
            if (!string.IsNullOrEmpty(assetPath))
            {
                Texture2D tex = Resources.Load<Texture2D>(assetPath);
                if (tex != null)
                {
                    return tex;
                }
                else
                {
                    Debug.LogError("Could not load asset " + assetPath + " from bundle");
                }
            }
            else if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(filePath);

                    // LoadImage resizes the texture to the decoded image, so the 4x4 size only
                    // holds until then.
                    Texture2D tex = new Texture2D(4, 4);
                    if (tex.LoadImage(bytes))
                    {
                        return tex;
                    }
                    else
                    {
                        Debug.LogError("Failed decode texture file " + filePath);
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError("Failed to read file " + filePath + " - " + e);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a disk path only; when the file resolves to bundled Resources content, a warning is
    /// logged and an empty string is returned, not null.
    /// </summary>
    public string FindAssetBundlePath(string extendedFileName)
    {
        // Check our location comparison table to load up initial file
        string assetPath;
        string filePath;
        if (locateDataHelper(extendedFileName, out assetPath, out filePath))
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }
            else
            {
                Debug.LogWarning("Found assetbundle at " + assetPath + " but only supported when on disk");
            }
        }
        // Also returned when the file is not listed in any manifest.
        return string.Empty;
    }

///////////////////////////////////////////////////////////////////////////////////////

    private void OnApplicationPause(bool pauseStatus)
    {
        // Nothing is handed off unless a patch run is set up and still active.
        if (m_workingData == null || !m_workingData.Active)
        {
            return;
        }
        
        // On pause, every queued file gets a new background item with a unique temp name and is
        // passed to the background downloader as a URL and temp-file pair, and the queue is
        // emptied. Downloads already in progress are left alone.
        if (pauseStatus)
        {
            // cancel and migrate to background download
            List<String> tempFileList = new List<string>();
            // urlList and tempFileList stay index-aligned: entry i of each describes the same
            // file.
            List<string> urlList = new List<string>();
            // Iterates the queue here and clears it after the loop, so the list is not changed
            // during the loop.
            foreach (string currFile in m_workingData.TodoServerFiles)
            {
                FileVersionInfo info = m_serverManifest.FileInfos[currFile];
                
                DownloadItem dlItem = new DownloadItem();
                dlItem.ExtendedFileName = info.ExtendedFileName;
                dlItem.TempFilePath = createUniqueTempName(dlItem.ExtendedFileName);
                dlItem.URLRequest = null;

                // Same URL form as the downloaders build, so background and foreground downloads
                // fetch the same content.
                string url = GameMaster.Instance.NetworkManager.GetURL("/patches/" + m_workingData.PatchVersion + "/" + info.ExtendedFileName);
                
                urlList.Add(url);
                tempFileList.Add(dlItem.TempFilePath);
                m_bgDownloadItems.Add(dlItem);
                m_bgDownloadItemMap.Add(dlItem, currFile);
            }
            
            // Empty queue plus pending background items makes the running downloaders wait instead
            // of exiting.
            m_workingData.TodoServerFiles.Clear();

            // The temp names are relative, with LocalContentPath as the base folder.
            BackgroundDownloader.BeginBackgroundDownload(urlList.ToArray(), tempFileList.ToArray(), LocalContentPath);
        }
        else
        {
            // migrate back from background download and continue the download

            BackgroundDownloader.StopBackgroundDownload();

            // On resume, the temp files the background download produced are checked; downloaders
            // are not restarted, since the existing ones are still waiting for the queue.
            StartCoroutine(CheckBgDownloadedFiles(false, null));
        }
    }

    private IEnumerator CheckBgDownloadedFiles(bool doPatchRoutineAfter, PatchOutput output)
    {
        // Iterates a copy because items are removed from the list inside the loop.
        foreach (DownloadItem di in new List<DownloadItem>(m_bgDownloadItems))
        {
            // Items already handled by another run of this coroutine are no longer in the map and
            // are skipped.
            if (!m_bgDownloadItemMap.ContainsKey(di))
            {
                continue;
            }
            // Each background item's temp file is checked: one that exists and passes the hash and
            // size checks goes to FinishedDownloads; any other is queued again for a normal
            // download.
            string currFile = di.TempFilePath;
            string fullPath = Path.Combine(LocalContentPath, currFile);
            
            FileInfo fi = new FileInfo(fullPath);
            // Stays true unless the temp file passes both checks.
            bool reAdd = true;
            if (fi.Exists)
            {
                bool yieldAfter = false;
                // The map gives the server key, which is the same as the extended name used for
                // the temp file.
                FileVersionInfo info = m_serverManifest.FileInfos[m_bgDownloadItemMap[di]];
                if (info.Secure)
                {
                    // Always recalculate hash for "secure" files because we need to trust client to put down unmodified files :(
                    byte[] fileData = File.ReadAllBytes(fullPath);
                    // Reading and hashing a whole file can take a while, so a frame is yielded
                    // after it.
                    di.Hash = (int)(DamienG.Security.Cryptography.Crc32.Compute(fileData));
                    yieldAfter = true; // may have taken a while to hash
                }
                else
                {
                    di.Hash = info.Hash;
                }
                
                // Non-secure files copied the server hash above, so for them only the size can
                // fail. Example: a temp file of 900 bytes where the manifest says 1000 is deleted
                // and the file is queued again.
                int dlHash = di.Hash;
                if (dlHash != info.Hash || fi.Length != info.FileSize)
                {
                    Debug.Log("files didn't match, delete");
                    fi.Delete();
                }
                else
                {
                    di.FileSize = (long)(fi.Length);
                    // Adds the real size to CompletedBytes.
                    m_workingData.CompletedBytes += di.FileSize;
                    Int64 totalBytes = m_workingData.TotalBytes;
                    // A TotalBytes of 0, from a manifest listing zero sizes, is treated as 1 here
                    // to keep the division finite.
                    if (totalBytes == 0)
                    {
                        totalBytes = 1; // avoid div zero
                    }
                    // Progress covers files found complete so far.
                    m_progress = (float)(m_workingData.CompletedBytes / (double)totalBytes);
                    reAdd = false;
                    m_workingData.FinishedDownloads.Add(di);
                }

                // Yields after any secure-file hash, whether or not that file passed.
                if (yieldAfter) yield return null;
            }

            // A missing temp file, as after a fresh BeginPatching or an unfinished background
            // download, also leads here.
            if (reAdd)
            {
                // either the file didn't exist, or failed the check, so re-add as active download
                m_workingData.TodoServerFiles.Add(m_bgDownloadItemMap[di]);
            }
            // Removed from both structures in every case, so each item is checked once; when the
            // list is empty, waiting downloaders go on with the queue.
            m_bgDownloadItems.Remove(di);
            m_bgDownloadItemMap.Remove(di);
        }

        if (doPatchRoutineAfter)
        {
            StartCoroutine(MainPatchRoutine(m_workingData, output));
        }
    }

    private void PatchLog(string message)
    {
    }
}
