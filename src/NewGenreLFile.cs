/*
 * Names of the genres that come in the newgenres bundle (TextAsset "localiz-russian").
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NewGenreLFile
{
    public List<NewGenreLEntry> Categories;
}

[Serializable]
public class NewGenreLEntry
{
    public string ID;
    public string Name;
}
