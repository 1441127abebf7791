/*
 * Parameterless callback; Program answers it by ending the WinForms message loop.
 */
namespace DownloadManager
{
    public delegate void ExitAppCallback();
}
