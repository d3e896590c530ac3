using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using System.IO;
using QuavoTo;


namespace QuavoTo
{
public class DownloadManager : SingletonMonoBehaviour<DownloadManager>
    {
        public bool compress = true;

        private const string IMAGE_CACHE_DIRECTORY = "cache";

        /// <summary>
        /// Static, so the pool outlives any one instance. Awake creates it once with at most
        /// TEX_CACHE_COUNT (8) entries and a MemLimitCount of 0x100000 (1048576).
        /// </summary>
        private static SharedTextures m_textures;
        private const int TEX_CACHE_COUNT = 8;
        private const int MEM_LIMIT_COUNT = 0x100000;

        /// <summary>
        /// Caps on how many queued remote and local-file requests may be in flight at once;
        /// _DownloadQueueCheck applies them.
        /// </summary>
        private int MaxParallelDownloads = 5;
        private int MaxLocalFileDownloads = 3;


        public Dictionary<string, WWW2> DownloadQueue = new Dictionary<string, WWW2>();
        public List<string> CurrentDownloads = new List<string>();
        public List<string> CurrentQueue = new List<string>();


        public DownloadManager()
        {
        }

        public void Awake()
        {
            // A duplicate component destroys itself, so only the singleton instance initialises
            // the shared texture pool.
            if (this != DownloadManager.Instance)
            {
                Destroy(this);
            }
            else
            {
                if (m_textures == null)
                {
                    m_textures = new SharedTextures();
                    m_textures.LimitCount = TEX_CACHE_COUNT;
                    m_textures.MemLimitCount = MEM_LIMIT_COUNT;
                }
            }

        }

        /// <summary>
        /// Called once per frame by DownloadQueueCheck. It first drops finished entries from all
        /// three collections, then starts any unstarted items among the first MaxParallelDownloads
        /// remote and the first MaxLocalFileDownloads local entries, in dictionary enumeration
        /// order. Take runs before the Started filter, so running entries fill slots. With five
        /// remote downloads in flight, a sixth starts only after one finishes and is removed.
        /// </summary>
        public void _DownloadQueueCheck()
        {
            // ToList copies the finished entries first, because removing from a dictionary while
            // enumerating it would throw.
            DownloadQueue.Where(D => D.Value.isDone).ToList().ForEach(D => {
                DownloadQueue.Remove(D.Key);
                CurrentDownloads.Remove(D.Value.UniqueName);
                CurrentQueue.Remove(D.Value.UniqueName);
            });
            DownloadQueue.Where(D => !D.Value.IsLocalFile).Take(MaxParallelDownloads).Where(D => !D.Value.Started).ForEach(D =>
            {
                D.Value.Start();
                CurrentDownloads.Add(D.Value.UniqueName);
            });
            DownloadQueue.Where(D => D.Value.IsLocalFile).Take(MaxLocalFileDownloads).Where(D => !D.Value.Started).ForEach(D =>
            {
                D.Value.Start();
                CurrentDownloads.Add(D.Value.UniqueName);
            });
        }

        /// <summary>
        /// Static flags shared by every instance. isQueueCheckRunning keeps one checker coroutine
        /// alive, and isAbortDownload stops the checker and holds back new additions during a
        /// clear.
        /// </summary>
        private static bool isQueueCheckRunning = false;
        private static bool isAbortDownload = false;
        IEnumerator DownloadQueueCheck()
        {
            isQueueCheckRunning = true;
            // The loop ends when the queue empties or an abort is requested. The next
            // AddDownloadQueue starts a new checker.
            while (DownloadQueue.Count > 0 && !isAbortDownload)
            {
                _DownloadQueueCheck();
                yield return null;
            }
            isQueueCheckRunning = false;
        }



        public void AddDownloadQueue(WWW2 www)
        {
            StartCoroutine(_AddDownloadQueue(www));
        }
        IEnumerator _AddDownloadQueue(WWW2 www)
        {
            while (isAbortDownload) yield return null;

            // Additions wait out any clear in progress, so an item queued during
            // DestroyAllDownload is added after the clear finishes instead of being disposed by
            // it.
            DownloadQueue.Add(www.Key, www);
            CurrentQueue.Add(www.UniqueName);
            if (!isQueueCheckRunning)
            {
		        StartCoroutine(DownloadQueueCheck());
            }
        }
        

