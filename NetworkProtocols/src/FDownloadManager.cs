/*
 * Keeps an on-disk download cache. Each FDownloadCacheEntry maps an original URL to a file in
 * CacheDirectory, with a creation time and a TTL. All entries live in a static dictionary keyed by
 * that URL and mirrored in an XML database file. Init must run first: it sets both paths, loads
 * the database and writes it straight back, so entries dropped during loading also leave the file.
 * DownloadURL serves a valid cached file through FDownloadEntry or starts a network request, and a
 * finished request calls SaveToCache, which writes the file and rewrites the whole database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class FDownloadCacheEntry
{
    public string OriginalURL;
    public string Filename;
    public DateTime LastAccess;
    public DateTime Created;
    /// <summary>
    /// Seconds; any negative value means the entry never expires.
    /// </summary>
    public float TTL = -1.0f;

#region Attributes

    public string FullFilename
    {
        // Plain concatenation, relying on CacheDirectory ending in a slash as Init sets it.
        get { return FDownloadManager.CacheDirectory + this.Filename; }
    }

#endregion
    
    public static FDownloadCacheEntry CreateFromXml(XmlElement root)
    {
        FDownloadCacheEntry obj = new FDownloadCacheEntry();
        // Returns null instead of a partly filled entry when any check in LoadFromXml fails.
        bool success = obj.LoadFromXml(root);

        if (success == false)
            return null;

        return obj;
    }

    public bool LoadFromXml(XmlElement root)
    {
        this.Filename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(this.Filename) == true)
            return false;

        this.OriginalURL = root.GetAttribute("OriginalURL");
        // Checked before OriginalURL is validated, so the log line may show an empty URL;
        // returning false drops the entry, and the next WriteCacheDB removes it from the file.
        if(File.Exists(this.FullFilename) == false)
        {
            Debug.LogError("File '" + this.Filename + "' in download cache db for '" + this.OriginalURL + "' but was not found, purging from db");
            return false;
        }

        if (string.IsNullOrEmpty(this.OriginalURL) == true)
            return false;

        long value;
        if (long.TryParse(root.GetAttribute("LastAccess"), out value) == false)
            return false;

        // Timestamps are stored as UTC file-time ticks, matching WriteToXml.
        this.LastAccess = DateTime.FromFileTimeUtc(value);

        if (long.TryParse(root.GetAttribute("Created"), out value) == false)
            return false;

        this.Created = DateTime.FromFileTimeUtc(value);
        // Written with the "R" round-trip format; a missing TTL falls back to -1, which means never
        // expire.
        this.TTL = FParse.ParseFloat(root.GetAttribute("TTL"), -1);

        return true;
    }

    public void WriteToXml(XmlElement node)
    {
        node.SetAttribute("OriginalURL", this.OriginalURL);
        node.SetAttribute("Filename", this.Filename);
        node.SetAttribute("LastAccess", this.LastAccess.ToFileTimeUtc().ToString());
        node.SetAttribute("Created", this.Created.ToFileTimeUtc().ToString());
        node.SetAttribute("TTL", this.TTL.ToString("R"));
    }

    public bool IsExpired
    {
        get {
            if (this.TTL < 0.0f)
                return false;

            // Example: with TTL 3600 and an entry created 7200 seconds ago, age 7200 > 3600, so
            // the entry is expired; at exactly 3600 seconds it is not.
            double age = (DateTime.UtcNow - this.Created).TotalSeconds;
            if (age > this.TTL)
                return true;

            return false;
        }
    }

    public bool IsValid
    {
        get
        {
            if (this.IsExpired)
                return false;

            // Also catches files deleted outside the manager after loading.
            if (File.Exists(this.FullFilename) == false)
                return false;

            return true;
        }
    }
}

public class FDownloadManager
{
    protected static string mFilename;
    protected static string mCacheDirectory;
    protected static Dictionary<string, FDownloadCacheEntry> mCacheEntries = new Dictionary<string, FDownloadCacheEntry>();

    public static string CacheDirectory
    {
        get { return mCacheDirectory; }
    }

    public static void Init()
    {
        mCacheDirectory = FUtil.PersistentDataPath + "/DownloadCache/";
        try
        {
            // An existing directory is not an error; any failure is only logged and Init carries
            // on.
            System.IO.Directory.CreateDirectory(mCacheDirectory);
        }
        catch (Exception error)
        {
            Debug.LogError("could not create cache directory: " + error);
        }
        
        mFilename = FUtil.PersistentDataPath + "/DownloadCache.xml";

        ReadCacheDB();
        // Writing straight after reading saves the purge of expired, missing or malformed entries.
        WriteCacheDB();
    }

    public static void ReadCacheDB()
    {        
        // Cleared first so a reload never merges with stale in-memory entries.
        mCacheEntries.Clear();

        XmlDocument doc = new XmlDocument();
        try
        {
            doc.Load(mFilename);
            XmlElement dataXml = doc.DocumentElement;
            
            if (dataXml != null)
                LoadCacheDBXml(dataXml);
        }
        catch (FileNotFoundException) { }
        catch (Exception ex) {
            // Any other error is logged and keeps the entries added before it, including a
            // duplicate OriginalURL rejected by Dictionary.Add in LoadCacheDBXml.
            Debug.LogError("Failed to load/parse download cache db: " + ex.ToString());
        }
    }

    public static bool LoadCacheDBXml(XmlElement root)
    {
        foreach (System.Xml.XmlNode entryNode in root.ChildNodes)
    	{
    		// Skips whitespace, comments and other non-element nodes.
    		if(entryNode.NodeType != System.Xml.XmlNodeType.Element)
    			continue;

            FDownloadCacheEntry entry = FDownloadCacheEntry.CreateFromXml(entryNode as System.Xml.XmlElement);
            if (entry != null)
            {
                bool keepEntry = true;
                // Expired files are deleted while loading; if the delete throws, the entry is kept
                // so the file stays tracked.
                if (entry.IsExpired == true)
                {
                    try
                    {
                        System.IO.File.Delete(entry.FullFilename);
                        keepEntry = false;
                    }
                    catch(Exception error)
                    {
                        Debug.Log("could not delete " + entry.FullFilename + " from cache: " + error);
                    }
                }

                if (keepEntry == true)
                    mCacheEntries.Add(entry.OriginalURL, entry);
            }
        }

        // Always true; problems show up as skipped entries or as exceptions.
        return true;
    }

    public static void WriteCacheDB()
    {
        XmlDocument doc = new XmlDocument();

        XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
        doc.AppendChild(xmldecl);

        XmlElement root = doc.CreateElement("DownloadCache");
        doc.AppendChild(root);

        foreach (KeyValuePair<string, FDownloadCacheEntry> kvp in mCacheEntries)
        {
            XmlElement entryElem = doc.CreateElement("Entry");
            kvp.Value.WriteToXml(entryElem);
            root.AppendChild(entryElem);
        }

        // Overwrites the database file with the current dictionary; exceptions from Save are not
        // caught here.
        doc.Save(mFilename);
    }

    public static FDownloadCacheEntry GetCacheEntry(string url)
    {
        FDownloadCacheEntry entry;
        // Returns the entry even if it has expired or its file is gone, so callers check IsValid.
        if (mCacheEntries.TryGetValue(url, out entry) == true)
            return entry;

        return null;
    }

    public static void RemoveCacheEntry(string url)
    {
        FDownloadCacheEntry entry;
        if (mCacheEntries.TryGetValue(url, out entry) == true)
        {
            // The database file is not rewritten here, so it keeps the entry until the next
            // WriteCacheDB; a later load drops it anyway because its file is missing.
            mCacheEntries.Remove(url);

            if (File.Exists(entry.FullFilename) == true)
                File.Delete(entry.FullFilename);
        }
    }

    public static bool IsInCache(string url)
    {
        // Checks presence only; an expired or file-less entry still counts.
        return mCacheEntries.ContainsKey(url);
    }

    public static FDownloadEntry DownloadURL(string url, bool saveToCache, bool loadFromCache, float cacheTTL)
    {
        // see if we have it in the cache
        if(loadFromCache == true)
        {
            FDownloadCacheEntry entry = GetCacheEntry(url);
            // A cache hit needs an unexpired entry whose file exists; otherwise the request falls
            // through to the network.
            if ((entry != null) && (entry.IsValid == true))
                return FDownloadEntry.Create("file://" + entry.FullFilename, url, false, 0.0f, true);
        }

        // not in cache or we did not wish to load from cache, request download from server
        return FDownloadEntry.Create(url, url, saveToCache, cacheTTL, false); 
    }

    public static void SaveToCache(string originalURL, byte[] bytes, float cacheTTL)
    {
        FDownloadCacheEntry entry = GetCacheEntry(originalURL);

        string filename;
        if (entry != null)
        {
            // Reusing the existing name overwrites the old file in place instead of leaving an
            // orphan.
            filename = entry.Filename;
        }
        else
        {
            // New entries get a random GUID name, so URLs never need escaping into filenames.
            filename = System.Guid.NewGuid().ToString();
        }

        string fullFilename = FDownloadManager.CacheDirectory + filename;

        // write out files and details
        try
        {
            // FileMode.Create truncates any existing file; a null array fails inside this try and
            // is logged like a write error.
            using (FileStream destFile = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
            {
                destFile.Write(bytes, 0, bytes.Length);
            }
        }
        catch (Exception error)
        {
            Debug.LogError("could not save cache file for: " + originalURL + " (" + error + ")");
            // Returning here leaves the dictionary and the database untouched, so a new URL gets
            // no entry for a file that was not written.
            return;
        }

        if (entry == null)
        {
            entry = new FDownloadCacheEntry();
            entry.Filename = filename;
            entry.OriginalURL = originalURL;
            mCacheEntries.Add(originalURL, entry);
        }

        // Created is reset on every save, so the TTL counts from the latest download.
        entry.Created = System.DateTime.UtcNow;
        entry.TTL = cacheTTL;
        entry.LastAccess = System.DateTime.Now;

        // Each save rewrites the entire database.
        WriteCacheDB();
    }
}
