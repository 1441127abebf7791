/*
 * Progress callback receiving the integer percent of bytes downloaded so far.
 */
namespace DownloadManager
{
    public delegate void DownloadProgress(int percentComplete);
}
