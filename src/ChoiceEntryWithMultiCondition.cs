/*
 * Splits a condition joined by "&&" or "||" into single conditions and combines their results into
 * one CompareResult, setting BadParse when any part fails to parse. A single "||" anywhere
 * switches the whole expression to OR mode, and mixed operators are not grouped.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class ChoiceEntryWithMultiCondition : ChoiceEntry
{
    public bool OrMode;

    public bool BadParse;

    public bool CompareResult;

    public List<ChoiceEntryWithCondition> SubEntries;

    public ChoiceEntryWithMultiCondition(string _text, string _condition)
        : base(_text, EChoiceEntryType.WithMultiCondition)
    {
        OrMode = _condition.Contains("||");

        char[] seps = new char[1] { '|' };
        // Both operators become "|" before splitting, so "a==1||b==2" becomes "a==1|b==2" and
        // yields exactly two parts.
        string[] raw_ops = _condition.Replace("&&", "|").Replace("||", "|").Split(seps);

        SubEntries = new List<ChoiceEntryWithCondition>();
        for (int i = 0; i < raw_ops.Length; i++)
        {
            SubEntries.Add(new ChoiceEntryWithCondition(_text, raw_ops[i]));
        }

        CompareResult = false;
        for (int i = 0; i < SubEntries.Count; i++)
        {
            if (SubEntries[i].BadParse)
            {
                BadParse = true;
                break;
            }
        }

        // no_subentry_failed stays true only while no sub-result is false. In OR mode the loop
        // stops at the first true result, and in AND mode at the first false one. If no false
        // result was seen, the final check sets CompareResult to true.
        bool no_subentry_failed = true;
        for (int i = 0; i < SubEntries.Count; i++)
        {
            if (SubEntries[i].CompareResult)
            {
                if (OrMode) {
                    CompareResult = true;
                    break;
                }
            }
            else
            {
                no_subentry_failed = false;
                if(!OrMode)
                {
                    CompareResult = false;
                    break;
                }
            }
        }
        if (no_subentry_failed)
        {
            CompareResult = true;
        }
    }

    public string ConditionToString()
    {
        return string.Empty;
    }
}
