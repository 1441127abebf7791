/*
 * Install result callback: success flag, file, friendly name, sku name and exit code.
 */
namespace DownloadManager
{
    public delegate void InstallComplete(bool succeeded, string localFilename, string friendlyName, string skuName, int exitCode);
}
