/*
 * A frame that shows the details of one application, identified by its unique name and title.
 * Frames are created only through LoadFrame or RestoreFrame. The constructor stores the name and
 * title in a FrameStartupInfo so the same frame can be rebuilt later. InitializeControls creates
 * the header, icon, rating stars, download count, download panel, ad, description and two review
 * buttons, and OnResize stacks them between a 30-unit header and a 30-unit footer. OnLoaded syncs
 * an ApplicationDetails for the name and fills the controls; on any failure it shows a message and
 * goes back. The event handlers open the review frames, track the install state and the session's
 * update count, and open a screenshot or a larger icon.
 */
using System;
using System.Drawing;

using Dallevia.MobileControls;
using Dallevia.Communication;

namespace Dallevia
{
    public class frm_AppDetails : Frame
    {
        private TopPanel pnlTop;
        private AppPictureBox pbIcon;
        private DescriptionLabel lblDescription;
        private FooterPanel pnlBottom;
        private Label lblDownloads;
        private StarsPanel pnlStars;
        private DownloadPanel pnlDownload;
        private Button btnReviews;
        private Button btnWriteReview;
        private ImageAd adImage;

        /// <summary>
        /// Created in OnLoaded. Reviews_Click, WriteReview_Click, pbIcon_Click and OnDeactivated
        /// read it, so they rely on OnLoaded having run first.
        /// </summary>
        private ApplicationDetails         _AppDetails;
        private string                     _UniqueName;
        private string                     _Title;

        public string UniqueName
        {
            set { _UniqueName = value; }
            get { return _UniqueName; }
        }

        public override bool HasBackButton 
        {
            get { return true; }
        }

        /// <summary>
        /// Private, so callers must go through LoadFrame or RestoreFrame.
        /// </summary>
        private frm_AppDetails()
            :base()
        {
            this.Text       = "AppDetails";
            this.Name       = "frm_AppDetails";
            this.Background = Resources.frm;

            
            // The top and bottom padding of ScaleY(30) match the heights that OnResize gives
            // pnlTop and pnlBottom.
            BackgroundPadding = new Padding(
                0,
                Utils.ScaleY(30),
                0,
                Utils.ScaleY(30));
           
        }

        private frm_AppDetails(
            string UniqueName,
            string Title)
            : this()
        {
            _UniqueName = UniqueName;
            _Title      = Title;
            
            // The array order, UniqueName first and then Title, is the order RestoreFrame reads it
            // back.
            StartupInfo = new FrameStartupInfo(
                this.GetType(),
                new object[] { _UniqueName, _Title});
        }

        /// <summary>
        /// Expects exactly the two strings stored in StartupInfo, in that order. Fewer items or
        /// other types make the index or the cast throw.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_AppDetails((string)StartupParams[0], (string)StartupParams[1]));
        }

        public static void LoadFrame(
            string UniqueName,
            string Title )
        {
            MainForm.Show(new frm_AppDetails(UniqueName, Title));
        }

