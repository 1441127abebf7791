/*
 * Parameterless callback for the game shutting down, carrying no data.
 */
namespace DownloadManager
{
    public delegate void LauncherGameShutdown();
}
