/*
 * Loads a book's asset bundles and exposes their contents to the rest of the game. LoadBook
 * fetches the UI/music bundle, the bin bundle and an optional offer bundle through BundlesManager,
 * then parses the book-wide JSON (meta, base, per-chapter asset grid, shared strings) and caches
 * music clips. LoadChapter must come after it: it fetches the chapter bundles, parses that
 * chapter's flow and strings, and indexes the character sprites. Lookups for locations, idle
 * sounds and atlases map an asset AID to the earliest chapter listing it in the grid, then load
 * from that chapter's bundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Newtonsoft.Json;

public class BundlesController : MonoBehaviour {

	/// <summary>
	/// Singleton set in Awake; any later instance destroys its own GameObject.
	/// </summary>
	public static BundlesController instance = null;

	public BundlesManager BM;
	public ServerManager SM;

	/// <summary>
	/// Set by LoadBook; LoadChapter reads it to decide whether the book must be reloaded without
	/// chapter continuation first.
	/// </summary>
	bool InitLoadWasContinuingChapter = false;
	AssetBundle CurrentBinBundle = null;
	AssetBundle CurrentBRBundle = null;
	AssetBundle CurrentOfferBundle = null;
	AssetBundle CurrentChapterBundle = null;
	/// <summary>
	/// All chapter bundles from the last LoadChapter, in the order returned;
	/// GetAssetBundleByChapterN reads position n-1 as chapter n.
	/// </summary>
	List<AssetBundle> AllChaptersBundles = null;

	AJLinkerOutputBase BaseJSONFile;
	AJLinkerOutputChapterFlow CurrentChapterFlow;

	AJLocalizInJSONFile SharedStrings;
	AJLocalizInJSONFile CurrentChapterStrings;

	Dictionary<string, AudioClip> BookMusic;
	/// <summary>
	/// Sprite name to sprite for every character that can appear up to the current chapter; the
	/// first sprite loaded under a name wins.
	/// </summary>
	Dictionary<string, Sprite> CurrentChapterCharacters;

	/// <summary>
	/// Per-chapter lists of character and location AIDs, read from Bin/AssetsByChapters.json;
	/// chapter n is at index n-1.
	/// </summary>
	AJGridAssetJSON AssetsByChapterGrid;

	string CurrentBookUID;

	public AJLinkerMeta Meta;


	AudioClip PrevLocationIdle;
	Sprite PrevLocationImage;



    //Awake is always called before any Start functions
    void Awake() {
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            // Returning here skips Init, so the managers are set up once, by the instance that
            // survives.
            Destroy(gameObject);
            return;
        }

		Init();
	}

	public void Init() {
		// SM is initialized first because BM.Init receives SM.
		SM.Init(BM);
		BM.Init(this, SM);
	}

	public bool IsBookLoaded() {
		return CurrentChapterBundle != null;
	}

	public void UnloadAllAssetBundles() {
		BM.UnloadAssetBundle(CurrentBinBundle);
		BM.UnloadAssetBundle(CurrentBRBundle);
		BM.UnloadAssetBundle(CurrentOfferBundle);
		if (AllChaptersBundles != null) {
			for (int i = 0; i < AllChaptersBundles.Count; i++) {
				BM.UnloadAssetBundle(AllChaptersBundles[i]);
			}
		}
	}

	/// <summary>
	/// Loading the same book again keeps the bundles already loaded; switching to a different book
	/// unloads them first. Progress is forwarded to _lhandler, errors to _err_handler, and
	/// _rhandler(true) runs after all book-wide data is parsed.
	/// </summary>
	public void LoadBook(string _id, bool _continue_chapter, Action<bool> _rhandler, Action<float> _lhandler, Action<string> _err_handler) {
		Debug.Log("LoadBook " + _id + " " + _continue_chapter);

		if (!string.IsNullOrEmpty(CurrentBookUID) && 
			CurrentBookUID != _id) {
			UnloadAllAssetBundles();
		}

		CurrentBookUID = _id;

		InitLoadWasContinuingChapter = _continue_chapter;

		BM.LoadInitBundlesForBook( _id, _continue_chapter, (AssetBundle[] _bundles) => {
			Debug.Log("LoadBook finished");
			// The manager's result is read by position: 0 is the UI/music bundle, 1 the bin
			// bundle, and an optional 2 is the offer bundle.
			CurrentBRBundle = _bundles[0];
			CurrentBinBundle = _bundles[1];
			if (_bundles.Length > 2) {
				CurrentOfferBundle = _bundles[2];
			} else {
				CurrentOfferBundle = null;
			}

			// Every GetJSONFileString(true, ...) call reads from CurrentBinBundle, so these lines
			// must run after the bundles above are assigned.
			Meta = JsonConvert.DeserializeObject<AJLinkerMeta>( GetJSONFileString(true, "Bin/Meta.json") );
			BaseJSONFile = JsonConvert.DeserializeObject<AJLinkerOutputBase>( GetJSONFileString(true, "Bin/Base.json") );
			AssetsByChapterGrid = JsonConvert.DeserializeObject<AJGridAssetJSON>( GetJSONFileString(true, "Bin/AssetsByChapters.json") );
			SharedStrings = JsonConvert.DeserializeObject<AJLocalizInJSONFile>( GetJSONFileString(true, string.Format("Bin/SharedStrings/{0}.json", LocalizController.instance.GetCurrentLanguage())) );

			BookMusic = new Dictionary<string, AudioClip>();
			// Enum values 1 through 5 of EMusicType are loaded; each lowercased name is both the
			// dictionary key and the asset name in the UI/music bundle.
			for (int i = 1; i < 6; i++) {
				string _av_music_name = ( (EMusicType)i ).ToString().ToLower();
				BookMusic.Add(_av_music_name, CurrentBRBundle.LoadAsset<AudioClip>( _av_music_name ) );
			}

			BOffersBookData offer_data_for_the_current_book = null;
			if (CurrentOfferBundle != null) {
				offer_data_for_the_current_book = JsonConvert.DeserializeObject<BOffersBookData>( CurrentOfferBundle.LoadAsset<TextAsset>( "offers_data" ).text );
			}

			// Null is passed when the book has no offer bundle.
			GameController.instance.BOffersC.InitializeBookOffersData( offer_data_for_the_current_book );



			_rhandler(true);
		}, (float _progress) => {
			_lhandler(_progress);
		}, _err_handler ); 
	}

	public void LoadChapter(int _chapter_n, bool _continue_chapter, Action<bool> _rhandler, Action<float> _lhandler, Action<string> _err_handler) {
		Debug.Log("LoadChapter " + _chapter_n + " " + _continue_chapter);


		// Replaced on every call, so only the chapters from this call remain addressable by
		// GetAssetBundleByChapterN.
		AllChaptersBundles = new List<AssetBundle>();

		// Runs only after CurrentChapterBundle is set, because GetJSONFileString(false, ...) reads
		// from it.
		Action _init_after_loading = delegate () {
			CurrentChapterFlow = JsonConvert.DeserializeObject<AJLinkerOutputChapterFlow>( GetJSONFileString(false, string.Format("Chapter{0}/Flow.json", _chapter_n)) );
			CurrentChapterStrings = JsonConvert.DeserializeObject<AJLocalizInJSONFile>( GetJSONFileString(false, string.Format("Chapter{0}/Strings/{1}.json", _chapter_n, LocalizController.instance.GetCurrentLanguage())) );


			CurrentChapterCharacters = new Dictionary<string, Sprite>();
			// Covers chapters 1 through _chapter_n, so sprites of characters introduced in earlier
			// chapters are also available.
			List<AJMetaCharacterData> possible_characters = GetPossibleCharactersOfThisChapter(_chapter_n);
			for (int i = 0; i < possible_characters.Count; i++) {
				Sprite[] char_sprites = GetAllSpritesFromChAtlas(possible_characters[i]); 
				for (int u = 0; u < char_sprites.Length; u++) {
					if ( !CurrentChapterCharacters.ContainsKey( char_sprites[u].name ) ) {
						CurrentChapterCharacters.Add( char_sprites[u].name, char_sprites[u] );
					} 
				}
			}
		};	

		Action _load_chapter = delegate() {
			BM.LoadChapterBundles( CurrentBookUID, _chapter_n, _continue_chapter, (List<AssetBundle> _bundles) => {
				Debug.Log("LoadChapter finished");

				for (int i = 0; i < _bundles.Count; i++) {
					// The last bundle in the list is taken as the bundle of the requested chapter;
					// its JSON is read from it.
					if (i == _bundles.Count - 1) {
						CurrentChapterBundle = _bundles[i];
					}
					AllChaptersBundles.Add( _bundles[i] );
				}
				_init_after_loading();
				_rhandler(true);
			}, (float _progress) => {
				_lhandler(_progress);
			}, _err_handler );		
		};


		// When the book was opened to continue a chapter and this load is not a continuation, the
		// book is reloaded with continuation off first; that call also clears
		// InitLoadWasContinuingChapter. Its progress is ignored and the chapter load starts in its
		// success callback.
		if (!_continue_chapter && InitLoadWasContinuingChapter) {
			Debug.Log("При входе в книгу было продолжение главы, поэтому надо обновить bin-бандл");
			LoadBook( CurrentBookUID, false, (bool success) => {
				_load_chapter();
			}, (float _progress) => {
			}, _err_handler );
		} else {
			_load_chapter();
		}
	}

	public bool IsCharacterSpriteExist(string _id) {
		return CurrentChapterCharacters.ContainsKey(_id);
	}

	/// <summary>
	/// Tries the named variant first, then the numeric one. Example: base "Hero_", _cloth_id 2,
	/// _array {"a","b","dress"} checks "Hero_dress", then "Hero_2", and returns "dress", "2" or an
	/// empty string. _cloth_id must index into _array.
	/// </summary>
	public string IsCharacterClothesExist(string _base, int _cloth_id, string[] _array) {
		if ( CurrentChapterCharacters.ContainsKey(_base + _array[_cloth_id]) ) {
			return _array[_cloth_id];
		} else if ( CurrentChapterCharacters.ContainsKey(_base + _cloth_id.ToString()) ) {
			return _cloth_id.ToString();
		} else {
			return string.Empty;
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown name; IsCharacterSpriteExist checks first.
	/// </summary>
	public Sprite GetCharacterSprite(string _id) {
		return CurrentChapterCharacters[_id];
	}
		

	/// <summary>
	/// Picks the bin bundle or the current chapter bundle and loads "Assets/Bundles/&lt;book
	/// id&gt;/&lt;_path&gt;" as text.
	/// </summary>
	string GetJSONFileString(bool _bin_bindle, string _path) {
		AssetBundle _temp_bundle = _bin_bindle ? CurrentBinBundle : CurrentChapterBundle;
		TextAsset _json = _temp_bundle.LoadAsset<TextAsset>( "Assets/Bundles/" + CurrentBookUID + "/" + _path );
		return _json.text;
	}

	/// <summary>
	/// Walks grid chapters 0 to _chapter_n-1, adding each AID once; AIDs missing from Meta are
	/// logged and skipped.
	/// </summary>
	public List<AJMetaCharacterData> GetPossibleCharactersOfThisChapter(int _chapter_n) {
		List<AJMetaCharacterData> _result = new List<AJMetaCharacterData>();

		for (int ch = 0; ch < _chapter_n; ch++) {
			List<string> _chapter_chs = AssetsByChapterGrid.Chapters[ch].CharactersIDs;
			for (int _ch = 0; _ch < _chapter_chs.Count; _ch++) {
				if ( _result.FindIndex( delegate(AJMetaCharacterData _c) {
					return _c.AID == _chapter_chs[_ch];
				}) == -1) {
					AJMetaCharacterData _char_data = GetCHMetaDataByAID( _chapter_chs[_ch] );
					if (_char_data == null) {
						Debug.LogError("character with aid " + _chapter_chs[_ch] + " not found in meta ");
					} else {
						_result.Add( _char_data );	
					}
				}
			}
		}


		return _result;

	}



	public AJLinkerOutputBase GetBaseJSONFile() {
		return BaseJSONFile;
	}	

	public AJGridAssetJSON GetAssetsGridFile() {
		return AssetsByChapterGrid;
	}	


	public AJLinkerOutputChapterFlow GetChapterFlowJSONFile() {
		return CurrentChapterFlow;
	}

	public string GetChapterEntryPoint(int _chapter_ind) {
		return Meta.ChaptersEntryPoints[_chapter_ind];
	}

	public void ShowNetworkErrorWindow() {
		
	}

	/// <summary>
	/// Returns null for a missing key, whereas GetChapterStringsValue returns an empty string.
	/// </summary>
	public string GetSharedStringsValue(string _id) {
        if (SharedStrings.Data.ContainsKey(_id)) {
            return SharedStrings.Data[_id];
        }
        else {
            return null;
        }

	}

	public string GetChapterStringsValue(string _id) {
		if ( !CurrentChapterStrings.Data.ContainsKey(_id) ) {
			if (_id.Contains("StageDirections")) {
				return string.Empty;
			} else {
				return string.Empty;
			}

		} else {
			return CurrentChapterStrings.Data[_id];
		}
	}

	/// <summary>
	/// Find yields null for an unknown AID, so reading the property then throws; GetCHMetaDataByAID
	/// returns the null instead.
	/// </summary>
	public string GetChAtlasNameByAID(string _aid) {
		AJMetaCharacterData _ch = Meta.Characters.Find(delegate(AJMetaCharacterData _ch2) {
			return _aid == _ch2.AID;
		});	

		return _ch.BaseNameInAtlas;
	}

	public string GetChNameByAID(string _aid) {
		AJMetaCharacterData _ch = Meta.Characters.Find(delegate(AJMetaCharacterData _ch2) {
			return _aid == _ch2.AID;
		});	

		return _ch.DisplayName;
	}

	public AJMetaCharacterData GetCHMetaDataByAID(string _aid) {
		AJMetaCharacterData _char = Meta.Characters.Find(delegate(AJMetaCharacterData _l) {
			return _l.AID == _aid;
		});



		return _char;
	}

	public AJMetaLocationData GetLocationMetaDataByID(int _id) {
		AJMetaLocationData _loc = Meta.Locations.Find(delegate(AJMetaLocationData _l) {
			return _l.ID == _id;
		});
		return _loc;
	}

	public AJMetaLocationData GetLocationMetaDataByAID(string _aid) {
		AJMetaLocationData _loc = Meta.Locations.Find(delegate(AJMetaLocationData _l) {
			return _l.AID == _aid;
		});
		return _loc;
	}

	public AudioClip GetMusicClip(string _music_name) {
		return BookMusic[_music_name];
	}

	/// <summary>
	/// Several locations can share one idle sound; the clip is loaded from the earliest chapter
	/// that lists any of them. Example: locations using the same sound appear in chapters 4 and 2,
	/// so chapter 2's bundle is used.
	/// </summary>
	public AudioClip GetLocationIdle(string _laid) {
		AJMetaLocationData _ldata = GetLocationMetaDataByAID(_laid);


		List<AJMetaLocationData> _all_locations_with_this_audio = Meta.Locations.FindAll(delegate(AJMetaLocationData _loc) {
			return _loc.SoundIdleName == _ldata.SoundIdleName;
		});	



		int _from_chapter_n = -1;
		for (int i = 0; i < _all_locations_with_this_audio.Count; i++) {
			int _loc_chapter_n = GetChapterNByAssetAID( _all_locations_with_this_audio[i].AID );

            // AIDs not listed in any grid chapter are ignored.
            if (_loc_chapter_n == -1) continue;

			if (_from_chapter_n == -1 || _from_chapter_n > _loc_chapter_n) {
				_from_chapter_n = _loc_chapter_n;
			}
		}

		AssetBundle _ab = GetAssetBundleByChapterN(_from_chapter_n);

		if (PrevLocationIdle != null) {
		}

		PrevLocationIdle = _ab.LoadAsset<AudioClip>( _ldata.SoundIdleName );


		return PrevLocationIdle;
	}

	public Sprite GetLocationImage(string _laid) {
		AJMetaLocationData _ldata = GetLocationMetaDataByAID(_laid);

		// Unlike the idle sound, the image is loaded from the first chapter listing this exact
		// location; null when none does.
		int _from_chapter_n = GetChapterNByAssetAID(_laid);

		if (_from_chapter_n == -1) return null;

		AssetBundle _ab = GetAssetBundleByChapterN(_from_chapter_n);

		if (PrevLocationImage != null) {
		}

		PrevLocationImage = _ab.LoadAsset<Sprite>( _ldata.SpriteName );


		return PrevLocationImage;
	}


	public AssetBundle GetUIBundle() {
		return CurrentBRBundle;
	}

	public bool IsUIStandartized() {
		return Meta.StandartizedUI || Meta.UniqueID == "Shism_1";
	}

	/// <summary>
	/// The prefab name is "UI_" followed by the book's UniqueID, loaded from the UI/music bundle.
	/// </summary>
	public GameObject GetUIPrefab() {
		Debug.Log("UI_" + Meta.UniqueID);
		return CurrentBRBundle.LoadAsset<GameObject>("UI_" + Meta.UniqueID);
	}

	/// <summary>
	/// Characters with the same AtlasFileName string share one atlas, loaded from the earliest
	/// chapter listing any of them. AtlasFileName may be a comma-separated list; empty parts are
	/// skipped, so "a,b," loads atlases a and b with all their sprites.
	/// </summary>
	public Sprite[] GetAllSpritesFromChAtlas(AJMetaCharacterData _ch_data) {
		List<AJMetaCharacterData> _allchinatlasses = Meta.Characters.FindAll(delegate(AJMetaCharacterData _ch) {
			return _ch.AtlasFileName == _ch_data.AtlasFileName;
		});

		int _from_chapter_n = -1;
		for (int i = 0; i < _allchinatlasses.Count; i++) {
			int _loc_chapter_n = GetChapterNByAssetAID( _allchinatlasses[i].AID );

            if (_loc_chapter_n == -1) continue;

			if (_from_chapter_n == -1 || _from_chapter_n > _loc_chapter_n) {
				_from_chapter_n = _loc_chapter_n;
			}
		}

		AssetBundle _ab = GetAssetBundleByChapterN(_from_chapter_n);

		List<string> _names = new List<string>();

		if ( _ch_data.AtlasFileName.Contains(",") ) {
			_names.AddRange( _ch_data.AtlasFileName.Split(',') );
		} else {
			_names.Add(_ch_data.AtlasFileName);
		}

		List<Sprite> _s = new List<Sprite>();
		for (int i = 0; i < _names.Count; i++) {
			string _n = _names[i];
			if (!string.IsNullOrEmpty(_n)) {
				_s.AddRange( _ab.LoadAssetWithSubAssets<Sprite>( _n ) );
			}
		}



		return _s.ToArray();
	}



	/// <summary>
	/// Chapter n is at position n-1. An index out of range, including -1 from a failed AID lookup,
	/// is reported to BookLoadSolver and rethrown.
	/// </summary>
	public AssetBundle GetAssetBundleByChapterN(int _chapter_n) {
		AssetBundle _bundle = null;
		try {
			_bundle = AllChaptersBundles[ _chapter_n - 1 ];
		} catch (Exception ex) {
			LoadBookException _ex = new LoadBookException(CurrentBookUID, _chapter_n, string.Empty, LoadBookExceptionTypeE.NoChapterInABundles, ex);
            BookLoadSolver.Activate(CurrentBookUID, _ex);
            throw ex;
        }
		return _bundle;
	}

	public AssetBundle GetOfferBundle() {
		return CurrentOfferBundle;
	}

	public string GetIntroLocation() {
		// A zero or negative IntroLocation is replaced by 16 in Meta itself, so the change
		// persists for later calls.
		if (Meta.IntroLocation <= 0) {
			Meta.IntroLocation = 16;
		}
		// IntroLocation is one-based: value 16 reads Meta.Locations[15].
		string _laid = Meta.Locations[ Meta.IntroLocation - 1 ].AID;

		return _laid;
	}

	/// <summary>
	/// Returns the one-based number of the first grid chapter whose character or location list
	/// contains the AID, or -1 when none does.
	/// </summary>
	public int GetChapterNByAssetAID(string _laid) {
		for (int i = 0; i < AssetsByChapterGrid.Chapters.Count; i++) {
			AJGridAssetChapterJSON _chapter = AssetsByChapterGrid.Chapters[i];

			if ( _chapter.CharactersIDs.Contains( _laid ) || _chapter.LocationsIDs.Contains( _laid ) ) {
				return i + 1;
			}
		}

		return -1;
	}



	/// <summary>
	/// Always starts with Keys and Premium; when Meta's list starts with "keys", its first two
	/// entries are dropped before converting the rest. Example: {"keys","x","gold"} gives
	/// Currency.Keys, Currency.Premium, Currency.Gold. An empty list throws on the [0] read.
	/// </summary>
	public List<string> GetBookCurrenciesVars() {
		List<string> _cur_vars = new List<string>(){
			"Currency.Keys"
			, "Currency.Premium"
		}; 

		List<string> _temp_curs = new List<string>( Meta.CurrenciesInOrderOfUI );

		if (_temp_curs[0] == "keys") {
			_temp_curs.RemoveRange(0, 2);
		}

		
		for (int i = 0; i < _temp_curs.Count; i++) {
			_cur_vars.Add( ConvertLowerCurNameToArticyName( _temp_curs[i] ) );
		}

		return _cur_vars;

	}

	public string ConvertLowerCurNameToArticyName(string _cur) {
		return string.Format("Currency.{0}", FirstLetterToUpper(_cur));
	}

    IEnumerator LoadAssetBundle(string _url, Action<AssetBundle> _callback) {
		// Waits until Unity's cache is ready before requesting from it.
		while( !Caching.ready ) {
			yield return null;
		}
		//Using LoadFromCacheOrDownload
		WWW www = WWW.LoadFromCacheOrDownload(_url, 1);
		// Version 1 is passed, so a cached copy of the same URL is reused instead of downloaded
		// again.
		Debug.Log("start download " + _url);
		while (!www.isDone) {
			yield return null;
		}
		yield return www;
		AssetBundle bundle = www.assetBundle;

		_callback(bundle);

		Debug.Log("finish download " + _url);
    }

	/// <summary>
	/// Null stays null, "gold" becomes "Gold", and strings of length 0 or 1 are uppercased whole.
	/// </summary>
	public string FirstLetterToUpper(string str) {
		if (str == null) { 
			return null; 
		}
		if (str.Length > 1) {
			return Char.ToUpper(str[0]) + str.Substring(1);
		}
		return str.ToUpper();
	}

}
