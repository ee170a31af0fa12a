/*
 * Activation rules for one offer: an inclusive chapter range, a variable test joined by
 * VarsOperator, and purchase and display history tests.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class BOfferCondition
{
    public int StartChapterN;
    public int EndChapterN;

    public string VarsOperator;
    public List<string> Vars;

    public List<string> IfOffersBought;
    public List<string> IfOffersNotBought;
    public List<string> IfOffersNotShowed;
}
