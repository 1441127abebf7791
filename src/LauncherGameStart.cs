/*
 * Parameterless callback for the game starting, carrying no data.
 */
namespace DownloadManager
{
    public delegate void LauncherGameStart();
}
