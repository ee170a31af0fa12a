/*
 * Server-defined offer: timing, priority, activation condition, reward formulas and display names,
 * with defaults filled in by BookOffersController.
 */
using System;


[Serializable]
public class BOffer
{
    public string ID;
    public int PriceID;
    public int Timer;
    public int DelayAfterChoiceAppears;
    public int Priority;

    public BOfferCondition Condition;
    public BOfferResult Result;

    public string SpriteName;
    public string ViewFilename;
}
