/*
 * Static text helpers over the shared dictionary that InitGeneralDict sets. They cover key lookup,
 * price and time formatting, version string trimming, and the weekly update schedule label.
 */
using System.Collections.Generic;
using UnityEngine;

//

public static class Localiz
{
	private static Dictionary<string, string> Dict;

	public static void InitGeneralDict(Dictionary<string, string> _dict)
	{
		Dict = _dict;
	}

	public static string G(string _key)
	{
		// Throws KeyNotFoundException for an unknown key, and fails before InitGeneralDict has
		// run.
		return Dict[_key];
	}

	public static string Native(string _txt)
	{
		return _txt;
	}

	public static string Price(string _price_from_market)
	{
		// Removes a ",00" or ".00" that no digit follows; for example, "199,00" becomes "199" and
		// "$1,000.00" becomes "$1,000".
		return System.Text.RegularExpressions.Regex.Replace(_price_from_market, "[,.]00(?![0-9])", string.Empty);
	}

	public static string Time(float _time)
	{
		// Example: 3725 gives 5 seconds and 62 minutes, which is 60 or more, so the result is
		// 01:02:05; 125 gives 02:05.
		int seconds = Mathf.RoundToInt(_time % 60f);
		int mins = Mathf.FloorToInt(_time / 60f);
		string txt = string.Empty;
		if (mins >= 60)
		{
			int hours = mins / 60;
			mins %= 60;
			txt = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, seconds);
		}
		else
		{
			txt = string.Format("{0:00}:{1:00}", mins, seconds);
		}

		return txt;
	}

	public static string OptimizeBinVersionToAnalytics(string _fixed_version)
	{
		// Null or empty input is returned unchanged. Otherwise the string is cut at the first "p"
		// and then at the first "u"; for example, "1.2p3" becomes "1.2".
		if(string.IsNullOrEmpty(_fixed_version) == false)
		{
            int ind = _fixed_version.IndexOf("p");
            if (ind != -1)
            {
                _fixed_version = _fixed_version.Substring(0, ind);
            }
            //
            ind = _fixed_version.IndexOf("u");
            if (ind != -1)
            {
                _fixed_version = _fixed_version.Substring(0, ind);
            }
        }

		return _fixed_version;
	}

    //
    public static string GetUpdatesWeeklyLabel(int[] _days, bool _one_line)
    {
        string format = Dict["UpdatesWeeklyBase"];

        string addtwodays = Dict["UpdatesWeeklyAddTwoDays"];
        // _days holds indexes into the comma-separated day names. Two or more entries use only the
        // first two in the two-day format, one entry gives the plain name, and an empty array
        // throws.
        string[] days_text_arr = Dict["UpdatesWeeklyArray"].Split(',');

        string d1 = string.Empty;
        if (_days.Length > 1)
        {
            d1 = string.Format(addtwodays, days_text_arr[_days[0]], days_text_arr[_days[1]]);
        }
        else
        {
            d1 = days_text_arr[_days[0]];
        }
        //
        if (_one_line == true)
        {
            return format + " " + d1;
        }
        else
        {
            return format + "\n" + d1;
        }
    }
}
