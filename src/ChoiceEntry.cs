/*
 * Holds the labels of choice options and parses their extra data. ChoiceEntry is a plain text and
 * type pair. WardrobeEntry pairs a cloth ID with a premium price, using -1 as a marker in both.
 * ChoiceEntryWithCondition parses a condition such as "keys >= 3" in its constructor, resolves a
 * named right side from AJFlowPlayer's variables, and stores the result of
 * BookController.CheckChoiceCondition.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

//Класс, хранящий данные о лейбле в выборе для последующих проверок
public class ChoiceEntry
{
    public string Text;
    public EChoiceEntryType Type;

    public ChoiceEntry(string _text, EChoiceEntryType _type = EChoiceEntryType.Normal)
    {
        Text = _text;
        Type = _type;
    }
}

public class WardrobeEntry
{
    public WardrobeEntry(int _cloth_id, int _price)
    {
        ClothID = _cloth_id;
        PriceInPremium = _price;
    }

    public int PriceInPremium;
    public int ClothID;

    /// <summary>
    /// A price of -1 marks a non-premium item; any other value, including 0, counts as premium.
    /// </summary>
    public bool IsItPremium()
    {
        return PriceInPremium != -1;
    }

    /// <summary>
    /// A ClothID of -1 is reported as the current cloth.
    /// </summary>
    public bool IsItCurrentCloth()
    {
        return ClothID == -1;
    }
}

public class ChoiceEntryWithCondition : ChoiceEntry
{
    public int CompareValue;
    public int CompareDisplayValue;
    public string CompareCurrency;
    public EChoiceEntryCompareType CompareType;

    public bool CompareResult;
    public bool BadParse;

    public ChoiceEntryWithCondition(string _text, string _condition) : base (_text, EChoiceEntryType.WithCondition)
    {
        // Each two-character operator is tested before the one-character operator it starts with,
        // so ">=" is never read as ">". The matching index is cast straight to
        // EChoiceEntryCompareType, so the enum's order must match this array.
        string[] compareTypeStrings = new string[6] {
            "==",
            "!=",
            "<=",
            "<",
            ">=",
            ">"
        };
        char[] delimitiers = new char[2] {' ', ';'};

        int compareTypeIndex = -1;
        for (int i = 0; i < compareTypeStrings.Length; i++)
        {
            if (_condition.Contains(compareTypeStrings[i]))
            {
                compareTypeIndex = i;
                break;
            }
        }

        if (compareTypeIndex != -1)
        {
            string compareTypeString = compareTypeStrings[compareTypeIndex];
            CompareType = (EChoiceEntryCompareType)compareTypeIndex;

            // The operator is replaced with "|" and the string split, giving the left name and the
            // right value; "keys >= 3;" becomes "keys" and "3" after trimming spaces and
            // semicolons.
            string[] leftRightUnparsed = _condition.Replace(compareTypeString, "|").Split('|');

            CompareCurrency = leftRightUnparsed[0].Trim(delimitiers);

            string temporaryValueString = leftRightUnparsed[1].Trim(delimitiers);
            if (int.TryParse(temporaryValueString, out int i))
            {
                CompareValue = int.Parse(temporaryValueString);
            }
            else
            {
                // A right side that is not a number is treated as a variable name and matched by
                // exact key in AJFlowPlayer.instance's variables; with no match, BadParse is set
                // and CompareValue stays 0.
                int temporaryIndex = -1;
                int c = 0;
                foreach (KeyValuePair<string, ObscuredInt> kp in AJFlowPlayer.instance.GlobalVariablesList)
                {
                    if (kp.Key == temporaryValueString)
                    {
                        temporaryIndex = c;
                        CompareValue = kp.Value;
                        break;
                    }
                    c++;
                }

                if (temporaryIndex == -1)
                {
                    BadParse = true;
                }
            }

            string actual_string = "Currency." + CompareCurrency[0].ToString().ToUpper() + CompareCurrency.Substring(1);

            // For the More and Less types the displayed value is shifted by one, so a compare
            // value of 4 shows as 5 for More and as 3 for Less.
            CompareDisplayValue = CompareValue;
            if (CompareType == EChoiceEntryCompareType.More)
            {
                CompareDisplayValue++;
            }
            else if (CompareType == EChoiceEntryCompareType.Less)
            {
                CompareDisplayValue--;
            }

            // CompareResult is computed once, in the constructor, so later changes to the
            // variables do not update it.
            CompareResult = BookController.CheckChoiceCondition(CompareCurrency, CompareValue, CompareType);
        }
        else
        {
            BadParse = true;
        }

        if (BadParse)
        {
            Debug.LogError("CONDITION PARSE ERROR!");
        }
    }

    public string ConditionToString()
    {
        return "Условие: " + CompareCurrency + " " + CompareType.ToString() + " " + CompareValue;
    }
}
