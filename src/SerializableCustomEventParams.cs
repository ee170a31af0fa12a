/*
 * Builds DevToDev custom event parameters and keeps a string copy of each in a dictionary for
 * logging. Each AddParam overload passes the value to the DevToDev object, then stores its text
 * under the same key. GetOriginObject returns the DevToDev object for sending, and PrintParams
 * writes the copies to the log. Plain data classes for player, shop and VIP panel stats sit
 * alongside it.
 */
using UnityEngine;
using DevToDev;
using System.Collections.Generic;

public class PlayerLeftBookInfo
{
    public string StoryID;
    public int CurrentChapterN;
    public string LastPhraseTechID;
    public string NewBook;
}

public class OpenShopUserStats
{
    public int OpenedFromMenu;
    public string LastOpenedStory;
    public int LastOpenedChapter;
    public string LastPhraseTechID;
    public int TotalChaptersCount;
    public int TotalShopOpenings;
    public int DiamondsCount;
    public int KeysCount;
}

[System.Serializable]
public class WhatUserDidInTheShop
{
    public bool PlayerIdle;
    public bool PlayerScrolled;
    public bool PlayerOpenedVipPanel;
    public bool PlayerWatchedVideoAd;
    public string PlayerTriedToBuyItem;
    public string PlayerBuyedItem;

    public float Duration;
}

[System.Serializable]
public class WhatUserDidInTheVipPanel
{
    public bool PlayerIdle;
    public bool PlayerScrolled;
    public bool PlayerTriedToAccept;
    public bool PlayerAcceptedOffer;

    public EVIPWindowReferer Referer;

    public float Duration;
}

public class SerializableCustomEventParams
{
    private DevToDev.CustomEventParams OriginObject;

    /// <summary>
    /// Text copies of the added values, keyed like the DevToDev params.
    /// </summary>
    private Dictionary<string, string> _params;

    public SerializableCustomEventParams()
    {
        OriginObject = new DevToDev.CustomEventParams();
        _params = new Dictionary<string, string>();
    }

    public void AddParam(string key, int value)
    {
        OriginObject.AddParam(key, value);

        // A repeated key makes Dictionary.Add throw, after OriginObject has already taken the
        // value.
        _params.Add(key, value.ToString());
    }

    public void AddParam(string key, long value)
    {
        OriginObject.AddParam(key, value);

        _params.Add(key, value.ToString());
    }

    public void AddParam(string key, double value)
    {
        OriginObject.AddParam(key, value);

        // ToString uses the current culture, so 1.5 may be logged as "1,5".
        _params.Add(key, value.ToString());
    }

    public void AddParam(string key, string value)
    {
        OriginObject.AddParam(key, value);

        // A null value goes to DevToDev unchanged but is stored here as an empty string.
        if (value == null)
        {
            value = string.Empty;
        }

        _params.Add(key, value);
    }

    public CustomEventParams GetOriginObject()
    {
        return OriginObject;
    }

    public void PrintParams()
    {
        string s = string.Empty;
        // Builds one log entry with a "key = value" line per parameter.
        foreach (KeyValuePair<string, string> p in _params)
        {
            s += p.Key + " = " + p.Value + "\n";
        }
        Debug.Log(s);
    }
}
