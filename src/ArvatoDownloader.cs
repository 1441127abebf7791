/*
 * Lets callers fetch a file by download token rather than by URL. DownloadFile turns the token
 * into a service URL and a local path, then hands both to an inner SolvitraDownloader that does
 * the transfer. Every status, progress, pause and cancel member, every control method and every
 * event forwards to that inner object. Only the token is kept here.
 */
using System;
using System.IO;

namespace DownloadManager
{
    /// <summary>
    /// Downloads DLC from the DLC download service. It takes a DownloadToken instead of a URL,
    /// fetches the file that the token names into the temp folder, and hands the transfer itself
    /// to a SolvitraDownloader.
    /// </summary>
    public class ArvatoDownloader : IDownloader
    {
        /// <summary>
        /// The escaped token is appended to this base as it stands, so the base has to end with a
        /// slash for the URL to keep its final path segment.
        /// </summary>
        private string DownloadServiceUrl = "http://downloads.example/dlc/";

        #region IDownloader
        public string DownloadFilename { get { return downloader.DownloadFilename; } set { downloader.DownloadFilename = value; } }
        /// <summary>
        /// This is the only member stored here rather than forwarded. DownloadFile sets it before
        /// each transfer, so it holds the token of the latest request.
        /// </summary>
        public string DownloadToken { get { return downloadToken; } set { downloadToken = value; } }
        public string Status { get { return downloader.Status; } set { downloader.Status = value; } }
        public string Error { get { return downloader.Error; } set { downloader.Error = value; } }
        public int Progress { get { return downloader.Progress; } set { downloader.Progress = value; } }
        public bool Downloading { get { return downloader.Downloading; } }
        public bool Paused { get { return downloader.Paused; } set { downloader.Paused = value; } }
        public bool Cancelled { get { return downloader.Cancelled; } set { downloader.Cancelled = value; } }
        public Patch CurrentPatch { get { return downloader.CurrentPatch; } set { downloader.CurrentPatch = value; } }

        public event DownloadComplete CompleteCallback
        {
            add { downloader.CompleteCallback += value; }
            remove { downloader.CompleteCallback -= value; }
        }

        public event DownloadError ErrorCallback
        {
            add { downloader.ErrorCallback += value; }
            remove { downloader.ErrorCallback -= value; }
        }

        public event DownloadProgress ProgressCallback
        {
            add { downloader.ProgressCallback += value; }
            remove { downloader.ProgressCallback -= value; }
        }

        public void Init()
        {
            downloader.Init();
        }

        public bool Start()
        {
            return downloader.Start();
        }

        public void Pause()
        {
            downloader.Pause();
        }

        public void Stop()
        {
            downloader.Stop();
        }

        /// <summary>
        /// The first argument is the download token. An empty local path puts the file in the
        /// temp folder under the token's name.
        /// </summary>
        public void DownloadFile(string downloadToken, string localFilePath, bool updateProgress, bool requiresRestart)
        {
            DownloadToken = downloadToken;
            if (String.IsNullOrEmpty(localFilePath))
            {
                // The raw token names the local file, while the URL gets the escaped form. For
                // example, token "a b" gives "a b.exe" in the temp folder and "a%20b" at the end
                // of the URL.
                localFilePath = Path.Combine(Path.GetTempPath(), downloadToken + ".exe");
            }
            downloader.DownloadFile(DownloadServiceUrl + Uri.EscapeDataString(downloadToken), localFilePath, updateProgress, requiresRestart);
        }

        public void DownloadPatch(Patch patch)
        {
            // Because the path passed is empty, every patch fetched this way lands in the temp
            // folder under its token's name.
            DownloadFile(patch.DownloadToken, "", patch.UpdateProgress, patch.RequiresRestart);
        }
        #endregion

        #region Private Data
        /// <summary>
        /// This is set when the object is built and never replaced, so the forwarding members above
        /// always have a target.
        /// </summary>
        private SolvitraDownloader downloader = new SolvitraDownloader();
        private string downloadToken;
        #endregion
    }
}
