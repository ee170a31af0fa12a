/*
 * What the client knows about a book of the catalogue, filled by ServerManager.
 */

public class AvailableBookInfo
{
    public string UID;
    public BookVersionInfo Versions;
    public BookPreviewInfo PreviewInfo;
    public AvailableBookProfile Profile;

    public bool UpdatesWeekly;
    public int[] UpdateWeeklyDays;
    public bool New;
    public bool IsReadyForThisClientVersion;

    public int DiamondsForUnlock;
    public bool UnlockingForDiamonds;
}
