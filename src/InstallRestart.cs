/*
 * Parameterless install restart callback that passes no data at all.
 */
namespace DownloadManager
{
    public delegate void InstallRestart();
}
