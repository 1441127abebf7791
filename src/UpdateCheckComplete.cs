namespace DownloadManager
{
    public delegate void UpdateCheckComplete(bool updatesAvailable, UpdateType updateType);
}
