/*
 * Install failure callback with file path, friendly name and an error code.
 */
namespace DownloadManager
{
    public delegate void InstallError(string localFilename, string friendlyName, string errorCode);
}
