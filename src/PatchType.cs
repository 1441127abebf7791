/*
 * Kinds of patch content; a new Patch starts as PT_UNKNOWN.
 */
namespace DownloadManager
{
    public enum PatchType
    {
        PT_UNKNOWN,
        PT_LAUNCHER,
        PT_GAME,
        PT_SCUI
    }
}
