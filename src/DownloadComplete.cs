/*
 * Completion callback carrying the final DownloadCompleteStatus and the local file path.
 */
namespace DownloadManager
{
    public delegate void DownloadComplete(DownloadCompleteStatus status, string localFilename);    
}
