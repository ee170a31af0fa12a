/*
 * Parses a stage-direction script such as "gold -= 10;" into a choice that either costs or grants
 * currency. The amount is either a literal number or the current value of a named global story
 * variable. For a spending choice it also asks BookController.CheckChoiceCondition whether the
 * currency is at least the price. ConditionToString then produces the cost or reward caption.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;

public class ChoiceEntryWithPrice : ChoiceEntry
{
    public int PriceValue;
    public string PriceCurrency;
    public EChoiceEntryPriceType DiffType;
    public bool EnoughResources;

    public bool BadParse;

    public ChoiceEntryWithPrice(string _text, string _condition)
        : base(_text, EChoiceEntryType.WithPrice)
    {
        // The index of the matched sign in this array is cast straight to EChoiceEntryPriceType,
        // so that enum must list its members in the same order, "-=" first and "+=" second.
        string[] compare_signs_strings = new string[2] { "-=", "+=" };
        char[] trim_separators = new char[2] { ' ', ';' };
        int sign_ind = -1;
        for (int i = 0; i < compare_signs_strings.Length; i++)
        {
            if (_condition.Contains(compare_signs_strings[i]))
            {
                sign_ind = i;
                break;
            }
        }

        if (sign_ind != -1)
        {
            string curr_sign_string = compare_signs_strings[sign_ind];
            DiffType = (EChoiceEntryPriceType)sign_ind;

            // Worked example: "gold -= 10;" becomes "gold | 10;", which splits into "gold " and "
            // 10;". Trimming spaces and semicolons then leaves currency "gold" and value 10.
            string raw_operands = _condition.Replace(curr_sign_string, "|");
            string[] ops_strings = raw_operands.Split('|');

            PriceCurrency = ops_strings[0].Trim(trim_separators);
            string val_str = ops_strings[1].Trim(trim_separators);
            int int_res = -1;
            if (Int32.TryParse(val_str, out int_res))
            {
                PriceValue = int.Parse(val_str);
            }
            else
            {
                // A non-numeric amount is read as the name of a global variable, and that
                // variable's current value becomes the price. If no variable has that name,
                // PriceValue stays 0 and BadParse is set.
                int found_index = -1;
                int iter = 0;
                foreach (var item in AJFlowPlayer.instance.GlobalVariablesList)
                {
                    if (item.Key == val_str)
                    {
                        found_index = iter;
                        PriceValue = item.Value;
                        break;
                    }
                    iter++;
                }
                if (found_index == -1)
                {
                    BadParse = true;
                }
            }

            string localized_currency_key = "Currency." + PriceCurrency[0].ToString().ToUpper() + PriceCurrency.Substring(1);

            // Only spending choices are checked against the player's balance with a MoreOrEqual
            // comparison; reward choices are always marked affordable.
            if (DiffType == EChoiceEntryPriceType.Variations)
            {
                EnoughResources = BookController.CheckChoiceCondition(PriceCurrency, PriceValue, EChoiceEntryCompareType.MoreOrEqual);
            }
            else
            {
                EnoughResources = true;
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

    public string ConditionToString()
    {
        // Spending choices render as a cost caption and every other type as a "you will receive"
        // caption, both showing the amount and then the currency.
        switch (DiffType)
        {
            case EChoiceEntryPriceType.Variations:
                return string.Format("Стоимость: {0} {1}", PriceValue, PriceCurrency);
            default:
                return string.Format("Вы получите: {0} {1}", PriceValue, PriceCurrency);
        }
    }
}
