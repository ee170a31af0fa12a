/*
 * Runtime and saved offer state. BOfferGameData records one activated offer, and BOfferSLData
 * holds the saved lists that records move between. BOffersBookData and BOffersSystem carry a
 * book's server offer systems, of which one is chosen per book.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable]
public class BOfferGameData
{
    public string BookID;
    public string SystemName;

    public string OfferID;
    public string SpriteName;
    public string ViewFilename;
    /// <summary>
    /// End moment in DateTime ticks, compared with DateTime.Now.Ticks to detect expiry.
    /// </summary>
    public long FinishDT;

    public BOfferResult CalculatedResults;


    public override string ToString()
    {
        return string.Format("{0}/{1}/{2}", OfferID, BookID, SystemName);
    }
}


[Serializable]
public class BOfferSLData
{
    /// <summary>
    /// A record starts in ActiveOffers and is later moved to BoughtOffers or ExpiredOffers.
    /// </summary>
    public List<BOfferGameData> ActiveOffers;
    public List<BOfferGameData> BoughtOffers;
    public List<BOfferGameData> ExpiredOffers;


    /// <summary>
    /// Book ID mapped to the chosen system name; the name "0" means the book shows no offers.
    /// </summary>
    public Dictionary<string, string> AB_Data;
}


[Serializable]
public class BOffersBookData
{
    public string BookID;
    public List<string> ActiveAB;
    public List<BOffersSystem> Systems;
}


[Serializable]
public class BOffersSystem
{
    public string Name;
    public List<BOffer> Offers;
}


public class BOfferUISliderData
{
    public BOfferViewFile ViewJSON;

    public Sprite SlideBckg;
    public Font Font;
}
