/*
 * Presents launcher progress in one window. Other code calls its public methods at each phase:
 * update check, download, install and error. Each of these maps to a localized status string and
 * button state. Every change to a control passes through RunOnUIThread, so these methods and the
 * DownloadProgress handler can be called from worker threads. Closing the window only asks the
 * launcher to end; the form actually closes once Shutdown is true.
 */
using System;
using System.Windows.Forms;

namespace DownloadManager
{
    /// <summary>
    /// The status window: what the launcher does, the patch that downloads with its progress, the
    /// queued downloads, and Pause/Resume for the running download. Several members are called
    /// from the download thread, so controls are reached through BeginInvoke.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set to true before Close so that frmMain_FormClosing lets the close go ahead.
        /// </summary>
        private bool shutdown;
        public bool Shutdown
        {
            get { return shutdown; }
            set { shutdown = value; }
        }

        public int NumDownloadsQueued
        {
            set
            {
                // A value of 3 shows the StatusDLQueued text followed by " 3". A value of zero or
                // less clears the label.
                string text = (value > 0) ? Localization.Instance.GetString("StatusDLQueued") + " " + value : "";
                RunOnUIThread(delegate { lblQueued.Text = text; });
            }
        }

        public frmMain()
        {
            InitializeComponent();

            Text = Localization.Instance.GetString("DownloaderTitle");
            lblStatusCaption.Text = Localization.Instance.GetString("StatusStatus");
            lblProgressCaption.Text = Localization.Instance.GetString("StatusProgress");
            btnPause.Text = Localization.Instance.GetString("ButtonPause");
            btnPlay.Text = Localization.Instance.GetString("ButtonPlay");
            BackgroundImage = Properties.Resources.MP3_PC_Launcher_DLManager;
            SetStatus("StatusIdle");

            // The handler is raised on the download thread, so DownloadProgress only reaches
            // controls through RunOnUIThread.
            Downloader.Instance.DownloadProgressCallback += new DownloadProgress(DownloadProgress);
        }

        public void MinimizeWindow()
        {
            RunOnUIThread(delegate { WindowState = FormWindowState.Minimized; });
        }

        public void MaximizeWindow()
        {
            RunOnUIThread(delegate
            {
                Show();
                WindowState = FormWindowState.Normal;
                Activate();
            });
        }

        public void StartUpdateCheck()
        {
            SetStatus("StatusCheckingPatch");
        }

        public void CompleteUpdateCheck()
        {
            SetStatus("StatusIdle");
        }

        /// <summary>
        /// A mandatory update must be installed before the game can be played.
        /// </summary>
        public void SetUpdateType(UpdateType updateType)
        {
            // Play is enabled only for UT_OPTIONAL; any other update type disables it.
            RunOnUIThread(delegate { btnPlay.Enabled = (updateType == UpdateType.UT_OPTIONAL); });
        }

        public void StartDownload()
        {
            SetStatus("StatusDownloading");
            RunOnUIThread(delegate
            {
                // This resets the bar and the button text, which may still read Resume after an
                // earlier paused download.
                progressBar.Value = 0;
                btnPause.Text = Localization.Instance.GetString("ButtonPause");
                btnPause.Enabled = true;
            });
        }

        public void CompleteDownload()
        {
            // Pausing has no meaning once the transfer is done.
            RunOnUIThread(delegate { btnPause.Enabled = false; });
        }

        public void StartInstall()
        {
            SetStatus("StatusInstalling");
        }

        public void CompleteInstall()
        {
            SetStatus("StatusUpToDate");
        }

        public void ErrorOccurred()
        {
            SetStatus("ErrorError");
            RunOnUIThread(delegate { btnPause.Enabled = false; });
        }

        private void SetStatus(string code)
        {
            // The lookup runs on the calling thread; only the label assignment is marshalled.
            string text = Localization.Instance.GetString(code);
            RunOnUIThread(delegate { lblStatus.Text = text; });
        }

        /// <summary>
        /// Called from the download thread.
        /// </summary>
        private void DownloadProgress(int percentComplete)
        {
            Patch patch = Downloader.Instance.CurrentPatch;
            string patchText = "";
            if (patch != null)
            {
                // DLC downloads show a fixed DownloadDLC label instead of the patch type. With no
                // current patch, the label is cleared.
                patchText = patch.IsArvatoDownload ? Localization.Instance.GetString("DownloadDLC") : UpdateChecker.Instance.GetPatchTypeString(patch);
            }

            RunOnUIThread(delegate
            {
                lblPatch.Text = patchText;
                // The value is clamped to the bar's default 0 to 100 range, since an out-of-range
                // Value throws. For example, 150 shows as 100 and -5 as 0.
                progressBar.Value = Math.Max(0, Math.Min(100, percentComplete));
            });
        }

        private void RunOnUIThread(MethodInvoker method)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the delegate and returns at once, so callers never wait for
                // the UI. Queued updates still apply in the order they were made.
                BeginInvoke(method);
            }
            else
            {
                method();
            }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            // Click handlers already run on the UI thread, so the button text is set directly
            // here.
            if (Downloader.Instance.Paused)
            {
                Downloader.Instance.Resume();
                btnPause.Text = Localization.Instance.GetString("ButtonPause");
                SetStatus("StatusDownloading");
            }
            else
            {
                Downloader.Instance.Pause();
                btnPause.Text = Localization.Instance.GetString("ButtonResume");
                SetStatus("StatusDownloadingPaused");
            }
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            LauncherApp.LaunchGameExecutable(false);
        }

        /// <summary>
        /// Closing the window by hand asks the launcher to end; it closes once Shutdown is set.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!shutdown)
            {
                // The close is cancelled, and the app-wide flag tells the launcher to shut down,
                // which later sets Shutdown and closes the form.
                e.Cancel = true;
                LauncherApp.ShutdownApp = true;
            }
        }
    }
}
