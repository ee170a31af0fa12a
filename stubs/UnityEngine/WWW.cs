// Stand-in for the Unity engine: WWW (HTTP through HttpClient on a worker thread, local files, the download cache).
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Each request finishes at once for files, cache hits and jar: URLs, or later on a pool
    /// thread, and only then do the getters report results.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly string address;
        private volatile bool finished;
        private byte[] data;
        private string failure;
        private AssetBundle bundle;
        private bool bundleMade;

        public WWW(string _url) : this(_url, null, null)
        {
        }

        public WWW(string _url, byte[] _post_data) : this(_url, null, _post_data)
        {
        }

        private WWW(string _url, string _cache_file, byte[] _post_data)
        {
            address = _url;
            // jar: URLs fail here, while Unity's WWW reads them on Android.
            if (_url.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
                Finish(null, "jar: URLs are not supported: " + _url);
            else if (_cache_file != null && File.Exists(_cache_file))
                Finish(File.ReadAllBytes(_cache_file), null);
            else if (_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || _url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Interlocked.Increment(ref Engine.pendingRequests);
                Task.Run(() => Download(Redirect(_url), _cache_file, _post_data));
            }
            else
            {
                string path = _url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(_url.Substring(7)) : _url;
                if (File.Exists(path))
                    Finish(File.ReadAllBytes(path), null);
                else
                    Finish(null, "Couldn't open file " + path);
            }
        }

        public static WWW LoadFromCacheOrDownload(string _url, int _version)
        {
            string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(_url))).ToLowerInvariant();
            return new WWW(_url, Path.Combine(Caching.Folder, key + "_" + _version), null);
        }

        // GAME_SERVERS set: http(s)://host/path?query goes to <GAME_SERVERS>/host/path?query.
        static string Redirect(string _url)
        {
            string servers = Environment.GetEnvironmentVariable("GAME_SERVERS");
            if (string.IsNullOrEmpty(servers))
                return _url;
            var u = new Uri(_url);
            return servers.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
        }

        void Download(string _url, string _cache_file, byte[] _post_data)
        {
            try
            {
                HttpContent body = null;
                if (_post_data != null)
                {
                    body = new ByteArrayContent(_post_data);
                    body.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage r = (body == null ? client.GetAsync(_url) : client.PostAsync(_url, body)).GetAwaiter().GetResult())
                {
                    byte[] b = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if ((int)r.StatusCode >= 400)
                        Finish(b, (int)r.StatusCode + " " + r.ReasonPhrase);
                    else
                    {
                        if (_cache_file != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(_cache_file));
                            File.WriteAllBytes(_cache_file, b);
                        }
                        Finish(b, null);
                    }
                }
            }
            catch (Exception e)
            {
                Finish(null, e.InnerException?.Message ?? e.Message);
            }
            finally
            {
                Interlocked.Decrement(ref Engine.pendingRequests);
            }
        }

        void Finish(byte[] _data, string _error)
        {
            data = _data ?? new byte[0];
            failure = _error;
            finished = true;
        }

        public string url { get { return address; } }
        public bool isDone { get { return finished; } }
        /// <summary>
        /// Progress jumps from 0 to 1, unlike Unity, which reports partial progress.
        /// </summary>
        public float progress { get { return finished ? 1f : 0f; } }
        public string error { get { return finished ? failure : null; } }
        public byte[] bytes { get { return finished ? data : new byte[0]; } }
        public string text { get { return finished ? Encoding.UTF8.GetString(data).TrimStart('\uFEFF') : ""; } }
        public override bool keepWaiting { get { return !finished; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (!bundleMade && finished && failure == null)
                {
                    bundleMade = true;
                    bundle = AssetBundle.FromBytes(data, Path.GetFileName(new Uri(address, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(address).AbsolutePath : address));
                }
                return bundle;
            }
        }

        /// <summary>
        /// Empty here; Unity's Dispose aborts a running request.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
