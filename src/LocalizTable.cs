/*
 * The table of general texts (Resources/Localization/<language>/LocalizTable).
 */
using UnityEngine;

public class LocalizTable : ScriptableObject
{
    public LocalizTableData[] dataArray;
}
