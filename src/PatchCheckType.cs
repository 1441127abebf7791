/*
 * Which component a patch check covers, with an unknown fallback value.
 */
namespace DownloadManager
{
    public enum PatchCheckType
    {
        PCT_LAUNCHER,
        PCT_PRIRETIA,
        PCT_GAME,
        PCT_UNKNOWN
    }
}