        public void DestroyAllDownload()
        {
            // Only acts while the checker runs. Otherwise the call does nothing.
            if (isQueueCheckRunning)
            {
                StartCoroutine(_DestroyAllDownload());
            }
        }

        IEnumerator _DestroyAllDownload()
        {
            // The flag makes DownloadQueueCheck leave its loop on its next step. Waiting for
            // isQueueCheckRunning to drop means no item is started while the queue is being
            // disposed and cleared.
            isAbortDownload = true;

            while (isQueueCheckRunning)
            {
                yield return null;
            }

            DownloadQueue.ForEach(D =>
            {
                D.Value.Dispose();
            });

            DownloadQueue.Clear();
            CurrentDownloads.Clear();
            CurrentQueue.Clear();
            isQueueCheckRunning = false;
            isAbortDownload = false;
        }

        public void Start()
        {
        }
        /// <summary>
        /// Cache lifetime in hours. A file last written 301 hours ago counts as not cached, while
        /// one written exactly 300 hours ago still counts, because the test is strictly greater.
        /// </summary>
        private static int CACHED_HOUR = 300;
        private static string GetCachePath(string url)
        {
            // One file per URL, under TemporaryCachePath/cache and named by FileUtil.GetHashString
            // of the URL.
            return FileUtil.CombinePath(FileIOManager.TemporaryCachePath, IMAGE_CACHE_DIRECTORY, FileUtil.GetHashString(url));
        }
        public static bool IsCached(string url)
        {
            var cache_path = GetCachePath(url);
            bool exists = false;

            exists = File.Exists(cache_path);
            if (exists)
            {
                var lastUpdateTime = File.GetLastWriteTimeUtc(cache_path);
                var currentTime = DateTime.UtcNow;
                double diffHour =  currentTime.Subtract(lastUpdateTime).TotalHours;
                if (diffHour > CACHED_HOUR)
                {
                    exists = false;
                }
            }
            
            return exists;
        }
        public static WWW2 getCachedWWW(string url, byte[] postData = null, Dictionary<string, string> headers = null)
        {
            var cache_path = GetCachePath(url);
            WWW2 w;
            if (IsCached(url))
            {
                string uri = "file://" + cache_path;
                w = new WWW2(uri);
            }
            else
            {
                w = new WWW2(url, postData, headers);
            }
            return w;
        }
        private static void CacheIfNotCached(WWW2 www, string url)
        {
            string save_path = GetCachePath(url);
            // A successful request writes its bytes only when no fresh cache file exists, and an
            // error deletes any existing file. A successful local read writes nothing, so the
            // file's write time stays unchanged and the 300-hour age keeps counting from the
            // original download.
            bool exists = IsCached(url);

            if (string.IsNullOrEmpty(www.W3.error))
            {
                if (!exists)
                {
                    FileIOManager.Instance.Write(save_path, www.W3.bytes);
                }
            }
            else
            {
                if (exists)
                {
                    File.Delete(save_path);
                }
            }
        }

        /// <summary>
        /// Also the retry path: _DownloadTexture calls this again, so each retry first rechecks the
        /// cache.
        /// </summary>
        public void DownloadTexture(
            string url,
            Dictionary<string, object> param,
            Action<Texture2D> cb = null,
            Action<float> progressCB = null,
            Action cbFailed = null)
        {
            // A cache hit with a callback calls cb at once and ends there; without one the
            // coroutine still reads the cached file.
            if (IsCached(url))
            {
                if (cb != null)
                {
                    string cache_path = GetCachePath(url);
                    Texture2D texture = m_textures.Load(cache_path);
                    cb(texture);
                    return;
                }
            }

            StartCoroutine(
                _DownloadTexture(
                    url: url,
                    param: param,
                    cb: cb,
                    progressCB: progressCB,
                    cbFailed: cbFailed
            ));
        }

