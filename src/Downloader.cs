/*
 * Runs a process-wide download queue that handles one patch at a time. Init must run first: it
 * builds the queue and the list of two child downloaders, and wires each child's complete, error
 * and progress callbacks back into this class. While the queue is active, not paused and idle,
 * each Update call dequeues one patch and hands it to the child picked by a flag on the patch. The
 * callbacks clear the current patch, adjust the flags and forward to subscribers, and for the
 * flagged kind they also tell the game through GameCommunication. Start, Pause, Resume and Stop
 * change the flags and pass the control call to whichever child holds the current patch.
 */
namespace DownloadManager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class Downloader
    {
        /// <summary>
        /// Created lazily on first read of Instance; nothing is set up then, so Init must still be
        /// called before any other member is used.
        /// </summary>
        private static Downloader _instance;
        public static Downloader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Downloader();
                }
                return _instance;
            }
        }

        public SolvitraDownloader SolvitraDownloader
        {
            // Relies on the Add order in Init, which puts this downloader at index 0; if the list
            // is reordered the cast throws.
            get { return (SolvitraDownloader)Downloaders[0]; }
        }

        public ArvatoDownloader ArvatoDownloader
        {
            // Relies on the Add order in Init, which puts this downloader at index 1.
            get { return (ArvatoDownloader)Downloaders[1]; }
        }

        /// <summary>
        /// Both collections stay null until Init runs, so NumDownloadsQueued, Update and the
        /// enqueue methods throw before then.
        /// </summary>
        public Queue<Patch> PatchQueue;
        public List<IDownloader> Downloaders;
        public Patch CurrentPatch
        {
            get { return currentPatch; }
        }

        /// <summary>
        /// True from the moment Update dequeues a patch until a complete or error callback arrives;
        /// Update starts nothing new while it is set.
        /// </summary>
        private bool downloading;
        public bool Downloading
        {
            get { return downloading; }
            set { downloading = value; }
        }

        /// <summary>
        /// Only Start sets this; it drops to false on Stop, on any error, and when a download
        /// completes with the queue empty.
        /// </summary>
        private bool active;
        public bool Active
        {
            get { return active; }
        }

        private bool paused;
        public bool Paused
        {
            get { return paused; }
        }

        public int NumDownloadsQueued
        {
            get
            {
                return PatchQueue.Count;
            }
        }

        /// <summary>
        /// The patch a child downloader is handling, or null when idle; only the complete and error
        /// callbacks clear it, and Update dequeues only while it is null.
        /// </summary>
        private Patch currentPatch;

        public Dictionary<string, string> DownloadTokens;

        /// <summary>
        /// The Synchronized attribute on add and remove locks the instance, so two threads
        /// subscribing at once don't lose one another's delegate.
        /// </summary>
        private DownloadComplete downloadCompleteHandler;
        public event DownloadComplete DownloadCompleteCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.downloadCompleteHandler = (DownloadComplete)Delegate.Combine(this.downloadCompleteHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.downloadCompleteHandler = (DownloadComplete)Delegate.Remove(this.downloadCompleteHandler, value);
            }
        }

        private DownloadError downloadErrorHandler;
        public event DownloadError DownloadErrorCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.downloadErrorHandler = (DownloadError)Delegate.Combine(this.downloadErrorHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.downloadErrorHandler = (DownloadError)Delegate.Remove(this.downloadErrorHandler, value);
            }
        }

        private DownloadProgress downloadProgressHandler;
        public event DownloadProgress DownloadProgressCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.downloadProgressHandler = (DownloadProgress)Delegate.Combine(this.downloadProgressHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.downloadProgressHandler = (DownloadProgress)Delegate.Remove(this.downloadProgressHandler, value);
            }
        }

        public void Init()
        {
            active = false;
            PatchQueue = new Queue<Patch>();
            // The Add order below fixes the indexes that the two typed properties read.
            Downloaders = new List<IDownloader>(2);
            ArvatoDownloader arvatoDownloader = new ArvatoDownloader();
            SolvitraDownloader solvitraDownloader = new SolvitraDownloader();
            // Both children report into the same three handlers, so which child raised a callback
            // can only be inferred from currentPatch.
            arvatoDownloader.CompleteCallback += new DownloadComplete(DownloadComplete);
            arvatoDownloader.ErrorCallback += new DownloadError(DownloadError);
            arvatoDownloader.ProgressCallback += new DownloadProgress(DownloadProgress);
            solvitraDownloader.CompleteCallback += new DownloadComplete(DownloadComplete);
            solvitraDownloader.ErrorCallback += new DownloadError(DownloadError);
            solvitraDownloader.ProgressCallback += new DownloadProgress(DownloadProgress);
            Downloaders.Add(solvitraDownloader);
            Downloaders.Add(arvatoDownloader);
        }

        public void Start()
        {
            // currentPatch is left as it is, so a patch still set from before keeps Update blocked
            // until a callback clears it.
            active = true;
            downloading = false;
            paused = false;
        }

        public void Stop()
        {
            active = false;
            downloading = false;
            paused = false;
            // Only the child that owns the current patch is stopped; currentPatch is not cleared
            // here, and only a later complete or error callback clears it.
            if (currentPatch != null)
            {
                if (currentPatch.IsArvatoDownload)
                {
                    ArvatoDownloader.Stop();
                }
                else
                {
                    SolvitraDownloader.Stop();
                }
            }
        }

        public void Pause()
        {
            // downloading is cleared, but Update still won't dequeue, because paused is set and
            // currentPatch stays non-null.
            paused = true;
            downloading = false;
            if (currentPatch != null)
            {
                if (currentPatch.IsArvatoDownload)
                {
                    ArvatoDownloader.Pause();
                }
                else
                {
                    SolvitraDownloader.Pause();
                }
            }
        }

        public void Resume()
        {
            paused = false;
            // Calls Start on the owning child, the same call Update uses to begin a transfer.
            downloading = true;
            if (currentPatch != null)
            {
                if (currentPatch.IsArvatoDownload)
                {
                    ArvatoDownloader.Start();
                }
                else
                {
                    SolvitraDownloader.Start();
                }
            }
        }

        public void Update()
        {
            // All five conditions must hold; e.g. with the queue active, idle, unpaused, no
            // current patch and two patches queued, one is dequeued and the other waits until this
            // one's callback clears the slot.
            if(Active && !Downloading && !Paused && CurrentPatch == null && PatchQueue.Count > 0)
            {
                // Setting downloading and currentPatch here is what blocks further dequeues until
                // a callback resets them.
                downloading = true;
                currentPatch = PatchQueue.Dequeue();

                if (CurrentPatch.IsArvatoDownload)
                {
                    // The flagged kind is fetched by the patch's download token, with an empty
                    // second argument; the other kind receives the whole patch object.
                    ArvatoDownloader.DownloadFile(CurrentPatch.DownloadToken, "", true, CurrentPatch.RequiresRestart);
                    ArvatoDownloader.Start();
                }
                else
                {
                    SolvitraDownloader.DownloadPatch(CurrentPatch);
                    SolvitraDownloader.Start();
                }
            }
        }

        public void Reset()
        {
            // Stops the transfer in progress, then drops every queued patch; the patch held in
            // currentPatch is left for its callback to clear.
            Stop();
            PatchQueue.Clear();
        }

        public void DownloadFile(string url, string localFile, bool progress)
        {
            // Only queues the patch; nothing starts until Update runs while active.
            Patch patch = new Patch();
            patch.PatchURL = url;
            patch.LocalFilename = localFile;
            patch.UpdateProgress = progress;
            PatchQueue.Enqueue(patch);
        }

        public void DownloadPatch(Patch patch)
        {
            PatchQueue.Enqueue(patch);
        }

        public void AddEventHandlers(DownloadComplete completeCallback, DownloadError errorCallback, DownloadProgress progressCallback)
        {
            if (completeCallback != null)
            {
                DownloadCompleteCallback += completeCallback;
            }
            if (errorCallback != null)
            {
                DownloadErrorCallback += errorCallback;
            }
            if (progressCallback != null)
            {
                DownloadProgressCallback += progressCallback;
            }
        }

        /// <summary>
        /// Removing a delegate that was never added leaves the handler list as it was.
        /// </summary>
        public void RemoveEventHandlers(DownloadComplete completeCallback, DownloadError errorCallback, DownloadProgress progressCallback)
        {
            if (downloadCompleteHandler != null)
                downloadCompleteHandler -= completeCallback;

            if (errorCallback != null)
                downloadErrorHandler -= errorCallback;

            if (progressCallback != null)
                downloadProgressHandler -= progressCallback;
        }

        public void DownloadComplete(DownloadCompleteStatus status, string filename)
        {
            // The queue deactivates only when a download started by Update finishes with nothing
            // else queued; after that, patches enqueued later wait until Start is called again.
            if(Downloading)
            {
                if (PatchQueue.Count == 0)
                {
                    active = false;
                }
            }
            // Cleared before subscribers are told, so a handler that enqueues another patch finds
            // the slot free for the next Update.
            downloading = false;
            currentPatch = null;

            if (downloadCompleteHandler != null)
                downloadCompleteHandler(status, filename);
        }

        public void DownloadError(string errorString)
        {
            // Captured before currentPatch is cleared, so the game can still be told which item
            // failed.
            Patch failedPatch = currentPatch;
            // Any error halts the whole queue; the remaining patches wait for Start.
            active = false;
            downloading = false;
            currentPatch = null;

            // The game message is sent only inside this check, so with no subscribers the game is
            // not told about the error either.
            if (downloadErrorHandler != null)
            {
                downloadErrorHandler(errorString);
                // If we're downloading from Arvato (DLC), send an error to the game
                if (failedPatch != null && failedPatch.IsArvatoDownload == true)
                {
                    GameCommunication.Instance.SendErrorMessage(errorString, failedPatch.SkuName);
                }
            }
        }

        public void DownloadProgress(int progress)
        {
            // As with errors, the game hears progress only while a subscriber is attached;
            // currentPatch is read at this point rather than captured.
            if (downloadProgressHandler != null)
            {
                downloadProgressHandler(progress);
                // If we're downloading from Arvato (DLC), send the progress to the game
                if(CurrentPatch != null && this.CurrentPatch.IsArvatoDownload == true)
                {
                    GameCommunication.Instance.SendProgressMessage(progress, this.CurrentPatch.SkuName);
                }
            }
        }
    }
}
