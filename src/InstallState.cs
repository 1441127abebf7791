/*
 * Installer states: idle, running, error and restart, in that order.
 */
namespace DownloadManager
{
    public enum InstallState
    {
        INSTALL_IDLE,
        INSTALL_RUNNING,
        INSTALL_ERROR,
        INSTALL_RESTART
    }
}
