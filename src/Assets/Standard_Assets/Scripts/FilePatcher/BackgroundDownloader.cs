using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Keeps patch downloads going while the game is paused: each URL is saved to its temp file under the content
/// folder as soon as it arrives. Stopping drops the downloads still in flight.
/// </summary>
public static class BackgroundDownloader
{
    private const int PollMilliseconds = 10;

    /// <summary>
    /// Bumped by each begin and stop; a download stops once the value no longer matches the one it
    /// started with.
    /// </summary>
    private static int s_generation = 0;

    public static void BeginBackgroundDownload(string[] urls, string[] tempFiles, string localContentPath)
    {
        // Starting a batch also cancels any batch still running.
        int generation = Interlocked.Increment(ref s_generation);
        // Entries beyond the shorter of the two arrays are ignored.
        for (int i = 0; i < urls.Length && i < tempFiles.Length; ++i)
        {
            string url = urls[i];
            string filePath = Path.Combine(localContentPath, tempFiles[i]);
            Task.Run(() => download(generation, url, filePath));
        }
    }

    public static void StopBackgroundDownload()
    {
        Interlocked.Increment(ref s_generation);
    }

    private static void download(int generation, string url, string filePath)
    {
        using (WebClient client = new WebClient())
        {
            Task<byte[]> request = client.DownloadDataTaskAsync(url);
            // Checked every 10 ms while the request runs.
            while (!request.IsCompleted)
            {
                if (generation != s_generation)
                {
                    client.CancelAsync();
                    return;
                }
                Thread.Sleep(PollMilliseconds);
            }

            // Nothing is written if the batch was cancelled after the data arrived or the request
            // failed.
            if (generation != s_generation || request.Status != TaskStatus.RanToCompletion)
            {
                return;
            }

            try
            {
                // Creates the target folder if it is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytes(filePath, request.Result);
            }
            catch (IOException e)
            {
                Debug.LogError("Background download of " + url + " could not be saved - " + e);
            }
        }
    }
}