        private IEnumerator _DownloadTexture(
            string url, 
            Dictionary<string, object> param, 
            Action<Texture2D> cb = null, 
            Action<float> progressCB = null, 
            Action cbFailed = null)
        {
            string s3_encryption_key = string.Empty;

            int retry;
            try
            {
                // A missing key falls back to empty or zero. A value of the wrong type, such as
                // "retry" stored as a string, or a null param, throws; the catch then reports
                // cbFailed without sending any request.
                s3_encryption_key = !param.ContainsKey("s3_encryption_key") ? string.Empty : (string)param["s3_encryption_key"];
                var encryption_key = !param.ContainsKey("encryption_key") ? string.Empty : (string)param["encryption_key"];

                retry = !param.ContainsKey("retry") ? 0 : (int)param["retry"];
            }
            catch (Exception)
            {
                if (cbFailed != null)
                {
                    cbFailed();
                }
                yield break;
            }

            var headers = new Dictionary<string, string>();
            // With an S3 key, three SSE-C request headers are added: the algorithm, the key's
            // UTF-8 bytes in Base64, and the Base64 of FileUtil.GetHash of the key.
            if (!string.IsNullOrEmpty(s3_encryption_key))
            {
                headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");
                byte[] key = System.Text.Encoding.UTF8.GetBytes(s3_encryption_key);
                string keyBase64 = Convert.ToBase64String(key);
                headers.Add("x-amz-server-side-encryption-customer-key", keyBase64);
                var keyMD5Base64 = Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
                headers.Add("x-amz-server-side-encryption-customer-key-MD5", keyMD5Base64);
            }

            // The using block disposes the WWW2 when the iterator runs to its end, including
            // through either yield break.
            using (WWW2 www = getCachedWWW(url, null, headers))
            {
                // Reports progress once per frame while the request runs. progressCB is not called
                // again once isDone turns true.
                while (!www.isDone)
                {
                    if (progressCB != null)
                    {
                        progressCB(www.W3.progress);
                    }
                    yield return null;
                }
                // when the class destoryed.
                if (www == null || www.W3 == null)
                {
                    yield break;
                }

                // 転送量削減 + チート対策のため、ローカルファイルがキャッシュされてたら信じる
                bool isBroken = false;
                // Remote responses that carry an x-amz-meta-customhash header are compared with
                // FileUtil.CalcMd5 of the body, and a mismatch takes the same path as a request
                // error.
                if (!www.IsLocalFile && www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash"))
                {
                    var hash = www.W3.responseHeaders["x-amz-meta-customhash"];
                    if (!string.Equals(hash, FileUtil.CalcMd5(www.W3.bytes)))
                    {
                        isBroken = true;
                    }
                }
                if (!string.IsNullOrEmpty(www.W3.error) || isBroken)
                {
                    // Retries by starting a fresh DownloadTexture, with the count written back
                    // into the same param dictionary. A "retry" of 2 allows up to three attempts
                    // before cbFailed.
                    if (retry > 0)
                    {
                        retry--;
                        param["retry"] = retry;
                        DownloadTexture(url, param, cb, progressCB, cbFailed);
                    }
                    else
                    {
                        if (cbFailed != null)
                        {
                            cbFailed();
                        }
                    }
                }
                else
                {
                    // After a network success this stores the bytes so the load below can read
                    // them; after a local hit it writes nothing.
                    CacheIfNotCached(www, url);

                    string cache_path = GetCachePath(url);
                    // Loads from the cache path, so a failed cache write leaves nothing to load
                    // and counts as a failure.
                    Texture2D texture = m_textures.Load(cache_path);
                    if (texture == null)
                    {
                        if (cbFailed != null)
                        {
                            cbFailed();
                        }
                    }
                    else if (cb != null)
                    {
                        cb(texture);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike textures, assets bypass the disk cache and the texture pool. They always request
        /// the URL and write to the caller's path.
        /// </summary>
        public void DownloadAsset(
            string url, 
            string path, 
            Dictionary<string, object> param,
            Action cbSuccess = null, 
            Action cbFailed = null, 
            Action<float> cbProgress = null)
        {
            StartCoroutine(
                _DownloadAsset(
                    url, 
                    path, 
                    param,
                    cbSuccess,
                    cbFailed,
                    cbProgress
            ));
        }

        private IEnumerator _DownloadAsset(
            string url, 
            string path, 
            Dictionary<string, object> param,
            Action cbSuccess = null, 
            Action cbFailed = null, 
            Action<float> cbProgress = null)
        {
            int retry;
            string s3_encryption_key;
            string encryption_key;

            try
            {
                s3_encryption_key = !param.ContainsKey("s3_encryption_key") ? string.Empty : (string)param["s3_encryption_key"];
                encryption_key = !param.ContainsKey("encryption_key") ? string.Empty : (string)param["encryption_key"];

                retry = !param.ContainsKey("retry") ? 0 : (int)param["retry"];
            }
            catch (Exception)
            {
                if (cbFailed != null)
                {
                    cbFailed();
                }
                yield break;
            }

            // Holds the start time here, and after the request finishes it holds the elapsed real
            // time in seconds.
            float check_time = Time.realtimeSinceStartup;

            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(s3_encryption_key))
            {
                headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");
                byte[] key = System.Text.Encoding.UTF8.GetBytes(s3_encryption_key);
                string keyBase64 = Convert.ToBase64String(key);
                headers.Add("x-amz-server-side-encryption-customer-key", keyBase64);
                var keyMD5Base64 = Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
                headers.Add("x-amz-server-side-encryption-customer-key-MD5", keyMD5Base64);
            }

            using (WWW2 www = new WWW2(url, null, headers))
            {
                while (!www.isDone)
                {
                    if (cbProgress != null)
                    {
                        cbProgress(www.W3.progress);
                    }
                    yield return null;
                }
                // when the class destoryed.
                if (www == null || www.W3 == null)
                {
                    yield break;
                }

                check_time = Time.realtimeSinceStartup - check_time;

                bool isSuccess = false;

                if (string.IsNullOrEmpty(www.W3.error))
                {
                    bool isBroken = false;
                    // There is no IsLocalFile exemption here, so the hash header is checked on
                    // every successful response that carries it.
                    if (www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash"))
                    {
                        var hash = www.W3.responseHeaders["x-amz-meta-customhash"];
                        if (!string.Equals(hash, FileUtil.CalcMd5(www.W3.bytes)))
                        {
                            isBroken = true;
                        }
                    }
                    if (!isBroken)
                    {
                        byte[] file_bytes = www.W3.bytes;
                        if (!string.IsNullOrEmpty(encryption_key))
                        {
                            // With an encryption_key, the body is encrypted with Crypt.EncryptAES
                            // under Crypt.MasterKey before writing, so the file on disk differs
                            // from the raw response.
                            file_bytes = Crypt.EncryptAES(file_bytes, Crypt.MasterKey, encryption_key, Crypt.CRYPT_TYPE.AES_256);
                        }

                        // Success needs a request without error, a matching or absent hash and a
                        // write that FileIOManager reports as done. Any other outcome goes to the
                        // retry branch below.
                        if (FileIOManager.Instance.Write(path, file_bytes))
                        {
                            isSuccess = true;
                        }
                    }
                }

                if (isSuccess)
                {
                    if (cbSuccess != null)
                    {
                        cbSuccess();
                    }
                }
                else
                {
                    if (retry > 0)
                    {
                        // Same retry scheme as textures: the decremented count is written back
                        // into param, and a new DownloadAsset coroutine starts.
                        retry--;
                        param["retry"] = retry;
                        DownloadAsset(url, path, param, cbSuccess, cbFailed, cbProgress);
                    }
                    else
                    {
                        if (cbFailed != null)
                        {
                            cbFailed();
                        }
                    }
                }
            }
        }

        public void ClearCachedPool()
        {
            // Empties the static texture pool only. Cache files on disk stay in place, and
            // IsCached still reports them.
            m_textures.Clear();
        }
    }

}
