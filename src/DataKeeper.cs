/*
 * Defines the serializable shapes of the saved player state, with SaveLoadData as the root that
 * nests settings, currencies, stats, ad counters, A/B test entries and per-book progress.
 * ChapterAnalyticsData keeps one earned and one spent total per currency plus elapsed time for the
 * running chapter. BookLoadData records which bin and chapter versions were downloaded, a copy of
 * the per-chapter asset grid, and story snapshots kept both by type and by chapter.
 * SafeCurrenciesData keeps keys and diamonds as ObscuredInt values, which the CodeStage library
 * stores in obscured form in memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;
using Newtonsoft.Json;

[Serializable]
public class SettingsData
{
    public Boolean SoundIsEnable;
    public Boolean MusicIsEnable;
    public Boolean LangIsEnglish;

    public Boolean TesterModeDBGState;
    public Boolean TesterModeVIPState;
}

[Serializable]
public class CurrenciesData
{
    public Int32 Diamonds;
    public Int32 Keys;
}

[Serializable]
public class ABTestUserData {
    public ABTestsIDE ID;
    public ABTestsState State;
    public Int32 Value;
}

/// <summary>
/// Root object of the saved data; each nested object is serialized with it.
/// </summary>
[Serializable]
public class SaveLoadData
{
    public Boolean VIPSubscriptionState;

    public String IsTutorialActive;

    public SettingsData Settings;
    public CurrenciesData Currencies;

    public Boolean IsActiveChapter;
    public ChapterAnalyticsData ChapterAnalytics;

    public RecoveringKeysData KeysData;

    public UserStats Stats;

    public List<BookLoadData> Books;
    public List<string> RecentBooks;

    public AdLoadData AdData;
    public List<ABTestUserData> ABTestsData;

    public BOfferSLData OffersData;
}


public class RecoveringKeysData
{
    public bool IsRecoveringKeysActive;
    public long RecoveringNextKeyFinishTimer;
}

/// <summary>
/// Each pair holds a day-end value and a count for one kind of ad reward.
/// </summary>
[Serializable]
public class AdLoadData
{
    public double GetDiamonds_DayEnd;
    public int GetDiamonds_DayCount;

    public double ReduceKeysWaiting_DayEnd;
    public int ReduceKeysWaiting_DayCount;
}

[Serializable]
public class UserStats
{
    public float PlayedTime;
	public bool MadeFakePurchases;
    public Boolean AskGenderEventWasSent;
    public Boolean PlayerHasChosenGender;
    public String PlayerGender;
	public String PlayerFirstStory;		//for analytics only
	public Boolean PlayerHasChosenFirstStory;
    public Boolean PlayerHasntStartedFirstStory;
    public Boolean PlayerHasHadVIPEver;

    public Boolean LastShopOpeningWasFromMenu;

	public String LastOpenedStoryID;    //for analytics only
    public String LastPhraseTechId;    //for analytics only
	public Int32 LastOpenedChapterN;    //for analytics only
	public Int32 TotalChaptersCount;	//for analytics only

	public Int32 TotalShopOpeningsCount;	//for analytics only

	public Boolean PlayerConfirmedPush;	//for analytics only
	public Boolean PlayerConfirmedRate;	//for analytics only
    public Boolean PlayerWasShownSocial;    //for analytics only

    public Boolean PlayerHasGotRewardForSocialNetworks;
    public Boolean PlayerHasGotRewardForNotificationsEnabled;

    public Int32 ChaptersFromAskRate;
    public Int32 ChaptersFromAskSocial;

    public Int32 RateWindowCancelCount;

    public Boolean BookLoadSolverExistAtFirstInstall;

    public List<UserSessionData> LastSessions;
}

[Serializable]
public class UserSessionData
{
    public DateTime StartDT;
    public float Duration;
}

/// <summary>
/// Per-chapter currency and time totals; spent amounts are stored as positive numbers.
/// </summary>
[Serializable]
public class ChapterAnalyticsData
{
	public string UniqueID;
	public string Identifier; //storyID + version (example - "Fanfiction-11-v1.32(20)")
    public float Duration;

    public Dictionary<string, int> EarnedCurrencies;
    public Dictionary<string, int> SpentCurrencies;

    /// <summary>
    /// Leaves both dictionaries null; Copy returns null for such an object.
    /// </summary>
    public ChapterAnalyticsData()
    {
    }

    public ChapterAnalyticsData(string _book_id, string _book_ver, int _chapter_n, List<string> _curs)
    {
		// Example: book "Story", version "1.2", chapter 3 give "Story-3-v1.2".
		this.Identifier = _book_id + "-" + _chapter_n + "-v" + _book_ver;
		this.UniqueID = _book_id;
        this.Duration = 0;
        this.EarnedCurrencies = new Dictionary<string, int>();
        this.SpentCurrencies = new Dictionary<string, int>();

        // Every currency starts at 0 in both dictionaries; a duplicate name makes Dictionary.Add
        // throw.
        for (int i = 0; i < _curs.Count; i++)
        {
            this.EarnedCurrencies.Add(_curs[i], 0);
            this.SpentCurrencies.Add(_curs[i], 0);
        }
    }

    /// <summary>
    /// The name must be one given to the constructor, or the indexer throws. A value of 5 adds 5 to
    /// earned; -3 adds 3 to spent; 0 counts as earned.
    /// </summary>
    public void ChangeCurrency(string _name, int _value)
    {
        if (_value >= 0)
        {
            this.EarnedCurrencies[_name] += _value;
        }
        else
        {
            this.SpentCurrencies[_name] -= _value;
        }
    }

    /// <summary>
    /// Zeroes every currency except those whose name contains "Keys" or "Premium"; Duration is
    /// kept.
    /// </summary>
    public void RestartChapter()
    {
        // Names are collected first because assigning to EarnedCurrencies inside its own foreach
        // would throw InvalidOperationException.
        List<string> _names = new List<string>();

        foreach (KeyValuePair<string, int> _t in this.EarnedCurrencies)
        {
            if (!_t.Key.Contains("Keys") && !_t.Key.Contains("Premium"))
            {
                _names.Add(_t.Key);
            }
        }

        for (int i = 0; i < _names.Count; i++)
        {
            this.EarnedCurrencies[_names[i]] = 0;
            this.SpentCurrencies[_names[i]] = 0;
        }
    }

    public void AddTimer(float _td)
    {
        this.Duration += _td;
    }

    public Dictionary<string, int> GetSpentResources()
    {
        // Works on a copy so the added "Duration" entry never enters SpentCurrencies. Duration is
        // rounded up: 12.1 seconds gives 13.
        Dictionary<string, int> _result = new Dictionary<string, int>(this.SpentCurrencies);
        _result.Add("Duration", Mathf.CeilToInt(this.Duration));
        return _result;
    }

    public Dictionary<string, int> GetEarnedResources()
    {
        // Returns the live dictionary, so changes by the caller alter this object.
        return this.EarnedCurrencies;
    }

    public ChapterAnalyticsData Copy() {
        if (EarnedCurrencies == null || SpentCurrencies == null) {
            return null;
        }

        // The dictionaries are copied, so later changes to either object do not reach the other.
        return new ChapterAnalyticsData() {
            Identifier = Identifier,
            UniqueID = UniqueID,
            EarnedCurrencies = new Dictionary<string, int>(EarnedCurrencies),
            SpentCurrencies = new Dictionary<string, int>(SpentCurrencies),
            Duration = Duration
        };

    }
}

/// <summary>
/// Download and progress state for one book.
/// </summary>
[Serializable]
public class BookLoadData {
    public string ID;

    public List<StorySnapshot> Snapshots;

    /// <summary>
    /// One snapshot per chapter index; lazily recreated if null.
    /// </summary>
    public Dictionary<int, StorySnapshot> SnapshotsByChapters;

    public Boolean Finished;

    public string PlayerName;
    public int PlayerHairChoice;
    public int PlayerClothesChoice;

    public bool WasCurrentChapterPaid; //teaser being played at one moment could be paid 

    public bool NeedToInitializeNewChapter;

    /// <summary>
    /// Empty or null means the book is treated as not downloaded.
    /// </summary>
    public string BinVersion;
    /// <summary>
    /// Chapter number to downloaded version; created by InitFirstDownload or
    /// ClearAssetsGridAndDonloadedChapterInfo, not by the constructor.
    /// </summary>
    public Dictionary<int, string> DownloadedChaptersVersion;

    public AJGridAssetJSON AssetsGrid;

    public AJGridAssetJSON AssetsGridV2;

    /// <summary>
    /// DownloadedChaptersVersion and AssetsGridV2 stay null until a download is recorded.
    /// </summary>
    public BookLoadData(string _id) {
        ID = _id;
        Snapshots = new List<StorySnapshot>();
        SnapshotsByChapters = new Dictionary<int, StorySnapshot>();
    }

    public bool isBookWasDownloaded() {
        bool _is = !String.IsNullOrEmpty(BinVersion);
        Debug.Log("isBookWasDownloaded " + _is);
        return _is;
    }

    public void InitFirstDownload(string _bin_version) {
        BinVersion = _bin_version;

        Debug.Log("InitFirstDownload " + _bin_version);

            DownloadedChaptersVersion = new Dictionary<int, string>();

    }

    public void UpdateBinVersion(string _bin_version) {
        BinVersion = _bin_version;
    }

    public bool IsAssetsGridV2Set() {
        return AssetsGridV2 != null;
    }

    /// <summary>
    /// Stores a copy, so later changes to the caller's grid do not affect the saved one.
    /// </summary>
    public void SetAssetsGridV2(AJGridAssetJSON _grid) {
        AssetsGridV2 = _grid.Copy();
        Debug.Log("устанавливаем сетку ассетов" + JsonUtility.ToJson(AssetsGridV2));
    }

    /// <summary>
    /// Only appends chapters beyond the stored count, copying each; existing chapters are kept and
    /// the grid never shrinks. Example: 5 stored and 7 new append chapters 6 and 7. AssetsGridV2
    /// must already be set.
    /// </summary>
    public void CheckAssetsGridV2Size(AJGridAssetJSON _new_grid) {
        if (AssetsGridV2.Chapters.Count < _new_grid.Chapters.Count) {
            Debug.Log("сетка ассетов увеличилась с " + AssetsGridV2.Chapters.Count + " до " + _new_grid.Chapters.Count);
            Debug.Log("текущая " + JsonUtility.ToJson(AssetsGridV2));

            for (int i = AssetsGridV2.Chapters.Count; i < _new_grid.Chapters.Count; i++) {
                AssetsGridV2.Chapters.Add( _new_grid.Chapters[i].Copy() );
            }

            Debug.Log("новая " + JsonUtility.ToJson(AssetsGridV2));
        } else {
        }
    }
        
	/// <summary>
	/// Afterwards isBookWasDownloaded returns false and IsAssetsGridV2Set returns false.
	/// </summary>
	public void ClearAssetsGridAndDonloadedChapterInfo() {
		BinVersion = String.Empty;
		AssetsGridV2 = null;
		DownloadedChaptersVersion = new Dictionary<int, string>();
	}

	public string GetBinVersion() { 
		return BinVersion;
	}

	/// <summary>
	/// Empty string when the chapter has no recorded version.
	/// </summary>
	public string GetChapterVersion(int _chapter_n) { 
		if (DownloadedChaptersVersion.ContainsKey(_chapter_n)) {
			return DownloadedChaptersVersion[_chapter_n];
		} else {
			return String.Empty;
		}
	}

	public void SetChapterVersion(int _chapter_n, string _version) {
		if (DownloadedChaptersVersion.ContainsKey(_chapter_n)) {
			DownloadedChaptersVersion[_chapter_n] = _version;
		} else {
			DownloadedChaptersVersion.Add(_chapter_n, _version);
		}
	}

	/// <summary>
	/// Records the version and the chapter's grid entry together.
	/// </summary>
	public void UpdateChapterVersionWithGrid(int _chapter_n, string _version, AJGridAssetChapterJSON _chapter_info) { 
		SetChapterVersion(_chapter_n, _version);
		UpdateGridV2Info(_chapter_n, _chapter_info);
	}

	public void UpdateGridV2Info(int _chapter_n, AJGridAssetChapterJSON _chapter_info) { 
		// Chapter numbers are one-based; the entry is stored by reference, not copied.
		AssetsGridV2.Chapters[ _chapter_n - 1 ] = _chapter_info;
	}

	public AJGridAssetJSON GetAssetGridV2() { 
		return AssetsGridV2;
	}

	/// <summary>
	/// True when both character lists and both location lists have equal counts and every old entry
	/// is found in the new list; order does not matter.
	/// </summary>
	public bool isChapterGridsEqual(int _chapter_n, AJGridAssetChapterJSON _new_grid) {
		AJGridAssetChapterJSON _old_grid = AssetsGridV2.Chapters[ _chapter_n - 1 ];

		if (_old_grid.CharactersIDs.Count == _new_grid.CharactersIDs.Count) {
			for (int i = 0; i < _old_grid.CharactersIDs.Count; i++) {
				if (_old_grid.CharactersIDs.FindIndex(delegate(String _c) {
					return _c == _new_grid.CharactersIDs[i];
				}) == -1) {
					return false;
				}
			}
		} else {
			return false;
		}
	
		if (_old_grid.LocationsIDs.Count == _new_grid.LocationsIDs.Count) {
			for (int i = 0; i < _old_grid.LocationsIDs.Count; i++) {
				if (_old_grid.LocationsIDs.FindIndex(delegate(String _c) {
					return _c == _new_grid.LocationsIDs[i];
				}) == -1) {
					return false;
				}
			}
		} else {
			return false;
		}

		return true;
	}




    /// <summary>
    /// Snapshots holds at most one entry per type through SetSnapshot; null when the type is
    /// absent.
    /// </summary>
    public StorySnapshot GetSnapshot(ESnapshotType _type)
    {
        int _index = Snapshots.FindIndex(delegate(StorySnapshot _s) {
            return _s.Type == _type;
        });
        if (_index != -1)
        {
            return Snapshots[_index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Replaces the entry of the same type or appends a new one.
    /// </summary>
    public void SetSnapshot(ESnapshotType _type, StorySnapshot _data)
    {
        int _index = Snapshots.FindIndex(delegate(StorySnapshot _s) {
            return _s.Type == _type;
        });

        if (_index != -1)
        {
            Snapshots[_index] = _data;
        }
        else
        {
            Snapshots.Add(_data);
        }
    }

    public Boolean IsChapterScreenshotExist(int _chapter_ind)
    {
        if (SnapshotsByChapters == null)
            SnapshotsByChapters = new Dictionary<int, StorySnapshot>();

        return SnapshotsByChapters.ContainsKey(_chapter_ind);
    }


    public void SaveChapterSnapshot(int _chapter_ind, StorySnapshot _data)
    {
        if (SnapshotsByChapters == null)
            SnapshotsByChapters = new Dictionary<int, StorySnapshot>();

        if (SnapshotsByChapters.ContainsKey(_chapter_ind))
        {
            SnapshotsByChapters[_chapter_ind] = _data;
        }
        else
        {
            SnapshotsByChapters.Add(_chapter_ind, _data);
        }
    }

    /// <summary>
    /// Reuses the chapter's snapshot object as the LastDialogPhrase snapshot; an unknown chapter
    /// index throws KeyNotFoundException.
    /// </summary>
    public void SetChapterSnapshotAsLast(int _chapter_ind) {
        SetSnapshot(ESnapshotType.LastDialogPhrase, SnapshotsByChapters[_chapter_ind]);
    }
}

/// <summary>
/// Saved story position: variables, entry object, chapter, subchapter, music and location.
/// </summary>
[Serializable]
public class StorySnapshot
{

    public ESnapshotType Type;
    public Dictionary<string, Int32> GlobalVariables;
    public string EntryObjectID;

    public int CurrentChapterIndex;
    public string CurrentSubchapterID;
    public string CurrentOverridedMainID;

    public EMusicType CurrentMusic;

    public string CurrentLocationAID;
}

public class SafeCurrenciesData
{
    public ObscuredInt Keys; 
    public ObscuredInt Diamonds;
}
