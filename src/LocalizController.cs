/*
 * Builds the general text dictionary from a LocalizTable resource and shares it with the static
 * Localiz class. It also answers lookups for UI texts, book strings from bundles, book names and
 * descriptions from server book info, and countdown strings for book updates. Init must run before
 * any lookup, since GeneralDict and BundleC are unset until then.
 */
using UnityEngine;
using System.Collections.Generic;

//

public class LocalizController : MonoBehaviour
{
	public static LocalizController instance = null;

	private Dictionary<string, string> GeneralDict;

	private bool EnglishMode = false;

    private BundlesController BundleC;

	public void Init()
	{
		if(instance == null)
		{
			instance = this;
		}
		else if(instance != this)
		{
			Destroy(gameObject);
			return;
		}
        //
        BundleC = BundlesController.instance;
		//
		string preKey = GetCurrentLanguage();
        //
        preKey = "Russian";
        //
        LocalizTable lt = Resources.Load<LocalizTable>("Localization/" + preKey + "/LocalizTable");
		// The table is loaded from a Resources path built from the language folder name.
		LocalizTableData[] dataArr = lt.dataArray;
		//
		{
			GeneralDict = new Dictionary<string, string>();
			for(int ind = 0; ind < dataArr.Length; ind++)
			{
				// Dictionary.Add throws on a repeated ID, so every ID in the table must be unique.
				GeneralDict.Add(dataArr[ind].ID, dataArr[ind].Text);
			}
		}
		// Localiz receives this same dictionary instance, so both classes read the same entries.
		Localiz.InitGeneralDict(GeneralDict);
	}

	public string GetCurrentLanguage()
	{
		return (EnglishMode == true) ? "English" : "Russian";
	}

	public string GetGeneralDictString(string _id)
	{
		// A missing key gives an empty string, whereas Localiz.G throws on a missing key.
		if(GeneralDict.ContainsKey(_id))
		{
			return GeneralDict[_id];
		}
		else
		{
			return string.Empty;
		}
	}

	public string GetBookLocalizString(string _id)
	{
		// Shared bundle strings win, and chapter strings are used only when the shared lookup
		// returns null.
		string res = BundleC.GetSharedStringsValue(_id);
		if(res != null)
		{
			return res;
		}
        //
		return BundleC.GetChapterStringsValue(_id);
	}

	public string GetBookName(string _uid)
	{
		//
		AJLocalizInJSONFile localiz = GameController.instance.ServerM.getBookInfoByID(_uid).PreviewInfo.GetDescriptions();

		return localiz.Data["BookName"];
	}

	public string GetBookDescription(string _uid)
	{
		AJLocalizInJSONFile localiz = GameController.instance.ServerM.getBookInfoByID(_uid).PreviewInfo.GetDescriptions();
		return localiz.Data["BookDescription"];
	}

	public string GetBookChapterDescription(string _uid, int _chapter_ind)
	{
		AJLocalizInJSONFile localiz = GameController.instance.ServerM.getBookInfoByID(_uid).PreviewInfo.GetDescriptions();

		// The chapter index is zero-based and the key is one-based, so index 0 reads
		// "BookChapter1"; a missing key gives an empty string.
		string key = "BookChapter" + (_chapter_ind + 1);
		if(localiz.Data.ContainsKey(key))
		{
			return localiz.Data[key];
		}
		return string.Empty;
	}

	public string GetLocalizedBookUpdateTimer(System.DateTime _update_dt, bool _with_minutes = false)
	{
		// The remaining time is measured against local device time, not server time.
		System.TimeSpan time_left = _update_dt - System.DateTime.Now;
		string res;
		//
		if(_with_minutes == true)
		{
			res = string.Format(GetGeneralDictString("BookUpdateTimerVariantWithMinutes"), time_left.Days, time_left.Hours, time_left.Minutes);
		}
		else
		{
			// Hours are rounded up when any minutes or seconds remain; for example,
			// 1 day 5 h 0 min 30 s and 1 day 5 h 30 min 0 s both give 1 and 6.
			int extra_hour = time_left.Hours;
			if(time_left.Minutes > 0 || time_left.Seconds > 0)
			{
				extra_hour++;
			}
			//
            res = string.Format(GetGeneralDictString("BookUpdateTimer"), time_left.Days, extra_hour);
		}
		//
		return res;
	}

	public string GetLocalizedBookUpdateTimerVariant2(System.DateTime _update_dt)
	{
		System.TimeSpan time_left = _update_dt - System.DateTime.Now;
		//
		int extra_hour = time_left.Hours;
		if(time_left.Minutes > 0 || time_left.Seconds > 0)
		{
			extra_hour++;
		}
		//
		return string.Format(GetGeneralDictString("BookUpdateTimerVariant2"), time_left.Days, extra_hour);
	}

	//
	public string GetShopItemName(EShopSection _secion, int _id)
	{
		// The Diamonds section reads the diamond names and any other section the key names; each is a
		// comma-separated list indexed by _id.
		string[] names_arr = GeneralDict[(_secion == EShopSection.Diamonds) ? "ShopDiamondsItemsNames" : "ShopKeysItemsNames"].Split(',');
		return names_arr[_id];
	}
}
