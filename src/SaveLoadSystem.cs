/*
 * The player's save: one SaveLoadData kept as Newtonsoft JSON in the PlayerPrefs key "SaveData".
 * It is read when the scene is built, or on the first launch made whole (Init adds the A/B groups
 * once the catalogue is in), so every part of Data is set.
 * Besides plain access to Data it keeps the two premium currencies (and pushes them into an open
 * book), the per-book progress, the recent books row of the menu, the settings and the cloud copy.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

public class SaveLoadSystem : MonoBehaviour
{
    private const string SaveKey = "SaveData";

    private const string RecentBooksGenreID = "recent";

    private const int StartDiamonds = 20;
    private const int StartKeys = 2;

    public SaveLoadData Data;

    public ObscuredInt Keys
    {
        get { return Data.Currencies.Keys; }
    }

    public ObscuredInt Diamonds
    {
        get { return Data.Currencies.Diamonds; }
    }

    #region Load and save

    private bool IsFirstLaunch;

    /// <summary>
    /// The save is read (or, on the first launch, made without A/B groups) as soon as the scene
    /// is built: the store and the catalogue fetch read it before Init.
    /// </summary>
    void Awake()
    {
        if (!LoadSaved())
        {
            Data = CreateNewData();
            IsFirstLaunch = true;
        }
    }

    /// <summary>
    /// Needs AB_Controller.Init first: a new save draws the player's A/B groups. A save written
    /// before A/B tests existed gets them all disabled.
    /// </summary>
    public void Init()
    {
        if (IsFirstLaunch)
        {
            Data.ABTestsData = AB_Controller.GenerateABUserDataOnFirstLaunch(false);
        }
        else if (Data.ABTestsData == null)
        {
            Data.ABTestsData = AB_Controller.GenerateABUserDataOnFirstLaunch(true);
        }

        Save();
    }

    public void Save()
    {
        PlayerPrefs.SetString(SaveKey, JsonConvert.SerializeObject(Data));
        PlayerPrefs.Save();
    }

    private bool LoadSaved()
    {
        string _json = PlayerPrefs.GetString(SaveKey, string.Empty);
        if (string.IsNullOrEmpty(_json))
        {
            return false;
        }

        Data = JsonConvert.DeserializeObject<SaveLoadData>(_json);
        return Data != null;
    }

    private SaveLoadData CreateNewData()
    {
        SaveLoadData _data = new SaveLoadData();

        _data.IsTutorialActive = string.Empty;

        _data.Settings = new SettingsData();
        _data.Settings.SoundIsEnable = true;
        _data.Settings.MusicIsEnable = true;

        _data.Currencies = new CurrenciesData();
        _data.Currencies.Diamonds = StartDiamonds;
        _data.Currencies.Keys = StartKeys;

        _data.KeysData = new RecoveringKeysData();
        _data.KeysData.RecoveringNextKeyFinishTimer = -1;

        _data.Stats = new UserStats();
        _data.Stats.PlayerHasntStartedFirstStory = true;
        _data.Stats.BookLoadSolverExistAtFirstInstall = true;
        _data.Stats.LastSessions = new List<UserSessionData>();

        _data.Books = new List<BookLoadData>();
        _data.RecentBooks = new List<string>();

        _data.AdData = new AdLoadData();

        _data.OffersData = new BOfferSLData();
        _data.OffersData.ActiveOffers = new List<BOfferGameData>();
        _data.OffersData.BoughtOffers = new List<BOfferGameData>();
        _data.OffersData.ExpiredOffers = new List<BOfferGameData>();
        _data.OffersData.AB_Data = new Dictionary<string, string>();

        return _data;
    }

    /// <summary>
    /// Takes the cloud copy's text. When it parses, it replaces the save, and the A/B groups, the
    /// offers and the game state are taken from it.
    /// </summary>
    public void CloudSaveLoaded(string _data)
    {
        if (string.IsNullOrEmpty(_data))
        {
            return;
        }

        SaveLoadData _cloud_data;
        try
        {
            _cloud_data = JsonConvert.DeserializeObject<SaveLoadData>(_data);
        }
        catch (JsonException _e)
        {
            Debug.LogError("cloud save parse error " + _e.Message);
            return;
        }

        if (_cloud_data == null)
        {
            return;
        }

        Data = _cloud_data;
        Save();

        AB_Controller.LoadUserData(Data.ABTestsData);
        GameController.instance.BOffersC.Init(Data.OffersData);
        GameController.instance.UpdateGameStateAfterCloudDataLoaded();
    }

    /// <summary>
    /// Starts the save over as on a first launch; the settings screen quits the game afterwards.
    /// </summary>
    public void ResetProgress()
    {
        Data = CreateNewData();
        Data.ABTestsData = AB_Controller.GenerateABUserDataOnFirstLaunch(false);
        Save();
    }

    #endregion

    #region Currencies

    public SafeCurrenciesData GetSafeCurrencies()
    {
        SafeCurrenciesData _currencies = new SafeCurrenciesData();
        _currencies.Keys = Data.Currencies.Keys;
        _currencies.Diamonds = Data.Currencies.Diamonds;
        return _currencies;
    }

    /// <summary>
    /// Takes the values from the open book when its snapshot is saved; the book data is saved
    /// right after.
    /// </summary>
    public void SetCurrencies(int _diamonds, int _keys)
    {
        Data.Currencies.Diamonds = _diamonds;
        Data.Currencies.Keys = _keys;
    }

    /// <summary>
    /// Adds the amounts and hands the new values to the book opened in this session, so that its
    /// next snapshot does not write the old ones back. _save false leaves the saving to the caller
    /// (the keys timer saves when it restarts).
    /// </summary>
    public void ChangeCurrencies(int _diamonds, int _keys, bool _save = true)
    {
        Data.Currencies.Diamonds += _diamonds;
        Data.Currencies.Keys += _keys;

        if (_save)
        {
            Save();
        }

        GameController.instance.BookC.SyncCurrenciesValues();
    }

    #endregion

    #region Books

    public BookLoadData GetBookData(string _book_id)
    {
        BookLoadData _data = Data.Books.Find(delegate (BookLoadData _b) { return _b.ID == _book_id; });
        if (_data == null)
        {
            _data = new BookLoadData(_book_id);
        }
        return _data;
    }

    public void SetBookData(string _book_id, BookLoadData _data)
    {
        int _index = Data.Books.FindIndex(delegate (BookLoadData _b) { return _b.ID == _book_id; });
        if (_index != -1)
        {
            Data.Books[_index] = _data;
        }
        else
        {
            Data.Books.Add(_data);
        }
        Save();
    }

    public void RemoveBookData(string _book_id)
    {
        Data.Books.RemoveAll(delegate (BookLoadData _b) { return _b.ID == _book_id; });
        GameController.instance.BOffersC.RemoveBookData(_book_id);
        Save();
    }

    /// <summary>
    /// The number of chapters passed: the chapter index of the last snapshot, which moves on when
    /// a chapter ends; 0 for a book never opened.
    /// </summary>
    public int GetCurrentChapterInBook(string _book_id)
    {
        StorySnapshot _snapshot = GetBookData(_book_id).GetSnapshot(ESnapshotType.LastDialogPhrase);
        if (_snapshot == null)
        {
            return 0;
        }
        return _snapshot.CurrentChapterIndex;
    }

    public bool IsBookFinished(string _book_id)
    {
        return GetBookData(_book_id).Finished;
    }

    #endregion

    #region Recent books

    public void AddThisBookToRecent(string _book_id)
    {
        Data.RecentBooks.Remove(_book_id);
        Data.RecentBooks.Insert(0, _book_id);
        Save();
    }

    /// <summary>
    /// The first row of the menu, most recent book first.
    /// </summary>
    public ServerGenreData GetRecentBooks()
    {
        ServerGenreData _genre = new ServerGenreData();
        _genre.ID = RecentBooksGenreID;
        _genre.Books = new List<string>(Data.RecentBooks);
        return _genre;
    }

    #endregion

    #region Settings and tutorial

    /// <summary>
    /// Copies the values: the settings screen keeps changing its own object until it is saved.
    /// </summary>
    public void UpdateSettings(SettingsData _settings)
    {
        SettingsData _copy = new SettingsData();
        _copy.SoundIsEnable = _settings.SoundIsEnable;
        _copy.MusicIsEnable = _settings.MusicIsEnable;
        _copy.LangIsEnglish = _settings.LangIsEnglish;
        _copy.TesterModeDBGState = _settings.TesterModeDBGState;
        _copy.TesterModeVIPState = _settings.TesterModeVIPState;

        Data.Settings = _copy;
        Save();
    }

    public void StartTutorial(string _book_id)
    {
        Data.IsTutorialActive = _book_id;
        Save();
    }

    #endregion
}
