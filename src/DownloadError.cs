/*
 * Error callback; SolvitraDownloader passes a short code such as "ErrorTransfer".
 */
namespace DownloadManager
{
    public delegate void DownloadError(string errorString);
}
