/*
 * Contract for a patch checker that exposes the patches found, up-to-date and running flags, error
 * details and a PatchCheckState, and reports errors through a PatchError event.
 */
using System.Collections.Generic;

namespace DownloadManager
{
    public interface IPatchCheck
    {
        List<Patch> Patches { get; }

        bool UpToDate { get; set; }

        bool IsRunning { get; set; }

        string Error { get; set; }

        bool CheckError { get; set; }

        PatchCheckState CheckState { get; }

        event PatchError ErrorCallback;

        void CheckForPatch();

        void Update();

        void ParseXML();

        void CheckExecutableVersions();

        void ThrowError(string errorCode);
    }
}
