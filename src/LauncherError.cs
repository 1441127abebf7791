/*
 * Launcher error callback that passes a single error code string.
 */
namespace DownloadManager
{
    public delegate void LauncherError(string errorCode);
}
