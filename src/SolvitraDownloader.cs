/*
 * Downloads one patch file over HTTP on a worker thread, resuming a partial file where it can and
 * checking the result against an optional SHA-1 hash. A caller sets the job with DownloadPatch or
 * DownloadFile, then calls Start, which resets the counters and flags and launches DoDownload.
 * Pause and Stop only set flags that the read loop polls between chunks. DoDownload reduces the
 * run to one DownloadCompleteStatus and raises ErrorCallback and CompleteCallback on the worker
 * thread.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace DownloadManager
{
    public class SolvitraDownloader : IDownloader
    {  
        #region IDownloader
        public string DownloadFilename { get { return downloadFilename; } set { downloadFilename = value; } }
        public string DownloadToken { get { return downloadToken; } set { downloadToken = value; } }
        /// <summary>
        /// These setters raise PropertyChanged. DoDownload sets them from the worker thread, so
        /// handlers run on that thread.
        /// </summary>
        public string Status { get { return status; } set { status = value; OnPropertyChanged("Status"); } }
        public string Error { get { return error; } set { error = value; OnPropertyChanged("Error"); } }
        public int Progress { get { return progress; } set { progress = value; OnPropertyChanged("Progress"); } }
        public bool Downloading { get { return downloading; } set { downloading = value; OnPropertyChanged("Downloading"); } }
        public bool Paused { get { return paused; } set { paused = value; OnPropertyChanged("Paused"); } }
        public bool Cancelled { get { return cancelled; } set { cancelled = value; OnPropertyChanged("Cancelled"); } }
        public Patch CurrentPatch { get { return currentPatch; } set { currentPatch = value; } }

        public event DownloadComplete CompleteCallback;
        public event DownloadError ErrorCallback;
        public event DownloadProgress ProgressCallback;

        public void Init()
        {

        }

        /// <summary>
        /// Returns false while an earlier download thread is still alive, which includes calls made
        /// from inside the completion or error callbacks. Otherwise it zeroes the byte counters,
        /// clears Paused and Cancelled, and runs DoDownload on a new thread for the current
        /// CurrentPatch.
        /// </summary>
        public bool Start()
        {
            if (downloadThread != null)
            {
                if (downloadThread.IsAlive)
                {
                    return false;
                }
            }

            bytesRead = 0;
            totalBytes = 0;
            this.Downloading = true;
            this.Progress = 0;
            this.Paused = false;
            this.Cancelled = false;

            downloadThread = new Thread(new ThreadStart(DoDownload));
            downloadThread.Start();
            
                

            return true;
        }

        /// <summary>
        /// Only sets a flag. The read loop stops after its current 2048-byte chunk, the partial
        /// file stays on disk for a later resume, and no completion callback follows.
        /// </summary>
        public void Pause()
        {
            this.Paused = true;
        }

        /// <summary>
        /// Sets the flag polled by the read loop. The run ends as DL_STATUS_CANCEL, which
        /// CompleteCallback reports when NotifyOnCompletion is set, and the partial file stays on
        /// disk.
        /// </summary>
        public void Stop()
        {
            this.Cancelled = true;
        }

        /// <summary>
        /// Only stores the patch; nothing is fetched until Start runs.
        /// </summary>
        public void DownloadPatch(Patch patch)
        {            
            currentPatch = patch;
        }

        /// <summary>
        /// Wraps the arguments in a new Patch whose other fields keep their defaults: no hash
        /// check, ContentLength 0 and NotifyOnCompletion true.
        /// </summary>
        public void DownloadFile(string downloadUrl, string localFilePath, bool updateProgress, bool requiresRestart)
        {
            Patch p = new Patch();
            p.UpdateProgress = updateProgress;
            p.LocalFilename = localFilePath;
            p.PatchURL = downloadUrl;
            p.RequiresRestart = requiresRestart;

            currentPatch = p;
        }
        #endregion

        #region IDownloader Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Returns true when the patch has no expected hash and false when the file is missing.
        /// Otherwise it compares the Base64 text of the file's SHA-1 digest with SHA1Hash exactly,
        /// so case matters; a 20-byte digest gives 28 characters ending in '='.
        /// </summary>
        private bool CheckExeHash(string filename)
        {
            string sha1String = "";
            string expectedHash = this.CurrentPatch.SHA1Hash;
            if (String.IsNullOrEmpty(expectedHash))
            {
                return true;
            }

            
            if (!File.Exists(filename))
            {
                return false;
            }

            SHA1 sha1 = SHA1.Create();
            Stream fileStream = new FileStream(filename, FileMode.Open);
            
            if (fileStream != null)
            {
                byte[] hashBytes = sha1.ComputeHash(fileStream);
                sha1String = Convert.ToBase64String(hashBytes);
            }
            fileStream.Close();

            if (sha1String == expectedHash)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the file size with a HEAD request. On any failure it sets Error and returns 0,
        /// which rules out a resume range, the already-complete test and progress above 0.
        /// </summary>
        private long GetContentLength(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "HEAD";
            req.KeepAlive = false;
            try
            {
                using (WebResponse resp = req.GetResponse())
                {                    
                    return resp.ContentLength;
                }
            }
            catch(Exception)
            {
                Error = Localization.Instance.GetString("NoServerConnection");                
                return 0;
            }

        }

        /// <summary>
        /// True when some drive root is a case-insensitive prefix of LocalFilename and that drive
        /// has more free bytes than ContentLength. For "D:\x\p.exe" only "D:\" can match. A
        /// relative path matches no drive and gives false, and with a ContentLength of 0 any free
        /// space passes.
        /// </summary>
        private bool CheckForDiskSpace(Patch patch)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            bool retVal = false;
            foreach (DriveInfo drive in drives)
            {
                if (patch.LocalFilename.ToLower().StartsWith(drive.Name.ToLower()) && drive.AvailableFreeSpace > patch.ContentLength)
                {
                    retVal = true;
                }                
            }
            return retVal;
        }

        /// <summary>
        /// Sizes the job, checks disk space, then skips, resumes or restarts the file and streams
        /// it in 2048-byte chunks. Afterwards it verifies the hash and raises the callbacks. If
        /// CurrentPatch is null, it raises nothing and leaves Downloading set.
        /// </summary>
        private void DoDownload()
        {            
            bool errorNoDiskSpace = false;
            bool errorInDL = false;
            bool errorBadCRC = false;

            // Catches a Pause or Stop that arrives between Start clearing the flags and this
            // thread starting. It returns before Downloading is reset or any callback fires.
            if (Paused || Cancelled)
            {
                return;
            }

            if (currentPatch != null)
            {
                // ContentLength is fetched only for progress-reporting patches; otherwise the
                // patch's own value drives the disk check and the completeness test.
                if (currentPatch.UpdateProgress)
                {
                    currentPatch.ContentLength = GetContentLength(currentPatch.PatchURL);
                    totalBytes += currentPatch.ContentLength;
                }
                
                if (!CheckForDiskSpace(currentPatch))
                {
                    errorNoDiskSpace = true;
                }

                if (!errorNoDiskSpace)
                {
                    try
                    {
                        long startPos = 0;
                        bool hasExistingFile = false;
                        if (File.Exists(currentPatch.LocalFilename))
                        {
                            // A RequiresRestart patch never resumes: the old file is deleted, a
                            // failed delete is ignored, and the download starts at byte 0.
                            if (currentPatch.RequiresRestart)
                            {
                                if (File.Exists(currentPatch.LocalFilename))
                                {
                                    try { File.Delete(currentPatch.LocalFilename); }
                                    catch (Exception) { }
                                }
                                startPos = 0;
                            }
                            else
                            {
                                // The existing length becomes the resume offset and counts as
                                // already read. For example, 40 MB on disk of a 100 MB file means
                                // the first progress report is at least 40.
                                FileStream fs = new FileStream(currentPatch.LocalFilename, FileMode.Open);
                                startPos = fs.Length;
                                bytesRead += startPos;

                                // A file at least ContentLength bytes long counts as finished. No
                                // request is sent, but the file still goes through the hash check.
                                if (currentPatch.ContentLength > 0 && fs.Length >= currentPatch.ContentLength)
                                {
                                    hasExistingFile = true;
                                }
                                fs.Close();
                            }
                        }
                        else
                        {
                            startPos = 0;
                        }

                        if (!hasExistingFile)
                        {
                            this.DownloadFilename = currentPatch.LocalFilename;
                            
                            Uri patchUri = new Uri(currentPatch.PatchURL);
                            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(patchUri);
                            httpReq.KeepAlive = false;
                            // A Range header is sent only when resuming a known-size,
                            // progress-reporting patch; otherwise the whole file is requested.
                            if (startPos > 0 && currentPatch.ContentLength > 0 && currentPatch.UpdateProgress)
                            {
                                httpReq.AddRange(startPos, currentPatch.ContentLength);
                            }
                            
                            httpReq.Credentials = CredentialCache.DefaultCredentials;
                            using (HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse())
                            {

                                responseStream = httpResp.GetResponseStream();

                                // Without a range answer the whole file comes, so it replaces the part.
                                if (httpResp.StatusCode != HttpStatusCode.PartialContent)
                                {
                                    // The resume offset is taken back out of bytesRead because the
                                    // file is rewritten from the start.
                                    bytesRead -= startPos;
                                    localStream = new FileStream(currentPatch.LocalFilename, FileMode.Create, FileAccess.Write, FileShare.None);                                    
                                }
                                else
                                {
                                    // A 206 reply carries only the missing bytes, so they are
                                    // appended to the existing part.
                                    localStream = new FileStream(currentPatch.LocalFilename, FileMode.Append, FileAccess.Write, FileShare.None);
                                }
                                    
                                int bytesSize = 0;
                                byte[] downLoadBuffer = new byte[2048];

                                while ((bytesSize = responseStream.Read(downLoadBuffer, 0, downLoadBuffer.Length)) > 0)
                                {
                                    localStream.Write(downLoadBuffer, 0, bytesSize);
                                    bytesRead += bytesSize;

                                    if (currentPatch.UpdateProgress)
                                    {
                                        // Integer arithmetic on longs: 75,000 of 300,000 bytes
                                        // gives 25. A total of 0 keeps progress at 0.
                                        double percentage = (totalBytes > 0) ? bytesRead * 100 / totalBytes : 0;
                                        this.Progress = (int)percentage;

                                        if (ProgressCallback != null) { ProgressCallback(Progress); }
                                    }
                                    else
                                    {
                                        this.Progress = 0;
                                    }

                                    // The flags are checked only after a chunk is written, so a
                                    // stop takes effect at a chunk boundary.
                                    if (Paused || Cancelled)
                                    {                                        
                                        break;
                                    }
                                }
                            }
                        }
                    }
                
                    catch (Exception)
                    {                       
                        // Any failure while opening, requesting or copying counts as a transfer
                        // error. Error receives text from Localization, while ErrorCallback later
                        // gets a fixed code.
                        errorInDL = true;
                        Error = Localization.Instance.GetString("TransferError");
                    }
                    finally
                    {
                        // This runs on success and after a break too, so the file handle is
                        // released before CheckExeHash reopens the file.
                        if (localStream != null)
                        {
                            localStream.Close();
                        }
                        if (responseStream != null)
                        {
                            responseStream.Close();
                        }
                    }
                }

                // Precedence: Paused, then Cancelled, then success, transfer error and no disk
                // space. A paused run reports PAUSE even after a transfer error, though
                // ErrorCallback still fires.
                DownloadCompleteStatus status = DownloadCompleteStatus.DL_STATUS_ERROR;
                
                if (Paused)
                {
                    Status = "Paused";
                    status = DownloadCompleteStatus.DL_STATUS_PAUSE;
                }
                else if (Cancelled)
                {
                    Status = "Cancelled";
                    status = DownloadCompleteStatus.DL_STATUS_CANCEL;
                }
                else if (!Paused && !Cancelled && !errorInDL && !errorNoDiskSpace)
                {
                    Status = "Complete";
                    status = DownloadCompleteStatus.DL_STATUS_COMPLETE;
                    // Only a run with no flags and no errors is hash-checked. A mismatch deletes
                    // the file, so the next Start fetches it fresh instead of resuming or
                    // accepting the bad copy.
                    bool hashMatch = CheckExeHash(CurrentPatch.LocalFilename);
                    if (hashMatch)
                    {
                        status = DownloadCompleteStatus.DL_STATUS_COMPLETE;
                        errorBadCRC = false;
                    }
                    else
                    {
                        status = DownloadCompleteStatus.DL_STATUS_BAD_CRC;
                        errorBadCRC = true;
                        if (File.Exists(CurrentPatch.LocalFilename))
                        {                           
                            try { File.Delete(CurrentPatch.LocalFilename); }
                            catch (Exception) { }
                        }
                    }
                }
                else if (errorInDL)
                {
                   status = DownloadCompleteStatus.DL_STATUS_ERROR;
                }
                else if (errorNoDiskSpace)
                {
                   status = DownloadCompleteStatus.DL_STATUS_NO_DISK_SPACE;
                }

                //reset the logic
                this.Downloading = false;
                
                // Error codes go by precedence: bad hash, then no disk space, then transfer. A
                // pause or cancel alone raises no error.
                if (errorInDL || errorBadCRC || errorNoDiskSpace)
                {
                    if (ErrorCallback != null)
                    {
                        string err = "";
                        if (errorBadCRC)
                        {
                            err = "ErrorBadCRC";
                        }
                        else if (errorNoDiskSpace)
                        {
                            err = "ErrorNoDiskSpace";
                        }
                        else
                        {
                            err = "ErrorTransfer";
                        }

                        ErrorCallback(err);
                    }
                }

                // The reported path is LocalFilename, even when BAD_CRC has just deleted that
                // file.
                if (CurrentPatch.NotifyOnCompletion)
                {
                    if (CompleteCallback != null)
                    {
                        if (!this.Paused)
                        {
                            CompleteCallback(status, currentPatch.LocalFilename);
                        }
                        
                    }
                }                              
            }   
        }

        public SolvitraDownloader()
        {
            bytesRead = 0;
            totalBytes = 0;
        }

        #region Private Data
        
        private string downloadFilename;
        private string downloadToken;
        private string status;
        private string error;
        private int progress;
        private bool downloading;
        private bool paused;
        private bool cancelled;
        private Patch currentPatch;

        /// <summary>
        /// Used only by Start to tell whether a previous run is still alive.
        /// </summary>
        private Thread downloadThread;
        /// <summary>
        /// Held as fields so the finally block in DoDownload can close them.
        /// </summary>
        private Stream responseStream;
        private Stream localStream;
        /// <summary>
        /// bytesRead includes any resumed prefix. totalBytes is the HEAD size, or 0 when it was not
        /// fetched or the request failed.
        /// </summary>
        private long bytesRead;
        private long totalBytes;
        #endregion
    }
}
