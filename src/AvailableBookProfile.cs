/*
 * The release schedule of a book: how many chapters are open and when the next one comes, for
 * regular and for VIP players.
 */
using System;
using System.Globalization;

public class AvailableBookProfile
{
    private int AvailableChapters;
    private int VIPAvailableChapters;
    private string NextUpdate;
    private string VIPNextUpdate;

    public AvailableBookProfile(ServerBookData _data)
    {
        ServerBookProfile _profile = _data.Profiles.Public;
        AvailableChapters = _profile.AvailableChapters;
        VIPAvailableChapters = _profile.VIPAvailableChapters;
        NextUpdate = _profile.NextUpdate;
        VIPNextUpdate = _profile.VIPNextUpdate;
    }

    public int GetAvailableChaptersCount(bool _vip)
    {
        return _vip ? VIPAvailableChapters : AvailableChapters;
    }

    public DateTime GetNextUpdateDate(bool _vip)
    {
        string _date = _vip ? VIPNextUpdate : NextUpdate;

        if (string.IsNullOrEmpty(_date))
        {
            return DateTime.MinValue;
        }

        return DateTime.SpecifyKind(DateTime.ParseExact(_date, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), DateTimeKind.Utc);
    }
}
