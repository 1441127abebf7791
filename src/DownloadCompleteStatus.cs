/*
 * Download outcomes; SolvitraDownloader picks one per run, with pause taking precedence.
 */
namespace DownloadManager
{
    public enum DownloadCompleteStatus
    {
        DL_STATUS_COMPLETE,
        DL_STATUS_PAUSE,
        DL_STATUS_CANCEL,
        DL_STATUS_BAD_CRC,
        DL_STATUS_NO_DISK_SPACE,
        DL_STATUS_ERROR
    };
}
