/*
 * One row of LocalizTable: a text ID and its text.
 */
using System;

[Serializable]
public class LocalizTableData
{
    public string ID;
    public string Text;
}
