/*
 * Patch check stages: idle, fetch XML, parse, version check, done, error.
 */
namespace DownloadManager
{
    public enum PatchCheckState
    {
        PC_IDLE,
        PC_DOWNLOADING_XML,
        PC_PARSING_XML,
        PC_CHECKING_VERSION,
        PC_CHECK_COMPLETE,
        PC_ERROR
    }
}