        protected override void InitializeControls()
        {
            pnlTop		 = new TopPanel();
            // Set here and again in OnLoaded, where the version may be appended.
            pnlTop.Text  = _Title;

            adImage  = new ImageAd();
            adImage.Name     = "adImage";

            lblDescription   = new DescriptionLabel();
            lblDescription.Name   = "lblDescription";
            lblDescription.Font   = new Font(
                FontFamily.GenericSansSerif,
                8,
                FontStyle.Regular);
          

            btnReviews         = new Button();
            btnReviews.Name    = "btnReviews" ;
            btnReviews.Text    = "Reviews";
            btnReviews.Background  = Resources.btn;
            btnReviews.Click  += new EventHandler(Reviews_Click);

            btnWriteReview        = new Button();
            btnWriteReview.Name   = "btnWriteReview";
            btnWriteReview.Text   = "Write a review";
            btnWriteReview.Background = Resources.btn;
            btnWriteReview.Click += new EventHandler(WriteReview_Click);


            pnlBottom   = new FooterPanel();

            pbIcon = new AppPictureBox();
            pbIcon.ZoomIcon = Resources.img_zoom;
            pbIcon.Click += new EventHandler(pbIcon_Click);

            pnlStars        = new StarsPanel();
            pnlStars.Image  = Resources.pnl_stars;

            lblDownloads    = new Label();
            lblDownloads.Font = new Font(
                FontFamily.GenericSansSerif,
                7,
                FontStyle.Regular);
            lblDownloads.Format.LineAlignment = StringAlignment.Near;
            lblDownloads.Format.FormatFlags   = StringFormatFlags.NoClip;

            pnlDownload = new DownloadPanel();
            pnlDownload.Installed   += new EventHandler(pnlDownload_Installed);
            pnlDownload.Uninstalled += new EventHandler(pnlDownload_Uninstalled);

            // Clicking the stars opens the reviews, the same as the Reviews button.
            pnlStars.Click             += new EventHandler(Reviews_Click);

            this.Controls.Add(pnlTop);
            this.Controls.Add(pbIcon);
            this.Controls.Add(pnlStars);
            this.Controls.Add(lblDownloads);
            this.Controls.Add(btnReviews);
            this.Controls.Add(btnWriteReview);
            this.Controls.Add(pnlDownload);
            this.Controls.Add(lblDescription);
            this.Controls.Add(pnlBottom);
            this.Controls.Add(adImage);
			
            base.InitializeControls();
        }

        protected override void OnResize()
        {
            pnlTop.Size = new Size(Width, Utils.ScaleY(30));

            Rectangle rect = new Rectangle();

            // pnlTop.Height equals the footer height of ScaleY(30), so the footer sits flush with
            // the bottom. Example: Height 320 gives Y = 290.
            rect.Y      = Height - pnlTop.Height;
            rect.X      = 0;
            rect.Width  = Width;
            rect.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = rect;
           
            // Centered horizontally directly under the header, keeping its own size.
            pnlDownload.Position = new Point(Width/2-pnlDownload.Width/2, pnlTop.Bottom);

            // A 32x32 icon placed 4 units in from the left and 4 below the header.
            rect.Y = pnlTop.Bottom + Utils.ScaleY(4);
            rect.X = Utils.ScaleX(4);
            rect.Width = Utils.ScaleX(32);
            rect.Height = Utils.ScaleY(32);

            pbIcon.Bounds = rect;
            
            rect.Width = Utils.ScaleX(60);
            rect.Height = Utils.ScaleY(22);
            rect.Y = pnlTop.Bottom ;
            // The download count sits at the top-right under the header, 2 units from the right
            // edge.
            rect.X = Width-rect.Width-Utils.ScaleY(2);

            lblDownloads.Bounds = rect;

            rect.Width = Width;
            rect.Height = Utils.ScaleY(36);
            // The ad spans the full width directly under the download panel, so it must be placed
            // after pnlDownload.
            rect.Y = pnlDownload.Bottom ;
            rect.X = 0;

            adImage.Bounds = rect;

            rect.Width = Utils.ScaleX(60);
            rect.Height = Utils.ScaleY(12);
            rect.Y = lblDownloads.Bottom;
            // The stars sit under the download count, right-aligned with a 4-unit margin.
            rect.X = Width-rect.Width-Utils.ScaleY(4);

            pnlStars.Bounds = rect;

            rect.Width = Utils.ScaleX(100);
            rect.Height = Utils.ScaleY(18);
            rect.Y = pnlBottom.Top - rect.Height-Utils.ScaleY(2);
            // The two 100-unit buttons sit on either side of the center with a 10-unit gap, 2
            // units above the footer. Example with Width 240 at scale 1: Reviews at X = 120 - 5 -
            // 100 = 15, Write a review at X = 125.
            rect.X = Width/2 -Utils.ScaleX(5) -  rect.Width;
            btnReviews.Bounds = rect;

            rect.Width = Utils.ScaleX(100);
            rect.Height = Utils.ScaleY(18);
            rect.Y = pnlBottom.Top - rect.Height - Utils.ScaleY(2);
            rect.X = Width/2+Utils.ScaleX(5);
            btnWriteReview.Bounds = rect;

            // The description fills the space between the ad and the buttons. It depends on
            // adImage and btnWriteReview having been placed earlier in this method, so this step
            // must come last.
            rect.Y = adImage.Bottom + Utils.ScaleY(2);
            rect.X = Utils.ScaleX(5);
            rect.Width = Width-rect.X-Utils.ScaleX(5);
            rect.Height = btnWriteReview.Top-rect.Y-Utils.ScaleY(2);
            lblDescription.Bounds = rect;

            base.OnResize();
        }

