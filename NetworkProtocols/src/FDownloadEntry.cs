/*
 * Runs one download as a temporary, scene-persistent GameObject. Create either opens a local file
 * through WWW or sends an HTTP GET, then starts InternalWait, which waits until the transfer is
 * done and raises Failed or Succeeded. The Succeeded handler's return value decides whether the
 * bytes are stored through FDownloadManager.SaveToCache under the original URL. Bytes and
 * MakeTexture2D read from whichever transport FromCache selects. The object destroys itself when
 * the coroutine ends or when Cancel is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FDownloadEntry : MonoBehaviour
{
    public delegate bool SuccessHandler(FDownloadEntry downloadEntry);
    /// <summary>
    /// Returning false from a handler keeps a successful download out of the cache; with several
    /// subscribers only the last handler's result counts.
    /// </summary>
    public event SuccessHandler Succeeded;

    public delegate void FailedHandler(FDownloadEntry downloadEntry, string errorMessage);
    public event FailedHandler Failed;

    protected WWW mDownloader;
    protected HTTP.Request mHTTPRequest;
    protected string mOriginalURL;

    public string OriginalURL
    {
        get { return mOriginalURL; }
    }
    
    public string URL
    {
        // For network downloads mDownloader is null, so this falls back to the original URL.
        get { return mDownloader != null ? mDownloader.url : mOriginalURL; }
    }
    
    public float CacheTTL
    {
        get;
        set;
    }

    public bool FromCache
    {
        get;
        set;
    }

    public byte[] Bytes
    {
        get
        {
            // FromCache picks the transport, and Create sets only the matching one of mDownloader
            // and mHTTPRequest.
            if(this.FromCache == true)
                return mDownloader.bytes;

            // Null while no HTTP response exists, so callers get null instead of an exception.
            if (mHTTPRequest.response == null)
                return null;

            return mHTTPRequest.response.Bytes;
        }
    }

    public Texture2D MakeTexture2D()
    {
        if(this.FromCache == true)
            return mDownloader.textureNonReadable;

        if (mHTTPRequest.response == null)
            return null;

        // make a texture to hold the result (size does not matter)
        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);

        // load the raw data from file download, will
        // automatically be resized as needed
        tex.LoadImage(this.Bytes);

        return tex;
    }

    public static FDownloadEntry Create(string url, string originalURL, bool saveToCache, float cacheTTL, bool fromCache)
    {
        GameObject go = new GameObject("zDownloadEntry(" + url + ")");
        // DontDestroyOnLoad keeps a download running across scene loads, and the URL in the name
        // makes it easy to find in the hierarchy.
        GameObject.DontDestroyOnLoad(go);

        FDownloadEntry component = go.AddComponent<FDownloadEntry>();

        if (fromCache == true)
            component.mDownloader = new WWW(url);
        else
        {
            component.mHTTPRequest = new HTTP.Request("GET", url);
            // The fields below are assigned before StartCoroutine, which runs InternalWait up to
            // its first yield at once, so they are already set when it reads them.
            component.mHTTPRequest.Send();
        }


        component.mOriginalURL = originalURL;
        component.CacheTTL = cacheTTL;
        component.FromCache = fromCache;

        // saveToCache goes only to the coroutine and is not kept on the component.
        component.StartCoroutine(component.InternalWait(saveToCache));

        return component;
    }

    protected IEnumerator InternalWait(bool saveToCache)
    {
        string error = null;

        if (this.FromCache == true)
        {
            yield return mDownloader;
            error = mDownloader.error;
        }
        else
        {
            // Polled once per frame.
            while (mHTTPRequest.isDone == false)
                yield return null;

            if (mHTTPRequest.exception != null)
                error = mHTTPRequest.exception.ToString();
            else if ((mHTTPRequest.response.status != 200))
                error = mHTTPRequest.response.status.ToString();
        }

        if (error != null)
        {
            if (Failed != null)
                Failed(this, error);
        }
        else
        {
            bool success = true;

            // With no subscribers the download counts as accepted and is still cached if
            // requested.
            if (Succeeded != null)
                success = Succeeded(this);

            if ((saveToCache == true) && (success == true))
                FDownloadManager.SaveToCache(mOriginalURL, this.Bytes, this.CacheTTL);
        }

        // Runs after either outcome, so handlers must copy any Bytes or textures they need before
        // returning.
        GameObject.Destroy(this.gameObject);
    }

    public void Cancel()
    {
        // Stopping the coroutine first means neither Failed nor Succeeded fires and nothing is
        // cached.
        StopAllCoroutines();
        GameObject.Destroy(this.gameObject);
    }
}
