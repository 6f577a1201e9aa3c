/*
 * Shows the self-update screen. A DownloadPanel in AutoUpdate mode fetches the latest version's
 * setup.cab into the cache folder while a label explains what is happening. The download begins in
 * OnLoaded, when Session.Current.LatestVersionLink is assigned to the panel. The panel's Finished
 * and Error events rewrite the label and switch the single button between Back and Install. The
 * click handler acts on that caption: Back returns to the login frame, and Install starts
 * setup.cab and closes the main form.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Dallevia.Communication;
using Dallevia.MobileControls;

#endregion

namespace Dallevia
{
    public class frm_AutoUpdate : Frame
    {
        #region Frame Properties

        public override Boolean HasBackButton { get { return true; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances are created only through RestoreFrame and LoadFrame.
        /// </summary>
        private frm_AutoUpdate() : base()
        {
            Text = "AutoUpdate";
            Name = "frm_AutoUpdate";

            Background = Resources.frm;
        }
        #endregion

        #region Methods
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_AutoUpdate());
        }
        public static void LoadFrame()
        {
            MainForm.Show(new frm_AutoUpdate());
        }
        #endregion

        #region Events
        #endregion
        #region Controls
        private Label lblDownload;
        private DownloadPanel pnlDownload;
        private Button btnNextStep;
        #endregion


        #region BaseForm Overrides

        protected override void InitializeControls()
        {
            lblDownload = new Label();
            lblDownload.Name = "lblDownload";
            lblDownload.Format.LineAlignment = StringAlignment.Near;
            lblDownload.Format.FormatFlags = StringFormatFlags.NoClip;
            lblDownload.Text = string.Format("Downloading...\n\nPlease wait while Dallevia {0} installation file is being downloaded...", Session.Current.LatestVersion);

            pnlDownload = new DownloadPanel();
            // AutoUpdate must be on before OnLoaded sets DownloadUrl, so that the panel downloads
            // to CacheFolder\setup.cab, the path the Install button launches. Subscribing to Error
            // also suppresses the panel's own message box.
            pnlDownload.AutoUpdate = true;
            pnlDownload.Finished += pnlDownload_Finished;
            pnlDownload.Error += pnlDownload_Error;


            btnNextStep = new Button();
            btnNextStep.Name = "btnNextStep";
            btnNextStep.Text = "Back";
            btnNextStep.Background = Resources.btn;
            btnNextStep.Click += btnBack_Click;

            Controls.Add(lblDownload);
            Controls.Add(pnlDownload);
            Controls.Add(btnNextStep);
            base.InitializeControls();
        }

        protected override void OnResize()
        {
            System.Drawing.Rectangle bounds;

            // lblDownload
            bounds = new System.Drawing.Rectangle();
            bounds.Width = Width - Utils.ScaleX(40);
            bounds.X = Width / 2 - bounds.Width / 2;
            bounds.Y = Utils.ScaleY(30);
            bounds.Height = Utils.ScaleY(100);
            lblDownload.Bounds = bounds;

            // pnlDownload
            bounds.Width = Utils.ScaleX(200);
            bounds.Height = Utils.ScaleY(52);
            bounds.Y = lblDownload.Bottom + Utils.ScaleY(10);
            bounds.X = Width / 2 - bounds.Width / 2;
            pnlDownload.Bounds = bounds;

            // btnNextStep
            bounds.Width = Utils.ScaleX(100);
            bounds.Height = Utils.ScaleY(26);
            // The button sits three button-heights above the bottom edge; at scale 1 and height
            // 320 its top is at 242.
            bounds.Y = Height - bounds.Height * 3;
            bounds.X = Width / 2 - bounds.Width / 2;
            btnNextStep.Bounds = bounds;

            base.OnResize();
        }

        protected override void OnLoaded()
        {
            try
            {
                // Assigning the link starts the download, or raises Finished at once if setup.cab
                // is already cached. Any exception here sends the user back to the previous frame
                // without running base.OnLoaded.
                pnlDownload.DownloadUrl = Session.Current.LatestVersionLink;
                base.OnLoaded();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Error loading data.\nPlease try again.");
                MainForm.ShowPrevious();
            }
        }
        #endregion

        #region Methods

        private void btnBack_Click(Object sender, System.EventArgs e)
        {
            // Branches on the caption set by pnlDownload_Finished and pnlDownload_Error.
            if (btnNextStep.Text.Equals("Back"))
            {
                frm_Login.RestoreFrame(new object[] { });
            }
            else if (btnNextStep.Text.Equals("Install"))
            {
                String strFolder = MainForm.CacheFolder;
                // Launches the same cached setup.cab that the panel downloaded, then closes the
                // main form.
                Process p = Process.Start(IO.Path.Combine(new string[] { strFolder, "setup.cab" }), null);
                MainForm.Close(true);
            }
        }

        private void pnlDownload_Finished(Object sender, System.EventArgs e)
        {
            lblDownload.Text = "Download complete!\n\nPress \"Install\" to launch setup and continue with the installation process...";
            btnNextStep.Text = "Install";
        }

        private void pnlDownload_Error(Object sender, System.EventArgs e)
        {
            lblDownload.Text = "Download failed!\n\nPlease check your internet connection, restart Dallevia and try again.";
            btnNextStep.Text = "Back";
        }
        #endregion
    }
}