        protected override void OnLoaded()
        {
            // Resetting to the bare title first means a repeated OnLoaded does not append the
            // version twice.
            pnlTop.Text = _Title;

            try
            {
                // Sync fills the details for UniqueName. Any exception from here to base.OnLoaded
                // jumps to the catch.
                _AppDetails = new ApplicationDetails(UniqueName);
                _AppDetails.Sync();
                if (_AppDetails.Version.Length > 0)
                    pnlTop.Text += " " + _AppDetails.Version;

                // Download buckets: 1000 or less shows "< 1000", 1001 to 5000 shows "1000-5000",
                // up to 10000 shows "5000-10000", and anything above shows "10000+". The last
                // branch is always true whenever it is reached.
                if (_AppDetails.Downloads <= 1000)
                {
                    lblDownloads.Text = " < 1000\ndownloads";
                }
                else if (_AppDetails.Downloads <= 5000)
                {
                    
                    lblDownloads.Text = "1000-5000\ndownloads";
                }
                else if (_AppDetails.Downloads <= 10000)
                {
                    lblDownloads.Text = "5000-10000\n downloads";
                }
                else if (_AppDetails.Downloads > 10000)
                {
                    lblDownloads.Text = " 10000+\ndownloads";
                }
                
                // Math.Round uses round-half-to-even by default, so a rating of 2.5 shows 2 stars
                // and 3.5 shows 4.
                pnlStars.Stars                  = (int)Math.Round(_AppDetails.Rating);
                pnlDownload.DownloadUrl         = _AppDetails.DownloadLink;
                // An install that is not the latest version counts as not installed here.
                pnlDownload.IsInstalled         = _AppDetails.Installed && _AppDetails.IsLatestVersion;
                lblDescription.HtmlText         = _AppDetails.Description;

                if (!string.IsNullOrEmpty(_AppDetails.Requirements))
                {
                    lblDescription.Text += "\n\nRequirements:  " + Label.HtmlToText(_AppDetails.Requirements);
                }
                // The developer block starts with a rule line. Each field is appended only when it
                // is not empty.
                if (_AppDetails.IsDevInfo)
                {
                    lblDescription.Text += "\n______________________________";

                    if (_AppDetails.DevName.Length > 0)
                        lblDescription.Text += "\nDeveloper:  " + _AppDetails.DevName;
                    if (_AppDetails.DevWebsite.Length > 0)
                        lblDescription.Text += "\nWebsite:  " + _AppDetails.DevWebsite;
                    if (_AppDetails.DevSupportEmail.Length > 0)
                        lblDescription.Text += "\nSupport:  " + _AppDetails.DevSupportEmail;
                }

                // Requested at the same scaled 32x32 size as pbIcon's bounds.
                pbIcon.Image = ImageDownloader.Load(
                    UniqueName,
                    new Size(Utils.ScaleX(32), Utils.ScaleY(32)),
                    MainForm.CacheFolder);

                adImage.Next();
                lblDescription.Focus();

                // Reached only when every step above succeeded.
                base.OnLoaded();
            }
            catch (Exception)
            {
                // Any failure while loading shows a message and returns to the previous frame.
                System.Windows.Forms.MessageBox.Show(
                    "Error loading data.\nPlease try again.");
                MainForm.ShowPrevious();
            }
        }

