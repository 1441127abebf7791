using System.Diagnostics;
using System.Windows.Forms;

namespace DownloadManager
{
    /// <summary>
    /// Shows an error: OK plays offline, Retry checks again, Cancel quits. The text and the button
    /// states may be set from the download thread, so they are kept and applied when the dialog is
    /// shown.
    /// </summary>
    public partial class frmError : Form
    {
        private string errorText = "";
        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }

        private bool playOfflineVisible = true;
        private bool retryVisible = true;
        private bool playOfflineEnabled = true;
        private bool retryEnabled = true;

        public frmError()
        {
            InitializeComponent();

            Text = Localization.Instance.GetString("ErrorError");
            btnPlayOffline.Text = Localization.Instance.GetString("ButtonPlayOffline");
            btnRetry.Text = Localization.Instance.GetString("ButtonRetry");
            lnkSupport.Text = Localization.Instance.GetString("SupportLink");
            BackgroundImage = Properties.Resources.MP3_PC_Launcher_ErrorMessage;
        }

        /// <summary>
        /// Whether playing offline and retrying are offered at all.
        /// </summary>
        public void SetState(bool playOffline, bool retry)
        {
            playOfflineVisible = playOffline;
            retryVisible = retry;
            SetEnabledState(playOffline, retry);
        }

        public void SetEnabledState(bool playOffline, bool retry)
        {
            playOfflineEnabled = playOffline;
            retryEnabled = retry;
        }

        public new DialogResult ShowDialog()
        {
            lblError.Text = errorText;
            btnPlayOffline.Visible = playOfflineVisible;
            btnPlayOffline.Enabled = playOfflineEnabled;
            btnRetry.Visible = retryVisible;
            btnRetry.Enabled = retryEnabled;
            // With nothing else to choose, the one button that is left only closes.
            btnClose.Text = Localization.Instance.GetString((playOfflineVisible || retryVisible) ? "ButtonCancel" : "ButtonOK");
            return base.ShowDialog();
        }

        private void lnkSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try { Process.Start(lnkSupport.Text); }
            catch (System.Exception) { }
        }
    }
}
