/*
 * Contract for a background file downloader. A caller hands it a Patch through DownloadPatch, or
 * builds one with DownloadFile, and then calls Start. Pause and Stop request an early end, and
 * results arrive through the completion, progress and error events.
 */
using System;

namespace DownloadManager
{
    public interface IDownloader
    {
        string DownloadFilename { get; set; }

        int Progress { get; set; }

        bool Downloading { get; }

        string Error { get; set; }

        string Status { get; set; }

        string DownloadToken { get; set; }

        bool Paused { get; set; }

        bool Cancelled { get; set; }

        Patch CurrentPatch { get; set; }

        void Init();

        bool Start();

        void Pause();

        void Stop();

        void DownloadFile(string downloadUrl, string localFilePath, bool updateProgress, bool requiresRestart);

        void DownloadPatch(Patch patch);

        event DownloadComplete CompleteCallback;

        event DownloadProgress ProgressCallback;

        event DownloadError ErrorCallback;
    }
}