        protected override void ReleaseManagedResources()
        {
            // The check covers the case where OnLoaded never created the details.
            if (_AppDetails != null)
                _AppDetails.Desync();
            base.ReleaseManagedResources();
        }

        protected override void OnDeactivated()
        {
            _AppDetails.Desync();
            base.OnDeactivated();
        }
        
        protected override void OnKeyDown(
            System.Windows.Forms.KeyEventArgs e)
        {
            // The Left key acts as Back and is not passed on to the base class.
            if (e.KeyData == System.Windows.Forms.Keys.Left)
            {
                MainForm.ShowPrevious();
                return;
            }
            base.OnKeyDown(e);
        }

        public override void SwitchTo(Frame Destination)
        {
            // The rectangle covers everything except the footer. SwitchBackTo makes the same call
            // but passes false instead of true.
            base.SwitchTo(
                Destination,
                true,
                new Rectangle(
                    0,
                    0,
                    this.Width,
                    this.Height - pnlBottom.Height));
        }

        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(
                Destination,
                false,
                new Rectangle(
                    0,
                    0,
                    this.Width,
                    this.Height - pnlBottom.Height));
        }
        
        #region Event Handlers

        private void Reviews_Click(
            object sender,
            EventArgs e)
        {
            // Uses the synced values, while WriteReview_Click uses the name and title passed to
            // the constructor.
            frm_AppReviews.LoadFrame(
                _AppDetails.UniqueName,
                _AppDetails.Title,
                (int)Math.Round(_AppDetails.Rating));
        }

        private void WriteReview_Click(
            object sender,
            EventArgs e)
        {
            frm_WriteReview.LoadFrame(
                _UniqueName,
                _Title,
                (int)Math.Round(_AppDetails.Rating));
        }

        void pnlDownload_Installed(object sender, EventArgs e)
        {
            try
            {
                InputPanel.Visible = false;
                if(_AppDetails!=null)
                {
                    // If the app was installed but outdated, it counted as a pending update, so
                    // the session's NewUpdates count goes down by one. The uninstall handler does
                    // the same for the same case.
                    if(_AppDetails.Installed&&!_AppDetails.IsLatestVersion)
                        Session.Current.NewUpdates-=1;
                    _AppDetails.Installed = true;
                }

            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unable to send data.\nPlease try again.",
                    "Error");
            }
        }

        void pnlDownload_Uninstalled(object sender, EventArgs e)
        {
            try
            {
                InputPanel.Visible = false;
                if (_AppDetails != null)
                {
                    if (_AppDetails.Installed && !_AppDetails.IsLatestVersion)
                        Session.Current.NewUpdates-=1;
                    _AppDetails.Installed = false;
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unable to send data.\nPlease try again.",
                    "Error");
            }
        }

        void pbIcon_Click(object sender, EventArgs e)
        {
            string url = string.Empty;

            try
            {
                // Without a first screenshot, the frame fetches the app image by name at a fixed,
                // unscaled 168x206 size; otherwise it fetches the screenshot URL. A non-empty
                // result is opened with Process.Start.
                if (string.IsNullOrEmpty(_AppDetails.ImageScreenshot1))
                {
                    url = ImageDownloader.Download(UniqueName, new Size(168, 206), MainForm.CacheFolder);
                }
                else
                {
                    url = ImageDownloader.Download(_AppDetails.ImageScreenshot1, MainForm.CacheFolder);
                }

                if (!string.IsNullOrEmpty(url))
                {
                    System.Diagnostics.Process.Start(url, null);
                }
            }
            catch
            {}
        }

        #endregion
     

    }
}
