/*
 * Parses one comparison such as "gold >= 5;" into a variable name, a comparison type and an
 * integer value. The right side may be a number, "true" or "false", or the name of another global
 * variable. A missing sign or an unknown variable sets BadParse and logs an error.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;

public class ACondition
{
    public int Value;
    public string Variable;
    public EChoiceEntryCompareType CompareType;

    public bool BadParse;

    public ACondition(string _raw_script)
    {
        // Spaces at both ends and every semicolon are removed, so "gold >= 5;" becomes "gold >=
        // 5".
        _raw_script = _raw_script.Trim(' ');
        _raw_script = _raw_script.TrimEnd(';');
        _raw_script = _raw_script.Replace(";", string.Empty);

        // Two-character signs are checked before their one-character forms, so "<=" is never read
        // as "<". The matched index is cast to EChoiceEntryCompareType, which must list the
        // comparisons in this same order.
        string[] compare_signs_strings = new string[6] { "==", "!=", "<=", "<", ">=", ">" };
        int sign_ind = -1;
        for (int i = 0; i < compare_signs_strings.Length; i++)
        {
            if (_raw_script.IndexOf(compare_signs_strings[i]) != -1)
            {
                sign_ind = i;
                break;
            }
        }

        if (sign_ind != -1)
        {
            string curr_sign_string = compare_signs_strings[sign_ind];

            // Example: "gold >= 5" becomes "gold | 5", giving Variable "gold" and the value text
            // "5".
            string raw_operands = _raw_script.Replace(curr_sign_string, "|");
            string[] ops_strings = raw_operands.Split('|');

            CompareType = (EChoiceEntryCompareType)sign_ind;

            Variable = ops_strings[0].Trim(' ');
            string val_str = ops_strings[1].Trim(' ');
            int int_res = -1;
            if (Int32.TryParse(val_str, out int_res) || val_str == "true" || val_str == "false")
            {
                if (val_str == "true" || val_str == "false")
                {
                    // Boolean literals are stored as 1 for true and 0 for false.
                    Value = val_str == "true" ? 1 : 0;
                }
                else if (Int32.TryParse(val_str, out int_res))
                {
                    Value = int.Parse(val_str);
                }
                // With a literal right side, the left-hand name must exist among the global
                // variables, or the condition is marked bad.
                int found_index = -1;
                int iter = 0;
                foreach (var item in AJFlowPlayer.instance.GlobalVariablesList)
                {
                    if (item.Key == Variable)
                    {
                        found_index = iter;
                        break;
                    }
                    iter++;
                }
                if (found_index == -1)
                {
                    BadParse = true;
                }
            }
            else
            {
                // Otherwise the right side is read as another variable's name, and its current
                // value is copied into Value at parse time. In this branch the left-hand name is
                // not looked up.
                int found_index = -1;
                int iter = 0;
                foreach (var item in AJFlowPlayer.instance.GlobalVariablesList)
                {
                    if (item.Key == val_str)
                    {
                        found_index = iter;
                        Value = item.Value;
                        break;
                    }
                    iter++;
                }
                if (found_index == -1)
                {
                    BadParse = true;
                }                
            }
        }
        else
        {
            BadParse = true;
        }

        if (BadParse)
        {
            UnityEngine.Debug.LogError("CONDITION PARSE ERROR!");
        }
    }
}
