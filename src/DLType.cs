/*
 * Enumerates the two download types known to this namespace.
 */
namespace DownloadManager
{
    public enum DLType
    {
        DL_SOLVITRA,
        DL_ARVATO
    }
}
