namespace DownloadManager
{
    public enum UpdateType
    {
        UT_MANDATORY,
        UT_OPTIONAL
    }
}
