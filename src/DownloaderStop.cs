/*
 * Callback for a downloader stop, taking a single pause flag.
 */
namespace DownloadManager
{
    public delegate void DownloaderStop(bool pause);
}
