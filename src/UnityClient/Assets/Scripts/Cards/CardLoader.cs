/*
 * Loads card art textures out of asset bundles on disk and shares them among callers through
 * reference counts. A request goes through RequestArt into RequestCardImage, which reuses an
 * existing image or bundle entry when one is in the maps. Otherwise it starts bgLoadBundle, which
 * reads the file without blocking and hands the bytes to BgLoadBundle, which then starts
 * bgLoadImage for every queued image of that bundle. The maps hold every known entry, whether
 * loaded or failed, while the queues hold only entries still loading. After each wait the
 * coroutines check the queues and drop their result when cleanup has taken the entry out. Results
 * reach callers both through the delegate and through CardOutput objects they can poll, and
 * nothing is freed until CleanupUnusedImages or CleanupAll runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class CardLoader : MonoBehaviour
{
    /// <summary>
    /// Handle that a caller polls: Done turns true once the load finishes, and Texture stays null
    /// when the load failed.
    /// </summary>
    public class CardOutput
    {
        private bool m_done = false;
        
        private Texture2D m_texture = null;
        
        public bool Done
        {
            set { m_done = value; }
            get { return m_done; }
        }
        
        public Texture2D Texture
        {
            set { m_texture = value; }
            get { return m_texture; }
        }

        /// <summary>
        /// Called on success and failure alike; Done set with a null texture marks a failed load.
        /// </summary>
        public void SetDone(Texture2D texture)
        {
            m_done = true;
            m_texture = texture;
        }
    }

    /// <summary>
    /// One entry per bundle file name. RefCount counts the image entries linked to this bundle, and
    /// Bundle stays null while the file is loading or after the load failed.
    /// </summary>
    private class BundleRequest
    {
        private string m_bundleName = string.Empty;
        private int m_refCount = 0;
        private AssetBundle m_bundle = null;

        public string BundleName
        {
            set { m_bundleName = value; }
            get { return m_bundleName; }
        }

        public int RefCount
        {
            set { m_refCount = value; }
            get { return m_refCount; }
        }

        public AssetBundle Bundle
        {
            set { m_bundle = value; }
            get { return m_bundle; }
        }
    }

    /// <summary>
    /// One entry per image name. RefCount counts strong requests minus UnrequestArt calls, so it
    /// can drop below zero. Outputs collects every CardOutput handed in for this name, including
    /// outputs added after the load finished.
    /// </summary>
    private class ImageRequest
    {
        private string m_imageName = string.Empty;
        private int m_refCount = 0;
        private BundleRequest m_bundleRequest = null;
        private Texture2D m_texture = null;
        private List<CardOutput> m_outputs = new List<CardOutput>();

        public string ImageName
        {
            set { m_imageName = value; }
            get { return m_imageName; }
        }

        public int RefCount
        {
            set { m_refCount = value; }
            get { return m_refCount; }
        }

        public BundleRequest BundleRequest
        {
            set { m_bundleRequest = value; }
            get { return m_bundleRequest; }
        }

        public Texture2D Texture
        {
            set { m_texture = value; }
            get { return m_texture; }
        }

        public List<CardOutput> Outputs
        {
            get { return m_outputs; }
        }
    }

    /// <summary>
    /// Carries one bundle load from bgLoadBundle into BgLoadBundle; bytes stays null when the file
    /// was not found.
    /// </summary>
    private class ReadFileObject
    {
        public string path;
        public byte[] bytes;
        public BundleRequest bundleRequest;
        public CardDelegate callback;
    }

    public delegate void CardDelegate(string cardName, Texture2D texture);

    /// <summary>
    /// The current value is read once per request and passed down with it, so a handler subscribed
    /// after a request starts is not called for that load.
    /// </summary>
    public event CardDelegate OnArtLoaded;

    private const int CLEAR_AFTER_IMAGES_LOADED = 10;

    /// <summary>
    /// Entries stay here after they load or fail until cleanup removes them, so a later request for
    /// a failed name finds an entry with no texture or no bundle.
    /// </summary>
    private Dictionary<string, BundleRequest> m_bundleMap;
    private Dictionary<string, ImageRequest> m_imageMap;
    
    /// <summary>
    /// Entries whose load is still in progress. When a coroutine finishes and cannot remove its
    /// entry from here, cleanup has already dropped that entry, and the coroutine discards its
    /// result.
    /// </summary>
    private List<BundleRequest> m_bundleQueue;
    private List<ImageRequest> m_imageQueue;

    /// <summary>
    /// Digits stripped from the end of the card name, so numbered cards such as dragon12 and
    /// dragon3 share the group of dragon.
    /// </summary>
    private static char[] trimChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

    private void Awake()
    {
        m_bundleMap = new Dictionary<string, BundleRequest>();
        m_imageMap = new Dictionary<string, ImageRequest>();

        m_bundleQueue = new List<BundleRequest>();
        m_imageQueue = new List<ImageRequest>();
    }

    /// <summary>
    /// Returns null both for unknown names and for entries that are still loading or that failed.
    /// </summary>
    public Texture2D GetArtTexture(string artName)
    {
        ImageRequest request = null;
        if (m_imageMap.TryGetValue(artName, out request))
        {
            return request.Texture;
        }

        return null;
    }
    
    public AssetBundle GetAssetBundle(string bundleName)
    {
        BundleRequest request = null;
        if (m_bundleMap.TryGetValue(bundleName, out request))
        {
            return request.Bundle;
        }

        return null;
    }
    
    /// <summary>
    /// Loads the bundle synchronously and registers it with a count of zero and outside the queue.
    /// The next CleanupUnusedImages therefore unloads it unless image requests have linked to it in
    /// the meantime.
    /// </summary>
    public AssetBundle DebugRequestAssetBundle(string bundleName)
    {
        AssetBundle bundle = GetAssetBundle(bundleName);
        if (bundle == null)
        {
            BundleRequest request = new BundleRequest();
            request.BundleName = bundleName;
            request.RefCount = 0;

            string name = PatchConfig.Instance.PlatformCode + "/" + PatchConfig.Instance.ResolutionCode + "/" + bundleName;
            string path = GameMaster.Instance.FilePatcher.FindAssetBundlePath(name);

            byte[] bytes = File.ReadAllBytes(path);
            bundle = AssetBundle.CreateFromMemoryImmediate(bytes);

            request.Bundle = bundle;

            m_bundleMap.Add(bundleName, request);
        }

        return bundle;
    }

    /// <summary>
    /// Builds the same platform and resolution path that a prefix request would load. For example,
    /// file dragon12_fire_b.png with prefix cards_ checks for cards_dragon_fire.unity3d.
    /// </summary>
    public bool HasAssetBundle(string fileName, string prefix)
    {
        string bundleName = GroupNameFromFileName(fileName, prefix) + ".unity3d";
        string name = PatchConfig.Instance.PlatformCode + "/" + PatchConfig.Instance.ResolutionCode + "/" + bundleName;
        string path = GameMaster.Instance.FilePatcher.FindAssetBundlePath(name);

        if ( string.IsNullOrEmpty(path) )
        {
            return false;
        }

        return File.Exists(path);
    }

    public void RequestArt(string artName, CardOutput output, string bundleName, bool isPrefix)
    {
        RequestArt(artName, false, output, bundleName, isPrefix);
    }

    /// <summary>
    /// With isPrefix set, bundleName is used as a prefix and the real bundle name is derived from
    /// artName. A weak request adds the output without raising the count, so a weak request on its
    /// own does not keep the image through the next cleanup.
    /// </summary>
    public void RequestArt(string artName, bool weak, CardOutput output, string bundleName, bool isPrefix)
    {
        if( isPrefix )
        {
            bundleName = GroupNameFromFileName( artName, bundleName ) + ".unity3d";
        }
        
        RequestCardImage(artName, bundleName, weak, this.OnArtLoaded, output );
    }

    /// <summary>
    /// Only lowers the count. The texture stays in the map until the next cleanup finds a count of
    /// zero or less, and unknown names are ignored.
    /// </summary>
    public void UnrequestArt(string artName, CardOutput output)
    {
        ImageRequest request = null;
        if (m_imageMap.TryGetValue(artName, out request))
        {
            request.RefCount--;
        }
    }
    
    /// <summary>
    /// Zeroing every image count makes the following pass drop all images, and with them every
    /// bundle whose count falls to zero.
    /// </summary>
    public void CleanupAll()
    {
        foreach (KeyValuePair<string, ImageRequest> kvp in m_imageMap)
        {
            ImageRequest request = kvp.Value;
            request.RefCount = 0;
        }
        CleanupUnusedImages();
    }

    public void CleanupUnusedImages()
    {
        // Works in two passes: images first, because removing each one lowers its bundle's count,
        // then bundles at zero or less. Entries are collected first because a Dictionary cannot be
        // changed while it is enumerated.
        List<ImageRequest> imageRequestsToRemove = new List<ImageRequest>();
        foreach (KeyValuePair<string, ImageRequest> kvp in m_imageMap)
        {
            ImageRequest request = kvp.Value;
            if (request.RefCount <= 0)
            {
                imageRequestsToRemove.Add(request);
            }
        }
        
        foreach (ImageRequest request in imageRequestsToRemove)
        {
            // Every image entry is linked to a bundle when RequestCardImage creates it, so
            // BundleRequest is set here.
            request.BundleRequest.RefCount--;
            m_imageMap.Remove(request.ImageName);
            m_imageQueue.Remove(request);
        }
        
        List<BundleRequest> bundleRequestsToRemove = new List<BundleRequest>();
        foreach (KeyValuePair<string, BundleRequest> kvp in m_bundleMap)
        {
            BundleRequest request = kvp.Value;
            if (request.RefCount <= 0)
            {
                bundleRequestsToRemove.Add(request);
            }
        }
        
        foreach (BundleRequest request in bundleRequestsToRemove)
        {
            if (request.Bundle != null)
            {
                // Unload(true) also destroys the objects loaded from the bundle, so textures
                // already handed to callers go with it.
                request.Bundle.Unload(true);
                request.Bundle = null;
            }
            m_bundleMap.Remove(request.BundleName);
            m_bundleQueue.Remove(request);
        }
    }
    
    /// <summary>
    /// Deduplicates by image name first and then by bundle name, so each image and each bundle is
    /// loaded at most once while its entry stays in the maps.
    /// </summary>
    private void RequestCardImage(string imageName, string bundleName, bool weak, CardDelegate callback, CardOutput output)
    {
        ImageRequest imageRequest = null;
        if (m_imageMap.TryGetValue(imageName, out imageRequest))
        {
            if (!weak)
            {
                imageRequest.RefCount++;
            }

            if (output != null)
            {
                imageRequest.Outputs.Add(output);
            }

            if (imageRequest.Texture != null)
            {
                if (callback != null)
                {
                    callback(imageName, imageRequest.Texture);
                }

                if (output != null)
                {
                    output.SetDone(imageRequest.Texture);
                }
            }
            else
            {
                // Still loading: the output is already in Outputs and will be set when the load
                // completes, but this call's callback is not kept. The callback of an earlier
                // request is used instead.
                if (m_imageQueue.Contains(imageRequest))
                {
                    return;
                }

                // Known, not loading and without a texture means the earlier load failed, so the
                // failure is reported right away.
                if (callback != null)
                {
                    callback(imageName, null);
                }

                if (output != null)
                {
                    output.SetDone(null);
                }
            }
         
            return;
        }
        
        imageRequest = new ImageRequest();
        imageRequest.ImageName = imageName;
        imageRequest.RefCount = weak ? 0 : 1;
        if (output != null)
        {
            imageRequest.Outputs.Add(output);
        }

        m_imageMap.Add(imageName, imageRequest);
        m_imageQueue.Add(imageRequest);
       
        BundleRequest bundleRequest = null;
        if (m_bundleMap.TryGetValue(bundleName, out bundleRequest))
        {
            imageRequest.BundleRequest = bundleRequest;
            bundleRequest.RefCount++;
            
            if (bundleRequest.Bundle != null)
            {
                StartCoroutine(bgLoadImage(imageRequest, callback));
            }
            else
            {
                // The bundle is still loading, and BgLoadBundle starts this image when it scans
                // the image queue.
                if (m_bundleQueue.Contains(bundleRequest))
                {
                    return;
                }

                // Request failed somehow
                m_imageQueue.Remove(imageRequest);
                // The image stays in the map without a texture, so later requests for it take the
                // failure branch above.
                if (callback != null)
                {
                    callback(imageName, null);
                }

                if (output != null)
                {
                    output.SetDone(null);
                }
            }

            return;
        }
        
        // First request for this bundle. Its count starts at 1 for the image that triggered it,
        // and this request's callback is the one BgLoadBundle uses for every image queued on the
        // bundle.
        bundleRequest = new BundleRequest();
        bundleRequest.BundleName = bundleName;
        bundleRequest.RefCount = 1;
        m_bundleMap.Add(bundleName, bundleRequest);
        
        m_bundleQueue.Add(bundleRequest);
        imageRequest.BundleRequest = bundleRequest;

        StartCoroutine (bgLoadBundle(bundleRequest, callback));
    }

    /// <summary>
    /// StartCoroutine runs this up to its first yield at once, and the queue is touched only after
    /// that yield, which lets BgLoadBundle start it while enumerating m_imageQueue.
    /// </summary>
    private IEnumerator bgLoadImage(ImageRequest imageRequest, CardDelegate callback)
    {
        string imageName = imageRequest.ImageName;
        AssetBundle bundle = imageRequest.BundleRequest.Bundle;

        AssetBundleRequest abr = bundle.LoadAsync(imageName, typeof(UnityEngine.Object) );

        yield return abr;

        // ImageRequest must have been removed from the queue
        // So abort because we aren't doing this anymore
        if ( !m_imageQueue.Remove(imageRequest) )
        {
            yield break;
        }

        UnityEngine.Object obj = abr.asset;
        if ( obj != null )
        {
            // A loaded object of any other type is logged and reported as a failure, and Texture
            // stays null.
            Texture2D tex = obj as Texture2D;
            if ( tex != null )
            {
                imageRequest.Texture = tex;
            }
            
            if ( tex == null )
            {
                Debug.LogError("Object " + imageName + " is not an image asset but " + obj.GetType().Name);

                if (callback != null)
                {
                    callback(imageRequest.ImageName, null);
                }
            
                foreach (CardOutput output in imageRequest.Outputs)
                {
                    output.SetDone(null);
                }
            }
            else 
            {
                // Callbacks should happen immediately
                if (callback != null)
                {
                    callback(imageRequest.ImageName, imageRequest.Texture);
                }
            
                foreach (CardOutput output in imageRequest.Outputs)
                {
                    output.SetDone(imageRequest.Texture);
                }
            }
        }
        else
        {
            Debug.LogWarning("Could not load asset " + imageName + " from bundle " + bundle.name );

            if (callback != null)
            {
                callback(imageRequest.ImageName, null);
            }
            
            foreach (CardOutput output in imageRequest.Outputs)
            {
                output.SetDone(null);
            }
        }
    }

    private IEnumerator bgLoadBundle(BundleRequest bundleRequest, CardDelegate callback)
    {
        // Reads the file without blocking, polling once per frame, then waits for BgLoadBundle to
        // build the bundle from the bytes.
        string extendedBundleName = PatchConfig.Instance.PlatformCode + "/" + PatchConfig.Instance.ResolutionCode + "/" + bundleRequest.BundleName;

        string path = GameMaster.Instance.FilePatcher.FindAssetBundlePath(extendedBundleName);
        if ( !string.IsNullOrEmpty(path) && File.Exists(path) )
        {
            if ( File.Exists(path) )
            {
                FileInfo fi = new FileInfo(path);

                ReadFileObject rfo = new ReadFileObject();
                rfo.bundleRequest = bundleRequest;
                rfo.callback = callback;
                // The buffer is sized to the file length cast to int.
                rfo.bytes = new byte[ (int)fi.Length ];
                rfo.path = path;

                AsyncFileRead afr = new AsyncFileRead();
                // The completion delegate is empty because the polling loop below detects
                // completion instead.
                afr.ReadFile(path, rfo.bytes, delegate(bool success){});

                while (!afr.Update()) {
                    yield return null;
                }

                // A read error is only logged, and the buffer is still passed on for bundle
                // creation.
                if (afr.GetError() != null) {
                    Debug.LogError ("error reading asset bundle at path: " + path + ": " + afr.GetError ());
                }

                yield return StartCoroutine( BgLoadBundle(rfo));
            }
        }
        else
        {
            // No file was found. BgLoadBundle still runs with no bytes, so the bundle entry leaves
            // the queue through the same path as a file that was read, and the warning is logged
            // after it finishes.
            ReadFileObject rfo = new ReadFileObject();
            rfo.bundleRequest = bundleRequest;
            rfo.callback = callback;
            rfo.path = path;

            yield return StartCoroutine( BgLoadBundle(rfo));
            Debug.LogWarning( "Could not locate bundle " + extendedBundleName );
        }
    }

    private IEnumerator BgLoadBundle(ReadFileObject rfo)
    {        
        // After the wait, a bundle that cleanup took out of the queue is unloaded and dropped.
        // Otherwise the result is stored even when null, so later requests see the load as failed.
        AssetBundleCreateRequest assetBundleRequest = AssetBundle.CreateFromMemory(rfo.bytes);
        yield return assetBundleRequest;

        AssetBundle bundle = null;
        if (assetBundleRequest != null)
        {
            bundle = assetBundleRequest.assetBundle;
            if (bundle == null)
            {
                Debug.LogError("Could not load bundle from path " + rfo.path);
            }
        }

        // Cleanup removed this entry while it loaded, so no request owns the new bundle any more.
        if (!m_bundleQueue.Remove(rfo.bundleRequest))
        {
            if (bundle != null)
            {
                bundle.Unload(true);
            }
            yield break;
        }

        rfo.bundleRequest.Bundle = bundle;

        if (bundle != null)
        {
            // Start loading all the requested images for this bundle
            foreach (ImageRequest imageRequest in m_imageQueue)
            {
                if (imageRequest.BundleRequest == rfo.bundleRequest)
                {
                    StartCoroutine(bgLoadImage(imageRequest, rfo.callback));
                }
            }
        }
        else
        {
            // Fail all the image requests
            List<ImageRequest> copy = new List<ImageRequest>(m_imageQueue.Count);
            
            // Index walk instead of foreach because entries are removed during the scan; i-- keeps
            // the next entry from being skipped after RemoveAt shifts the list. Taking them out of
            // the queue also makes later requests for these names report failure at once.
            for (int i = 0; i < m_imageQueue.Count; ++i)
            {
                ImageRequest imageRequest = m_imageQueue[i];
                if (imageRequest.BundleRequest == rfo.bundleRequest)
                {
                    copy.Add(imageRequest);
                    m_imageQueue.RemoveAt(i);
                    i--;
                }
            }
            
            foreach (ImageRequest imageRequest in copy)
            {
                if (rfo.callback != null)
                {
                    rfo.callback(imageRequest.ImageName, null);
                }

                foreach (CardOutput output in imageRequest.Outputs)
                {
                    output.SetDone(null);
                }
            }
        }
    }

    /// <summary>
    /// Derives a bundle base name from a file named cardname_group_variant. For dragon12_fire_b.png
    /// with prefix cards_, the first underscore is at 8, dragon12 trims to dragon, the second
    /// underscore is at 13 and the group is fire, which gives cards_dragon_fire.
    /// </summary>
    private static string GroupNameFromFileName( string fileName, string namePrefix )
    {
        // fileName must contain an underscore; with none, IndexOf returns -1 and Substring throws
        // ArgumentOutOfRangeException.
        int firstUnderscoreIndex = fileName.IndexOf('_');

        // The format is cardname_group_variant.unity3d
        // Parse the card name out
        string cardName = fileName.Substring(0, firstUnderscoreIndex);
        string simpleCardName = cardName.TrimEnd( trimChars );

        int secondUnderscoreIndex = fileName.IndexOf('_', firstUnderscoreIndex + 1);
        // With no second underscore the group ends at the next dot, so dragon_fire.png gives group
        // fire. With neither, the group runs to the end of the string.
        if (secondUnderscoreIndex == -1)
        {
            secondUnderscoreIndex = fileName.IndexOf('.', firstUnderscoreIndex + 1);
        }

        string group = string.Empty;
        if (secondUnderscoreIndex == -1)
        {
            group = fileName.Substring(firstUnderscoreIndex+1);
        }
        else
        {
            group = fileName.Substring(firstUnderscoreIndex+1, secondUnderscoreIndex - firstUnderscoreIndex - 1);
        }

        return namePrefix + simpleCardName + "_" + group;
    }
}
