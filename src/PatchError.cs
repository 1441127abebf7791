/*
 * Patch check error callback carrying one error description string.
 */
namespace DownloadManager
{
    public delegate void PatchError(string errorString);
}
