/*
 * A frame that lists the reviews of one application, one page at a time. It is opened with
 * LoadFrame, where the page defaults to 1, or rebuilt with RestoreFrame. OnLoaded sets the title
 * and loads the stored page through LoadData. LoadData browses the session's shared AppReviews for
 * that page and fills the list, and only then records the page in _Page and StartupInfo, so a
 * restore reopens the same page. The list's DataRequested event sends other pages through the same
 * path, and key events are redirected to the list when it is not focused.
 */
using System;
using System.Drawing;

using Dallevia.MobileControls;
using Dallevia.Communication;

namespace Dallevia
{
    public class frm_AppReviews : Frame
    {
        private TopPanel         pnlTop;
        private ReviewsList      lbReviews;
        private FooterPanel      pnlBottom;
        private Button           btnWriteReview;

        private string           _UniqueName;
        private string           _Title;
        /// <summary>
        /// Not shown in this frame; it is only passed on to frm_WriteReview.
        /// </summary>
        private int              _Rating;
        /// <summary>
        /// The last page that loaded successfully, starting at 1. It is updated only after a load
        /// succeeds.
        /// </summary>
        private int              _Page;
        
        public override bool HasBackButton 
        {
            get { return true; }
        }

        /// <summary>
        /// StartupInfo is not set here; LoadData sets it once a page has loaded.
        /// </summary>
        private frm_AppReviews()
            :base()
        {
            this.Name  = "frm_AppReviews";
            this.BackColor  = BACKGROUND_COLOR;
        }

        private frm_AppReviews(
            string UniqueName,
            string Title,
            int Rating,
            int Page)
            : this()
        {
            _UniqueName = UniqueName;
            _Title = Title;
            _Rating = Rating;
            _Page   = Page;
        }

        public static void RestoreFrame(params object[] StartupParams)
        {
            // The order name, title, rating, page must match the array that LoadData stores in
            // StartupInfo.
            MainForm.Restore(
                new frm_AppReviews(
                    (string)StartupParams[0],
                    (string)StartupParams[1],
                    (int)StartupParams[2],
                    (int)StartupParams[3]));
        }

        public static void LoadFrame(
            string UniqueName,
            string Title,
            int Rating)
        {
            LoadFrame(UniqueName, Title, Rating, 1);
        }

        public static void LoadFrame(
            string UniqueName,
            string Title,
            int Rating,
            int Page)
        {
            MainForm.Show(
                new frm_AppReviews(UniqueName, Title, Rating, Page));
        }

        protected override void InitializeControls()
        {
            pnlTop         = new TopPanel();
            pnlBottom      = new FooterPanel();
            btnWriteReview = new Button();
            btnWriteReview.Name  = "btnWriteReview";
            btnWriteReview.Text  = "Write a review";
            btnWriteReview.Background = Resources.btn;
            btnWriteReview.Click += new EventHandler(WriteReview_Click);

            lbReviews       = new ReviewsList();
            lbReviews.DataRequested += new DataRequestedEventHandler(Reviews_DataRequested);

            this.Controls.Add(pnlTop);
            this.Controls.Add(btnWriteReview);
            this.Controls.Add(lbReviews);
            this.Controls.Add(pnlBottom);
			
            base.InitializeControls();
        }

        protected override void OnResize()
        {
            pnlTop.Size = new Size(Width, Utils.ScaleY(30));

            Rectangle rect = new Rectangle();

            // As in the details frame, the footer's Y uses the header height, which equals the
            // footer's 30 units.
            rect.Y      = Height - pnlTop.Height;
            rect.X      = 0 ;
            rect.Width  = Width;
            rect.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = rect;

            rect.Width = Utils.ScaleX(100);
            rect.Height= Utils.ScaleY(18);
            rect.Y = pnlTop.Bottom;
            // The button is centered under the header. Example with Width 240 at scale 1: X = 120
            // - 50 = 70.
            rect.X = Width / 2 - rect.Width / 2;
            btnWriteReview.Bounds = rect;

            rect.Y      = btnWriteReview.Bottom;
            rect.X      = 0;
            rect.Width  = Width;
            // The list fills the space from the button down to the footer.
            rect.Height = pnlBottom.Top - rect.Y;

            lbReviews.Bounds = rect;

            base.OnResize();
        }

        protected override void OnLoaded()
        {
            pnlTop.Text = _Title;

            LoadData(_Page);

            base.OnLoaded();
        }

        public override void SwitchTo(Frame Destination)
        {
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

        protected void LoadData(int Page)
        {
            try
            {
                // Browse fills the session-wide AppReviews object, and the list reads from it. If
                // either step throws, _Page and StartupInfo keep their previous values.
                Session.Current.AppReviews.Browse(_UniqueName, Page);
                lbReviews.Load(Session.Current.AppReviews);
                _Page = Page;

                StartupInfo = new FrameStartupInfo(
                    this.GetType(),
                    new object[] { _UniqueName, _Title, _Rating, _Page });
            }
            catch (Exception)
            {
                // On failure the frame shows a message and returns to the previous frame.
                System.Windows.Forms.MessageBox.Show(
                    "Error loading data.\nPlease try again.");
                MainForm.ShowPrevious();
            }
        }

        protected void LoadData()
        {
            LoadData(1);
        }

        #region Event Handlers

        /// <summary>
        /// The list asks for another page, which is loaded through the same LoadData path and
        /// updates StartupInfo.
        /// </summary>
        private void Reviews_DataRequested(int Page)
        {
            LoadData(Page);
        }

        private void WriteReview_Click(object sender, EventArgs e)
        {
            frm_WriteReview.LoadFrame(
                _UniqueName,
                _Title,
                _Rating);
        }

        #endregion
        
       

        protected override void OnKeyDown(
            System.Windows.Forms.KeyEventArgs e)
        {
            // When the list is not focused, focus moves to it and the key is replayed with
            // DoKeyDown, so the press that moves focus still reaches the list. The base class also
            // receives the key.
            if (lbReviews != null && !lbReviews.Focused)
            {
                lbReviews.Focus();
                lbReviews.DoKeyDown(e);
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(
            System.Windows.Forms.KeyEventArgs e)
        {
            // Does the same as OnKeyDown for key releases, using DoKeyUp.
            if (lbReviews != null && !lbReviews.Focused)
            {
                lbReviews.Focus();
                lbReviews.DoKeyUp(e);
            }
            base.OnKeyUp(e);
        }

    }
}
