/*
 * Downloads the story catalogue, keeps what it parsed, builds bundle names and server URLs from
 * it, and posts purchase receipts to validator endpoints. Init must store BM before
 * GetIndexBooksData runs, because that method's callbacks use it. GetIndexBooksData fetches
 * stories.json and fills JSONData, AvailableBooks and GenreLines. It then goes through BM to load
 * the preview bundles and the "newgenres" bundle, which ParseNewGenresAB turns into NewGenresInfo.
 * The lookup methods read these lists, which stay null until that load has finished. The two
 * validation methods share one pattern: each branch of both callbacks ends by calling the caller's
 * handler with one shared result object.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ServerManager : MonoBehaviour {

    /// <summary>
    /// Common prefix for every URL built here except the two validator endpoints.
    /// </summary>
    public const string SERVER_URL = "http://www.content.example/";

    /// <summary>
    /// Genre rows from stories.json, with the recent-books row at index 0; GetGenresList overwrites
    /// that slot on every call.
    /// </summary>
    private List<ServerGenreData> GenreLines;
    /// <summary>
    /// Built from stories.json, then replaced by the list BM hands back once the preview bundles
    /// have loaded.
    /// </summary>
    private List<AvailableBookInfo> AvailableBooks;
    private List<NewGenreData> NewGenresInfo;
    private BundlesManager BM;
    /// <summary>
    /// Last parsed stories.json; its NewGenresVersion names the newgenres bundle to fetch.
    /// </summary>
    public ServerStoriesJSONData JSONData;

    public void Init(BundlesManager _bm)
    {
        BM = _bm;
    }

    /// <summary>
    /// In release mode the result is SERVER_URL + "android/release/"; in debug mode the last
    /// segment is "debug/". The platform segment is fixed.
    /// </summary>
    public string GetBundleRootUrl()
    {
        var folder = "release/";
        if (GameController.instance.IsDBGModeActive())
            folder = "debug/";
		var platform = "android/";
		var url = SERVER_URL + platform + folder;

        return url;
    }

    /// <summary>
    /// Same debug/release choice as GetBundleRootUrl, but with no platform segment.
    /// </summary>
    public string GetStoriesJSONRootUrl()
    {
        var folder = "release/";
        if (GameController.instance.IsDBGModeActive())
            folder = "debug/";
        return SERVER_URL + folder;
    }

    /// <summary>
    /// Example: _id "Book1", type Preview, _n -1 and PreviewVersion "3" give "book1_preview_v3".
    /// Type Chapter with _n 2 and _version "5" gives "v5/book1_chapter2_v5". The book is looked up
    /// even when _version is supplied.
    /// </summary>
    public string GetRelevantBundleName(string _id, BundleTypeE _type, int _n = -1, string _version = "")
    {
        // An _n of -1 adds no number suffix; any other value is appended directly after the type
        // name.
        string base_name = _id.ToLower() + "_" + _type.ToString().ToLower() + (_n != -1 ? _n.ToString() : string.Empty);
        BookVersionInfo book_version_info = getBookInfoByID(_id).Versions;
        if(_version == string.Empty)
        {
            switch(_type)
            {
                case BundleTypeE.BaseResources: _version = book_version_info.BaseResourcesVersion; break; 
                case BundleTypeE.Preview: _version = book_version_info.PreviewVersion; break; 
                case BundleTypeE.Offers: _version = book_version_info.OffersVersion; break;
                // Bin, Chapter and any other type not listed take BinVersion.
                default: _version = book_version_info.BinVersion; break;
            }
        }
        var result = base_name + "_v" + _version;
        
        // если данный файл бинарный бандл или чаптер, то в имя папки добавляем версию
        if(_type == BundleTypeE.Bin || _type == BundleTypeE.Chapter)
            result = "v" + _version + "/" + result;
        return result;
    }

    /// <summary>
    /// List.Find returns the first book with this UID, or the type's default value when none
    /// matches.
    /// </summary>
    public AvailableBookInfo getBookInfoByID(string _uid)
    {
        return AvailableBooks.Find((AvailableBookInfo _b) => { return _b.UID == _uid; });
    }

    /// <summary>
    /// Collects UIDs of books whose first weekly-update entry was not -1 when stories.json was
    /// parsed.
    /// </summary>
    public List<string> GetBooksInProgress()
    {
        List<string> result = new List<string>();
        foreach (var item in AvailableBooks)
        {
            if (item.UpdatesWeekly)
            {
                result.Add(item.UID);
            }
        }
        return result;
    }

    /// <summary>
    /// The language is fixed, so the text asset loaded is "localiz-russian". Each category also
    /// gets the sprite named "sprite-" plus its ID. NewGenresInfo is rebuilt from scratch on every
    /// call. AssetBundle.LoadAsset returns null for a missing sprite, which leaves BckgSprite null.
    /// </summary>
    public void ParseNewGenresAB(AssetBundle _ab)
    {
        var lang = "russian";
        TextAsset file_asset = _ab.LoadAsset<TextAsset>("localiz-" + lang);
        NewGenreLFile localiz = JsonUtility.FromJson<NewGenreLFile>(file_asset.text);
        NewGenresInfo = new List<NewGenreData>();
        foreach (var ngi in localiz.Categories)
        {
            var bc_name = "sprite-" + ngi.ID;
            NewGenreData newd = new NewGenreData();
            newd.ID = ngi.ID;
            newd.Name = ngi.Name;
            newd.BckgSprite = _ab.LoadAsset<Sprite>(bc_name);
            NewGenresInfo.Add(newd);
        }
    }

    /// <summary>
    /// Loading progress is set to 0.7 once the JSON arrives and to 0.95 once the newgenres bundle
    /// arrives. _handler fires only after both bundle steps succeed; each failure path reports
    /// through _err_handler.
    /// </summary>
    public void GetIndexBooksData(GameLoadingScreenUI _loading_ui, Action<ServerGenreData[]> _handler, Action<string> _err_handler)
    {
        string random_conn_number = string.Empty;
        // Random.Range with integers excludes its upper bound, so each piece is a 7-digit number
        // from 1000000 to 7999999. Two pieces give a 14-digit query value, which makes each
        // request URL differ.
        random_conn_number += UnityEngine.Random.Range(1000000, 8000000).ToString();
        random_conn_number += UnityEngine.Random.Range(1000000, 8000000).ToString();
        var url = GetStoriesJSONRootUrl() + "stories.json" + "?cr=" + random_conn_number;
        var request = new ServerGetRequest();
        request.StartAsync(url, // params
            (string _result) => // response
            {
                if (!string.IsNullOrEmpty(_result))
                {
                    ServerStoriesJSONData data = JsonUtility.FromJson<ServerStoriesJSONData>(_result);
                    JSONData = data;

                    Debug.Log("got stories.json file" + _result);
                    if (_loading_ui != null)
                    {
                        _loading_ui.SetLoadingLevel(0.7f);
                    }

                    if (data != null)
                    {
                        AvailableBooks = new List<AvailableBookInfo>();
                        for (int i = 0; i < data.Books.Length; ++i)
                        {
                            ServerBookData book_data = data.Books[i];
                            AvailableBookInfo abi = new AvailableBookInfo();
                            var profile = book_data.Profiles.Public;
                            abi.Versions = profile.Versions;
                            abi.UID = book_data.UniqueID;
                            abi.PreviewInfo = new BookPreviewInfo();
                            // -1 in the first slot marks a book without weekly updates, so the
                            // array must hold at least one element.
                            abi.UpdatesWeekly = book_data.UpdatesWeekly[0] != -1;
                            abi.UpdateWeeklyDays = book_data.UpdatesWeekly;
                            abi.New = book_data.New;
                            // A book whose MinClientVersion is above this build's number is still
                            // listed, but flagged as not ready.
                            abi.IsReadyForThisClientVersion = GameController.BuildNumber >= book_data.MinClientVersion;
                            abi.DiamondsForUnlock = book_data.DiamondsForUnlock;
                            // Unlocking for diamonds is enabled only for a positive price; zero or
                            // less disables it.
                            abi.UnlockingForDiamonds = book_data.DiamondsForUnlock > 0;
                            abi.Profile = new AvailableBookProfile(book_data);
                            AvailableBooks.Add(abi);
                        }

                        // The array is copied into a List so the recent-books row can be inserted
                        // in front.
                        GenreLines = new List<ServerGenreData>(data.Genres);
                        // add 'last books' link
                        GenreLines.Insert(0, GameController.instance.DataC.GetRecentBooks());

                        // Step two of three: the preview bundles load first, and the newgenres
                        // bundle is requested only from their success callback.
                        BM.LoadAllPreviewBundles(
                            AvailableBooks, // params 
                            (List<AvailableBookInfo> _books) => // handler
                            {
                                BM.GetAssetBundle(
                                    "newgenres", // param
                                    "newgenres_v" + JSONData.NewGenresVersion, // param
                                    (AssetBundle _newgenres_ab) => 
                                    {
                                        // handler
                                        if (_loading_ui != null)
                                        {
                                            _loading_ui.SetLoadingLevel(0.95f);
                                        }
                                        ParseNewGenresAB(_newgenres_ab);
                                        // Genres are parsed before AvailableBooks is swapped, so
                                        // both are set by the time _handler runs.
                                        AvailableBooks = _books;
                                        // ToArray hands the caller a snapshot, whereas
                                        // GetGenresList returns the live list.
                                        _handler(GenreLines.ToArray());
                                    },
                                    null,
                                    _err_handler
                                );
                            }, // handler
                            _err_handler // err handler
                        );
                    }
                    else
                    {
                        // An empty response and a null parse result are both reported as the same
                        // message.
                        _err_handler("stories parse error");
                    }
                }
                else
                {
                    _err_handler("stories parse error");
                }
            }, // response
            _err_handler // error handler
        );
    }

    /// <summary>
    /// Returns the matching NewGenreData or default rather than a bool, and needs ParseNewGenresAB
    /// to have run.
    /// </summary>
    public NewGenreData IsNewGenreExist(string _id)
    {
        return NewGenresInfo.Find((NewGenreData _genre) => { return _genre.ID == _id; });
    }

    /// <summary>
    /// Posts the receipt string unchanged. result stays 0 unless the server answers with result 1,
    /// in which case bid and product_id are copied too. Any other answer, bad JSON, an empty body
    /// or a transport error sets only error.
    /// </summary>
    public void BeginItunesValidationProcess(string _receipt, Action<ServerIAPValidationResult> _handler)
    {
        var url = "https://www.validator.example/composer/itunes-validator.php";
        var request = new ServerPostRequest();
        var _result_data = new ServerIAPValidationResult();
        _result_data.result = 0;

        request.StartAsync(url, _receipt, // params
            (string _response) => // response
            {
                if (!string.IsNullOrEmpty(_response))
                {
                    Debug.Log(_response);
                    ServerIAPValidationResult answer;
                    // The catch maps malformed JSON to null, so it is reported as "invalid json:"
                    // followed by the raw response instead of throwing.
                    try{
                        answer = JsonUtility.FromJson<ServerIAPValidationResult>(_response);
                    }catch{
                        answer = null;
                    }
                    if(answer != null)
                    {
                        if(answer.result == 1)
                        {
                            _result_data.result = 1;
                            _result_data.bid = answer.bid;
                            _result_data.product_id = answer.product_id;
                        }
                        else
                        {
                            _result_data.error = answer.error;
                        }
                    }
                    else
                    {
                        _result_data.error = "invalid json: " + _response;
                    }
                    _handler(_result_data);
                }
                else
                {
                    _result_data.error = "json string is empty";
                    _handler(_result_data);
                }
            },
            (string _error) => // error
            {
                _result_data.result = 0;
                _result_data.error = _error;
                _handler(_result_data);
            }, // error handler
            string.Empty
        );
    }

    /// <summary>
    /// Follows the same flow as BeginItunesValidationProcess, but on success copies only result;
    /// bid and product_id stay unset.
    /// </summary>
    public void BeginGPlayValidationProcess(string _receipt, string _item_id, Action<ServerIAPValidationResult> _handler)
    {
        var url = "https://www.validator.example/composer/gplay-validator.php";
        var request = new ServerPostRequest();
        var _result_data = new ServerIAPValidationResult();
        _result_data.result = 0;
        request.StartAsync(url, _receipt, // params
            (string _response) => // response
            {
                if (!string.IsNullOrEmpty(_response))
                {
                    Debug.Log(_response);
                    ServerIAPValidationResult answer;
                    try{
                        answer = JsonUtility.FromJson<ServerIAPValidationResult>(_response);
                    }catch{
                        answer = null;
                    }
                    if(answer != null)
                    {
                        if(answer.result == 1)
                        {
                            _result_data.result = 1;
                        }
                        else
                        {
                            _result_data.error = answer.error;
                        }
                    }
                    else
                    {
                        _result_data.error = "invalid json: " + _response;
                    }
                    _handler(_result_data);
                }
                else
                {
                    _result_data.error = "json string is empty";
                    _handler(_result_data);
                }
            },
            (string _error) => // error
            {
                _result_data.result = 0;
                _result_data.error = _error;
                _handler(_result_data);
            }, // error handler
            _item_id
        );
    }

    /// <summary>
    /// Refreshes slot 0 before returning the live list itself, so callers that change it change
    /// GenreLines. Needs GetIndexBooksData to have finished.
    /// </summary>
    public List<ServerGenreData> GetGenresList()
    {
        GenreLines[0] = GameController.instance.DataC.GetRecentBooks();  // refresh 'last books' link
        return GenreLines;
    }

    /// <summary>
    /// Example: UID "Book1" with BinVersion "4" gives SERVER_URL + "book1/AssetsByChapters_4.json".
    /// </summary>
    private string GetURLForAB_AssetByChaptersFile(AvailableBookInfo _abi)
    {
        return SERVER_URL + _abi.UID.ToLower() + "/" + "AssetsByChapters_" + _abi.Versions.BinVersion + ".json";
    }
}
