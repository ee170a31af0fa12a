/*
 * Parses one instruction such as "Currency.Premium -= 5;" into a variable name, an action and an
 * integer value. The right side may be a number, "true" or "false", or the name of another global
 * variable. A missing sign or an unknown variable sets BadParse and logs an error.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public enum DInstuctionAction
{
    Equal = 0,
    Plus = 1,
    Minus = 2,
    Divide = 3,
    Decrement = Minus
}

public class AInstruction
{
    public int Value;
    public string Variable;
    public DInstuctionAction ActionType;

    public bool BadParse;

    public AInstruction(string _raw_script)
    {
        _raw_script = _raw_script.Trim(' ');
        _raw_script = _raw_script.TrimEnd(';');
        _raw_script = _raw_script.Replace(";", string.Empty);

        // Two-character signs are checked before "=", so "+=" is never read as "=".
        string[] action_signs_strings = new string[4] { "+=", "-=", "/=", "=" };
        DInstuctionAction[] actions = new DInstuctionAction[4] { DInstuctionAction.Plus, DInstuctionAction.Minus, DInstuctionAction.Divide, DInstuctionAction.Equal };
        int sign_ind = -1;
        for (int i = 0; i < action_signs_strings.Length; i++)
        {
            if (_raw_script.IndexOf(action_signs_strings[i]) != -1)
            {
                sign_ind = i;
                break;
            }
        }

        if (sign_ind != -1)
        {
            string curr_sign_string = action_signs_strings[sign_ind];

            // Example: "Currency.Good += 1" becomes "Currency.Good | 1".
            string raw_operands = _raw_script.Replace(curr_sign_string, "|");
            string[] ops_strings = raw_operands.Split('|');

            ActionType = actions[sign_ind];

            Variable = ops_strings[0].Trim(' ');
            string val_str = ops_strings[1].Trim(' ');

            if (!AJFlowPlayer.instance.GlobalVariablesList.ContainsKey(Variable))
            {
                BadParse = true;
            }
            else if (val_str == "true" || val_str == "false")
            {
                // Boolean literals are stored as 1 for true and 0 for false.
                Value = val_str == "true" ? 1 : 0;
            }
            else if (!Int32.TryParse(val_str, out Value))
            {
                // Otherwise the right side is read as another variable's name, and its current
                // value is copied into Value at parse time.
                ObscuredInt var_value;
                if (AJFlowPlayer.instance.GlobalVariablesList.TryGetValue(val_str, out var_value))
                {
                    Value = var_value;
                }
                else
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
            UnityEngine.Debug.LogError("INSTRUCTION PARSE ERROR!");
        }
    }
}
