/*
 * Loads a story's asset bundles and keeps each loaded bundle in a dictionary keyed by
 * "folder/name", so repeated requests reuse it. GetAssetBundle is the single entry point. It
 * checks that dictionary, then probes streaming assets for bundled files, and otherwise downloads
 * from the server through Unity's WWW cache, reporting progress and errors through callbacks. The
 * higher-level loaders chain these calls through success callbacks, one bundle at a time. For a
 * book they load base resources, then the binary bundle, then optional offers; they also load
 * previews for a list of books, and chapters 1 to n with a per-chapter version choice saved into
 * the book's stored data. Init must run before any load, because it creates the dictionary.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;

public class BundlesManager : MonoBehaviour
{
    private class AssetBundleRef
    {
        public AssetBundle assetBundle = null;
        public string url;
        public AssetBundleRef(string strUrlIn)
        {
            url = strUrlIn;
        }
    }

    BundlesController BC;

    ServerManager SM;
    /// <summary>
    /// Maps "lowercased folder/name" to its loaded bundle. Entries are added when a load yields a
    /// bundle and removed by UnloadAssetBundle.
    /// </summary>
    Dictionary<string, AssetBundleRef> AssetBundlesRefs;

    public void Init(BundlesController _bc, ServerManager _sm)
    {
        BC = _bc;
        SM = _sm;
        AssetBundlesRefs = new Dictionary<string, AssetBundleRef>();
    }

    public void GetCoverBundleForBook(string _id, Action<AssetBundle> _mhadler)
    {
        // No progress callback is passed here; the load coroutines skip progress reporting when it
        // is null.
        string cover_bundle_name = SM.GetRelevantBundleName(_id, BundleTypeE.Preview);
        GetAssetBundle(_id, cover_bundle_name, _mhadler, null, null);
    }

    public void LoadInitBundlesForBook(string _id, bool _continue_chapter, Action<AssetBundle[]> _mhandler, 
                                       Action<float> _lhandler, Action<string> _err_handler)
    {
        float progress = 0f;
        List<AssetBundle> bundles = new List<AssetBundle>();
        
        BookLoadData data = GameController.instance.DataC.GetBookData(_id);
        AvailableBookInfo info = SM.getBookInfoByID(_id);

        string offer_version = info.Versions.OffersVersion;
        bool offers_available = !string.IsNullOrEmpty(offer_version);
        // Progress shares with offers: base resources take 0 to 0.70, the binary bundle 0.70 to
        // 0.85, and offers 0.85 to 1.0. Without offers, base resources take 0 to 0.85 and the
        // binary bundle 0.85 to 1.0.
        float offers_load_part = offers_available ? 0.15f : 0f;

        GetAssetBundle(_id, SM.GetRelevantBundleName(_id, BundleTypeE.BaseResources),
            (AssetBundle _br_bundle) => {
                bundles.Add(_br_bundle);
                // Continuing an already downloaded book keeps its saved binary version. A fresh
                // start or a first download uses the server's current version.
                string bin_version = string.Empty;
                if (data.isBookWasDownloaded())
                {
                    if (_continue_chapter)
                    {
                        bin_version = data.GetBinVersion();
                    }
                    else
                    {
                        bin_version = info.Versions.BinVersion;
                    }
                }
                else
                {
                    bin_version = info.Versions.BinVersion;
                }

                GetAssetBundle(_id, SM.GetRelevantBundleName(_id, BundleTypeE.Bin, -1, bin_version),
                    (AssetBundle _bin_bundle) => {
                        
                        // A first download initialises the stored book data with this version, and
                        // later loads overwrite the saved binary version. Either way the data is
                        // stored before the next step.
                        bool first_download = !data.isBookWasDownloaded();
                        if (first_download)
                        {
                            data.InitFirstDownload(bin_version);
                            GameController.instance.DataC.SetBookData(_id, data);
                        }
                        else
                        {
                            data.UpdateBinVersion(bin_version);
                        }

                        bundles.Add(_bin_bundle);
                        GameController.instance.DataC.SetBookData(_id, data);
                        
                        if (offers_available) // USE OFFERS
                        {
                            GetAssetBundle(_id, SM.GetRelevantBundleName(_id, BundleTypeE.Offers, -1, offer_version),
                                (AssetBundle _offers_bundle) =>
                                {
                                    bundles.Add(_offers_bundle);
                                    // The result array always lists base resources, then the
                                    // binary bundle, then offers when present.
                                    _mhandler.Invoke(bundles.ToArray());
                                }, 
                                (float _p) =>
                                {
                                    progress = 0.85f + offers_load_part * _p;
                                    _lhandler.Invoke(progress);
                                }, _err_handler);
                        }
                        else
                        {
                            _mhandler.Invoke(bundles.ToArray());
                        }
                    },
                    (float _p) =>
                    {
                        progress = 0.85f - offers_load_part + 0.15f * _p;
                        _lhandler.Invoke(progress);
                    }, _err_handler);
            },
            (float _p) =>
            {
                progress = (0.85f - offers_load_part) * _p;
                _lhandler.Invoke(progress);
            }, _err_handler);
    }

    public void LoadAllPreviewBundles(List<AvailableBookInfo> _books,
     Action<List<AvailableBookInfo>> _handler, Action<string> _err_handler)
    {
        // Loads previews one book at a time and calls _handler once, with the same list, after the
        // last book. _books must hold at least one book, because index 0 is read first. An error
        // stops the chain, since the next step starts only from the success callback.
        _loadPreviewBundlesChain(_books, 0, _handler, _err_handler);
    }

    void _loadPreviewBundlesChain(List<AvailableBookInfo> _books, int _cur_ind, Action<List<AvailableBookInfo>> _handler,
                                  Action<string> _err_handler)
    {
        AvailableBookInfo cur_book = _books[_cur_ind];
        GetAssetBundle(cur_book.UID, SM.GetRelevantBundleName(cur_book.UID, BundleTypeE.Preview),
            (AssetBundle _preview_bundle) =>
            {
                // The loaded bundle is attached to the book's preview info before the cover is
                // read from it.
                cur_book.PreviewInfo.PreviewBundle = _preview_bundle;
                cur_book.PreviewInfo.GetPreviewCover();
                if (_cur_ind == _books.Count - 1)
                {
                    _handler.Invoke(_books);
                }
                else
                {
                    _cur_ind++;
                    _loadPreviewBundlesChain(_books, _cur_ind, _handler, _err_handler);
                }
            }, null, _err_handler);
    }
    /// <summary>
    /// Loads one chapter, then recurses into the next until _last_chapter is reached, choosing
    /// which version of each chapter to fetch and recording it in the book's saved data. Chapters
    /// are numbered from 1, so the asset-grid entry for chapter n is Chapters[n - 1].
    /// </summary>
    void _loadChapterBundlesChain(string _id, bool _continue_chapter, int _cur_chapter_n, int _last_chapter, List<AssetBundle> _bundles, 
                                  Action<List<AssetBundle>> _handler, Action<float> _lhandler, Action<string> _err_handler)
    {
        BookLoadData data = GameController.instance.DataC.GetBookData(_id);
        string version = data.GetChapterVersion(_cur_chapter_n);
        bool its_last_chapter_to_dwn = _cur_chapter_n == _last_chapter;
        bool need_to_update = false;

        Debug.Log(string.Format("_loadChapterBundlesChain _cur_chapter_n = {0}, _last_chapter = {1}", _cur_chapter_n, _last_chapter));

        AvailableBookInfo info = SM.getBookInfoByID(_id);

        Debug.Log("сохранённая версия = " + version);

        // The first time, the stored asset grid is initialised from the current grid; otherwise it
        // is checked against the current grid before any comparison.
        AJGridAssetJSON new_grid = BC.GetAssetsGridFile();

        if (data.IsAssetsGridV2Set())
        {
            data.CheckAssetsGridV2Size(new_grid);
        }
        else
        {
            data.SetAssetsGridV2(new_grid);
        }

        // Tester builds always start from the server's current binary version.
        if (GameController.BuildForTesters)
        {
            version = info.Versions.BinVersion;
        }

        // Version choice applies when not continuing, or when the last chapter has no saved
        // version yet. Then a saved version that differs from the server's is replaced, always for
        // the last chapter and for earlier chapters only if their asset grid changed. When
        // continuing a chapter whose version is saved, the saved versions are kept.
        if (!_continue_chapter || string.IsNullOrEmpty(data.GetChapterVersion(_last_chapter)))
        {
            string bin_version = info.Versions.BinVersion;
            if (bin_version != version)
            {
                Debug.Log("сохранённая версия нерелевантна");
                if (!its_last_chapter_to_dwn)
                {
                    Debug.Log("некрайняя глава, поэтому сравниваем");
                    Debug.Log("текущая сетка ассетов " + JsonUtility.ToJson(data.GetAssetGridV2()));
                    Debug.Log("новая сетка ассетов " + JsonUtility.ToJson(new_grid));
                    need_to_update = !data.isChapterGridsEqual(_cur_chapter_n, new_grid.Chapters[_cur_chapter_n - 1]);

                    if (need_to_update)
                    {
                        Debug.Log("сетка ассетов не совпадает, поэтому берём релевантную");
                        version = bin_version;
                    }
                    else
                    {
                        Debug.Log("сетка ассетов совпдает, поэтому берём сохранённую верисю");
                    }
                }
                else
                {
                    version = bin_version;
                    need_to_update = true;
                }
            }
        }

        GetAssetBundle(_id, SM.GetRelevantBundleName(_id, BundleTypeE.Chapter, _cur_chapter_n, version),
            (AssetBundle _chapter_bundle) =>
            {
                bool update_full_ver_list = need_to_update;

                _bundles.Add(_chapter_bundle);
                // Progress goes by chapter count: with 4 chapters, finishing chapter 2 reports
                // 0.5.
                float part = (float)_cur_chapter_n / _last_chapter;
                _lhandler.Invoke(part);

                // A chapter's version is saved only the first time it loads. Later changes go
                // through UpdateChapterVersionWithGrid.
                if (string.IsNullOrEmpty(data.GetChapterVersion(_cur_chapter_n)))
                {
                    data.SetChapterVersion(_cur_chapter_n, version);
                }

                // The book data is stored once the final chapter has loaded, just before the
                // handler receives all bundles in chapter order.
                if (its_last_chapter_to_dwn)
                {
                    if (update_full_ver_list)
                    {
                        data.UpdateChapterVersionWithGrid(_cur_chapter_n, version, new_grid.Chapters[_cur_chapter_n - 1].Copy());
                    }
                    GameController.instance.DataC.SetBookData(_id, data);
                    _handler.Invoke(_bundles);
                }
                else
                {
                    if (update_full_ver_list)
                    {
                        // Saves the new version together with a copy of that chapter's new grid
                        // entry.
                        data.UpdateChapterVersionWithGrid(_cur_chapter_n, version, new_grid.Chapters[_cur_chapter_n - 1].Copy());
                        GameController.instance.DataC.SetBookData(_id, data);
                    }
                    _cur_chapter_n++;
                    _loadChapterBundlesChain(_id, _continue_chapter, _cur_chapter_n, _last_chapter, _bundles, _handler, _lhandler, _err_handler);
                }
            },
            (float _p) =>
            {
                // Each chapter owns an equal slice of the bar. With 4 chapters, chapter 2 at 50%
                // reports 0.25 + 0.25 × 0.5 = 0.375.
                float part = (((float)(_cur_chapter_n - 1) / _last_chapter)) + (((1f / _last_chapter)) * _p);
                _lhandler.Invoke(part);
            }, _err_handler);
    }

    public void LoadChapterBundles(string _id, int _n, bool _cont_chapter, Action<List<AssetBundle>> _mhandler,
                                   Action<float> _lhandler, Action<string> _err_handler)
    {
        List<AssetBundle> bundles = new List<AssetBundle>();

        // Always starts at chapter 1, so every chapter up to _n is loaded in order, not only
        // chapter _n.
        int ch_begin = 1;
        int ch_end = _n;
        _loadChapterBundlesChain(_id, _cont_chapter, ch_begin, ch_end, bundles, _mhandler, _lhandler, _err_handler);
    }

    string GetStreamAssetsPath(string _url)
    {
        string path;
        // On Android, streaming assets sit inside the APK, so they are addressed with a jar:file
        // URL into its assets folder. Other platforms use a plain path under
        // Application.streamingAssetsPath.
        if (Application.platform == RuntimePlatform.Android)
        {
            path = "jar:file://" + Application.dataPath + "!/assets/" + _url;
        }
        else
        {
            path = Path.Combine(Application.streamingAssetsPath, _url);
        }
        return path;
    }

    void IsFileExistInStreamingAssets(string _path, Action<bool> _handler)
    {
        // Streaming assets are probed only when the local-stories flag is on or the path contains
        // one of these bundle prefixes. Any other bundle is reported missing at once and goes
        // straight to the server.
        if (GameController.LoadLocalStoriesJSON ||
           _path.Contains("baseresources_") ||
           _path.Contains("preview_") ||
           _path.Contains("bin_") ||
           _path.Contains("chapter1_") ||
           _path.Contains("chapter2_") ||
           _path.Contains("offers_")
           )
        {
            StartCoroutine(CheckStreamAssetFileOnAndroid(_path, _handler));
        }
        else
        {
            _handler.Invoke(false);
        }
    }

    /// <summary>
    /// Existence is tested by requesting the file and treating any error as absence; this coroutine
    /// runs on every platform.
    /// </summary>
    IEnumerator CheckStreamAssetFileOnAndroid(string _path, Action<bool> _handler)
    {
        WWW www = new WWW(_path);
        yield return www;
        _handler.Invoke(string.IsNullOrEmpty(www.error));
        www.Dispose();
    }

    public void GetAssetBundle(string _folder_id, string _name, Action<AssetBundle> _mhandler, Action<float> _lhandler, Action<string> _err_handler)
    {
        // The folder is lowercased, so ids that differ only in case share one cache key and one
        // path.
        _folder_id = _folder_id.ToLower();
        string url = string.Format("{0}/{1}", _folder_id, _name);

        // Caches every non-null result under url, replacing any older entry. The result is always
        // forwarded to _mhandler, null included.
        Action<AssetBundle> _wrapper = (AssetBundle _ab) => {
            if (_ab != null)
            {
                AssetBundleRef abRef = new AssetBundleRef(url);
                abRef.assetBundle = _ab;
                if (AssetBundlesRefs.ContainsKey(url))
                {
                    AssetBundlesRefs[url] = abRef;
                }
                else
                {
                    AssetBundlesRefs.Add(url, abRef);
                }
            }

            _mhandler.Invoke(_ab);
        };

        // A cached bundle is handed over synchronously, before GetAssetBundle returns. The other
        // paths call back later from a coroutine.
        if (AssetBundlesRefs.ContainsKey(url) && AssetBundlesRefs[url].assetBundle != null)
        {
            _mhandler.Invoke(AssetBundlesRefs[url].assetBundle);
            return;
        }

        string stream_assets_path = GetStreamAssetsPath(url);

        IsFileExistInStreamingAssets(stream_assets_path, (bool _exist_in_stream_assets) =>
        {
            Debug.Log("GetAssetBundle sa " + stream_assets_path + ", exist = " + _exist_in_stream_assets);
            if (_exist_in_stream_assets)
            {
                StartCoroutine(LoadAssetBundleFromStreamAssets(stream_assets_path, _wrapper, _lhandler, _err_handler));
            }
            else
            {
                // The server URL is the bundle root followed directly by "folder/name", with no
                // separator added here.
                string server_url = SM.GetBundleRootUrl() + url;
                Debug.Log("GetAssetBundle _url " + server_url);
                StartCoroutine(LoadAssetBundleFromURLOrCache(server_url, _wrapper, _lhandler, _err_handler));
            }
        });
    }

    IEnumerator LoadAssetBundleFromStreamAssets(string _path, Action<AssetBundle> _mhandler, Action<float> _lhandler, Action<string> _err_handler)
    {
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(_path);
        // Progress is reported every frame while the file loads, then 1.0 once it finishes. The
        // request's bundle, which may be null, then goes to _mhandler.
        while (!request.isDone)
        {
            if (_lhandler != null)
            {
                _lhandler.Invoke(request.progress);
            }
            yield return null;
        }

        yield return request;
        if (_lhandler != null)
        {
            _lhandler.Invoke(1.0f);
        }
        _mhandler.Invoke(request.assetBundle);
    }

    System.Collections.IEnumerator LoadAssetBundleFromURLOrCache(string _path, Action<AssetBundle> _mhandler, Action<float> _lhandler, Action<string> _err_handler)
    {
        // Wait for the Caching system to be ready
        while (!Caching.ready)
        {
            yield return null;
        }

        // Load the AssetBundle file from Cache if it exists with the same version or download and store it in the cache
        using (WWW www = WWW.LoadFromCacheOrDownload(_path, 1))
        {
            // The cache version is always 1, so a stored copy is reused for as long as the URL
            // stays the same. Progress 1.0 is reported even when the download fails.
            while (!www.isDone)
            {
                if (_lhandler != null)
                {
                    _lhandler.Invoke(www.progress);
                }
                yield return null;
            }

            yield return www;
            if (_lhandler != null)
            {
                _lhandler.Invoke(1.0f);
            }

            // A transport error and a download that yields no bundle both go to _err_handler with
            // the URL appended. Only a real bundle reaches _mhandler.
            if (www.error != null)
            {
                _err_handler.Invoke(www.error + "\n" + www.url);
            }
            else if (www.assetBundle == null)
            {
                _err_handler.Invoke("damaged asset bundle\n" + www.url);
            }
            else
            {
                _mhandler.Invoke(www.assetBundle);
            }
        }
    }

    /// <summary>
    /// Null is ignored. Otherwise the dictionary entry holding this bundle is dropped, so the next
    /// request loads it again, and Unload(true) also destroys any assets already loaded from it.
    /// </summary>
    public void UnloadAssetBundle(AssetBundle _bundle)
    {
        if (_bundle == null)
        {
            return;
        }
        string key = string.Empty;
        foreach (var kvp in AssetBundlesRefs)
        {
            if (kvp.Value.assetBundle == _bundle)
            {
                key = kvp.Key;
            }
        }
        if (key != string.Empty)
        {
            AssetBundlesRefs.Remove(key);
        }
        _bundle.Unload(true);
    }
}
