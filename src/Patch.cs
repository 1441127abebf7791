/*
 * Data record for one downloadable patch: source URL, target path, expected Base64 SHA-1 text,
 * flags that steer how the downloader resumes, reports progress and notifies, and version and type
 * tags. The constructor assigns every field, so a new Patch holds no null string or Version.
 */
using System;

namespace DownloadManager
{
    public class Patch
    {
        public Version Version;
        public Version EndVersion;
        public string SkuName;
        public string Description;
        public string PatchURL;
        public string LocalFilename;
        public long FileSize;
        public long ContentLength;
        public bool Installed;
        public bool RequiresRestart;
        public bool DeleteOnCompletion;
        public bool UpdateProgress;
        public bool NotifyOnCompletion;
        public string CommandlineArguments;
        public string DownloadToken;
        public string SHA1Hash;
        public UpdateType UpdateType;
        public PatchType PatchType;

        /// <summary>
        /// True whenever DownloadToken is non-empty.
        /// </summary>
        public bool IsArvatoDownload
        {
            get { return !String.IsNullOrEmpty(DownloadToken); }
        }

        public Patch()
        {
            Version = new Version();
            EndVersion = new Version(); 
            SkuName = "";
            Description = "";
            PatchURL = "";
            LocalFilename = "";
            FileSize = 0;
            ContentLength = 0;
            Installed = false;
            RequiresRestart = false;
            DeleteOnCompletion = false;
            UpdateProgress = false;
            // The only flag that defaults to true, so completion callbacks fire unless a caller
            // turns them off.
            NotifyOnCompletion = true;
            CommandlineArguments = "";
            DownloadToken = "";
            SHA1Hash = "";
            UpdateType = DownloadManager.UpdateType.UT_OPTIONAL;
            PatchType = DownloadManager.PatchType.PT_UNKNOWN;
        }
    }

}
