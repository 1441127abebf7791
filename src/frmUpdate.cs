using System.Windows.Forms;

namespace DownloadManager
{
    /// <summary>
    /// Asks the player to update: OK updates, Abort plays offline, Cancel quits. A mandatory
    /// update offers no offline play.
    /// </summary>
    public partial class frmUpdate : Form
    {
        public frmUpdate()
        {
            InitializeComponent();

            Text = Localization.Instance.GetString("UpdateTitle");
            btnUpdate.Text = Localization.Instance.GetString("ButtonUpdate");
            btnPlayOffline.Text = Localization.Instance.GetString("ButtonPlayOffline");
            btnCancel.Text = Localization.Instance.GetString("ButtonCancel");
            BackgroundImage = Properties.Resources.MP3_PC_Launcher_UPDATES;
        }

        public void SetUpdateState(UpdateType updateType)
        {
            bool mandatory = (updateType == UpdateType.UT_MANDATORY);
            lblInfo.Text = Localization.Instance.GetString(mandatory ? "UpdateRequiredInfo" : "UpdateInfo");
            btnPlayOffline.Visible = !mandatory;
        }
    }
}
