/*
 * One book of the catalogue. UpdatesWeekly holds day indexes, or -1 in slot 0 when the book is
 * not updated weekly.
 */
using System;

[Serializable]
public class ServerBookData
{
    public string UniqueID;
    public ServerBookProfiles Profiles;
    public int[] UpdatesWeekly;
    public bool New;
    public int MinClientVersion;
    public int DiamondsForUnlock;
}

[Serializable]
public class ServerBookProfiles
{
    public ServerBookProfile Public;
}

/// <summary>
/// NextUpdate and VIPNextUpdate are UTC "yyyy-MM-dd HH:mm", empty when no release is planned.
/// </summary>
[Serializable]
public class ServerBookProfile
{
    public BookVersionInfo Versions;
    public int AvailableChapters;
    public int VIPAvailableChapters;
    public string NextUpdate;
    public string VIPNextUpdate;
}
