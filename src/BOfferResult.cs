/*
 * Parallel lists by index: currency names, their formula strings, and the integers computed from
 * those formulas at activation.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class BOfferResult
{
    public List<string> Currencies;
    public List<string> Values;

    public List<int> CalculatedValues;
}
