/*
 * Builds one dialogue menu from the branches of a story node, localizing each branch's text and
 * stage directions and turning each branch into a choice entry. The first branch alone decides the
 * menu text and whether the whole menu runs on a timer. Stage directions then pick the entry kind.
 * Empty directions, timer markers or bare "t"-numbers give a plain entry, "-=" or "+=" give a
 * priced entry, and anything else is parsed as a condition.
 */
using System.Collections.Generic;

public class DialogChoice
{
    public string RootTechID;

    public string MenuText;

    public AJMetaCharacterData SpeakerData;
    public string SpeakerName;
    public string SpeakerLocalizedName;

    public EDialogChoiceType Type;

    public ChoiceEntry[] Entries;

    public DialogChoice(string _root_tech_id, List<AJObj> _branches,
                        string _player_name, string _speaker_localized_name, 
                        AJMetaCharacterData _speaker_data)
    {
        int cnt = _branches.Count;
        RootTechID = _root_tech_id;
        // There is one entry per branch, in branch order, so Entries[i] always matches
        // _branches[i].
        Entries = new ChoiceEntry[cnt];

        SpeakerData = _speaker_data;
        SpeakerName = SpeakerData.DisplayName;
        SpeakerLocalizedName = _speaker_localized_name;

        for (int i = 0; i < cnt; i++)
        {
            AJObj b = _branches[i];
            
            string entry_text = LocalizController.instance.GetBookLocalizString(b.Properties.Text);
            string stage_dirrections = LocalizController.instance.GetBookLocalizString(b.Properties.StageDirections);

            // The literal token "pname" anywhere in the text is replaced with the player's name.
            entry_text = entry_text.Replace("pname", _player_name);

            // Menu text and menu type come from the first branch only; timer markers on later
            // branches do not change the type.
            if (i == 0)
            {
                MenuText = LocalizController.instance.GetBookLocalizString(b.Properties.MenuText);
                if (stage_dirrections.Contains("timer;") || stage_dirrections.Contains("timer_5"))
                {
                    Type = EDialogChoiceType.WithTimer;
                }
                else
                {
                    Type = EDialogChoiceType.Normal;
                }
            }

            ChoiceEntry ce;
            if (string.IsNullOrEmpty(stage_dirrections) || 
                stage_dirrections.Contains("timer;") || 
                stage_dirrections.Contains("timer_5"))
            {
                ce = new ChoiceEntry(entry_text, EChoiceEntryType.Normal);
            }
            else
            {
                // Strips every "t" and ";" so that a direction like "t5;" becomes "5", and if that
                // parses as an integer the entry stays plain. Directions containing any other
                // letters fail this parse and fall through to price or condition handling.
                string val = stage_dirrections.Replace("t", string.Empty).Replace(";", string.Empty);
                int result;
                if (int.TryParse(val, out result))
                {
                    ce = new ChoiceEntry(entry_text, EChoiceEntryType.Normal);
                }
                else
                {
                    if (stage_dirrections.Contains("-=") || stage_dirrections.Contains("+="))
                    {
                        ce = new ChoiceEntryWithPrice(entry_text, stage_dirrections);
                    }
                    else
                    {
                        // For combined conditions only the first operand is kept, so "a==1&&b==2"
                        // is checked as "a==1" alone.
                        if (stage_dirrections.Contains("&&") || stage_dirrections.Contains("||"))
                        {
                            char[] seps = new char[1] { '|' };
                            string[] raw_ops = stage_dirrections.Replace("&&", "|").Replace("||", "|").Split(seps);
                            ce = new ChoiceEntryWithCondition(entry_text, raw_ops[0]);
                        }
                        else
                        {
                            ce = new ChoiceEntryWithCondition(entry_text, stage_dirrections);
                        }
                    }
                }
            }

            Entries[i] = ce;
        }
    }
}
