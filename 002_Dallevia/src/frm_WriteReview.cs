/*
 * Lets the user post a star rating, a text review or both for one application, identified by its
 * unique name. LoadFrame and RestoreFrame build it from the name, the title and a rating. The same
 * three values are saved in StartupInfo so the frame can be recreated in that order. On submit the
 * input is checked, posted through ApplicationReviews, confirmed with a message, and the frame
 * returns to the previous one.
 */
using System;
using Dallevia.MobileControls;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.Communication;
using Label = Dallevia.MobileControls.Label;
using TextBox = Dallevia.MobileControls.TextBox;
using Button = Dallevia.MobileControls.Button;
using Panel = Dallevia.MobileControls.Panel;
using Padding = Dallevia.MobileControls.Padding;

namespace Dallevia
{
    public class frm_WriteReview : Frame
    {
        TopPanel pnlTop;
        Panel pnlMain;
        FooterPanel pnlBottom;
        Label lblRating;
        StarsPanel pnlStars;
        Label lblReview;
        TextBox tbReview;
        Button btnSubmit;

        string _UniqueName;
        string _Title;
        int _Rating;

        #region Code that is related to visual control initialization

        public override bool HasBackButton { get { return true; } }

        private frm_WriteReview()
        {
            base.Text = "Write Review";
            base.Name = "frm_WriteReview";
            this.Background = Resources.frm;
            this.BackgroundPadding =
                new Padding(0, Utils.ScaleY(30), 0, Utils.ScaleY(30));
        }

        private frm_WriteReview(string UniqueName, string Title, int Rating)
            : this()
        {
            _Title = Title;
            _UniqueName = UniqueName;
            _Rating = Rating;
            // Create startup info packet
            base.StartupInfo = new FrameStartupInfo(
                this.GetType(), UniqueName, Title, Rating);
        }
        /// <summary>
        /// The parameters must be in StartupInfo's order: string name, string title, int rating.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_WriteReview((string)StartupParams[0],
                (string)StartupParams[1], (int)StartupParams[2]));
        }
        public static void LoadFrame(string UniqueName,
            string Title, int Rating)
        {
            MainForm.Show(
                new frm_WriteReview(UniqueName, Title, Rating));
        }




        protected override void InitializeControls()
        {
            pnlTop = new TopPanel();

            pnlBottom = new FooterPanel();

            lblRating = new Label();
            lblRating.Name = "lblRating";
            lblRating.Text = "Rating:";
            lblRating.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

            pnlStars = new StarsPanel();
            pnlStars.Image = Resources.pnl_stars;
            pnlStars.ReadOnly = false;

            lblReview = new Label();
            lblReview.Name = "lblReview";
            lblReview.Text = "Review:";
            lblReview.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

            tbReview = new TextBox();
            tbReview.Name = "tbReview";
            tbReview.MultiLine = true;

            btnSubmit = new Button();
            btnSubmit.Name = "btnSubmit";
            btnSubmit.Text = "Submit";
            btnSubmit.Click += new EventHandler(Submit_Click);
            btnSubmit.Background = Resources.btn;

            pnlMain = new Panel();
            pnlMain.Name = "pnlMain";
            pnlMain.IsTransparent = true;
            pnlMain.Controls.Add(lblRating);
            pnlMain.Controls.Add(pnlStars);
            pnlMain.Controls.Add(lblReview);
            pnlMain.Controls.Add(tbReview);
            pnlMain.Controls.Add(btnSubmit);

            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlMain);
            this.Controls.Add(pnlBottom);

            base.InitializeControls();
        }

        /// <summary>
        /// Lays out the controls at fixed scaled sizes. For example, at 240 by 320 with scale 1,
        /// the stars sit at X 175, Y 8, with the rating label to their left at X 115. The review
        /// label is at X 5 on the same row. The text box spans Y 25 to 235 at width 230, the button
        /// is centred below it at X 90, and the main panel fills Y 30 to 290.
        /// </summary>
        protected override void OnResize()
        {
            pnlTop.Size = new Size(this.Width, Utils.ScaleY(30));

            Rectangle t = new Rectangle();
            t.X = 0;
            t.Y = this.Height - pnlTop.Height;
            t.Width = this.Width;
            t.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = t;
            
            t.Width = Utils.ScaleX(60);
            t.Height = Utils.ScaleY(12);
            t.Y = Utils.ScaleY(8);
            t.X = this.Width - t.Width - Utils.ScaleY(5);
            pnlStars.Bounds = t;

            t.Width = Utils.ScaleX(60);
            t.Height = Utils.ScaleY(20);
            t.Y = Utils.ScaleY(5);
            t.X = pnlStars.Left - t.Width;
            lblRating.Bounds = t;

            t.Width = Utils.ScaleX(60);
            t.Height = Utils.ScaleY(20);
            t.Y = lblRating.Top;
            t.X = Utils.ScaleX(5);
            lblReview.Bounds = t;

            t.Y = lblReview.Bottom;
            t.Width = this.Width - Utils.ScaleX(10);
            t.X = this.Width / 2 - t.Width / 2;
            // Math.Max keeps the text box at least ScaleY(26) high on short screens.
            t.Height = Math.Max(this.Height - pnlBottom.Height - pnlTop.Height - lblReview.Height - Utils.ScaleY(30), Utils.ScaleY(26));
            tbReview.Bounds = t;
            
            
            t.Height = Utils.ScaleY(26);
            t.Y = tbReview.Bottom;
            t.Width = Utils.ScaleX(60);
            t.X = this.Width / 2 - t.Width / 2; 
            btnSubmit.Bounds = t;

            t.Y = pnlTop.Height;
            t.Width = this.Width;
            t.X = Utils.ScaleX(0);
            t.Height = (this.Height - pnlBottom.Height - pnlTop.Height);
            pnlMain.Bounds = t;
            pnlMain.Invalidate(true);
            base.OnResize();
        }
        #endregion

        #region API

        #region Frame system and Lifecircle routines
        protected override void OnLoaded()
        {
            pnlTop.Text = _Title;

            base.OnLoaded();
        }

        /// <summary>
        /// Left goes back to the previous frame and is not passed to base handling; every other key
        /// is.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Left)
            {
                MainForm.ShowPrevious();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        public override void SwitchTo(Frame Destination)
        {
            base.SwitchTo(Destination, true, new Rectangle(0, 0, Width, this.Height -pnlBottom.Height));
        }
        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(Destination, false, new Rectangle(0, 0, Width, this.Height -pnlBottom.Height));
        }

        #endregion

        #endregion

        #region INTERNAL Methods and Frame callbacks
        #region Events
        protected void Submit_Click(object sender, EventArgs e)
        {
            // Trimming first means whitespace-only input counts as empty, both for the check and
            // for what is posted.
            tbReview.Text = tbReview.Text.Trim();
            // Input is rejected only when there are no stars and fewer than 5 characters. So any
            // rating is enough, even with a 1-character review.
            if (pnlStars.Stars == 0 && tbReview.Text.Length < 5)
            {
                MessageBox.Show(
"You must meet at least one of the two options:\n"
+ "1. Type in a review (min 5 chars long)\n"
+ "2. Place a rating by clicking stars", "Error submiting review");
                return;
            }            

            try
            {
                ApplicationReviews.PostReview(_UniqueName, pnlStars.Stars, tbReview.Text);
                // The message follows what was sent. Text without stars is a review, stars without
                // text is a rating, and anything else, for example 3 stars with "ok", reports
                // both.
                if (pnlStars.Stars == 0 && tbReview.Text.Length > 0)
                {
                    MessageBox.Show("Your Review successfuly submited!");
                }
                else if (pnlStars.Stars > 0 && tbReview.Text.Length == 0)
                {
                    MessageBox.Show("Your Rating successfuly submited!");
                }
                else
                {
                    MessageBox.Show("Your Review and Rating successfuly submited!");
                }   
                
                MainForm.ShowPrevious();
            }
            catch (Exception ex)
            {
                int a = ex.Message.Length;
                // An InvalidRequestException shows the same validation message as the local check;
                // other errors show a generic retry message. Either way the frame stays open so
                // the user can try again.
                MessageBox.Show(!(ex is InvalidRequestException) ? "Unable to send data.\nPlease try again." :
    "You must meet at least one of the two options:\n"
    + "1. Type in a review (min 5 chars long)\n"
    + "2. Place a rating by clicking stars", "Error submiting review");
                return;
            }
        }
        #endregion
        #endregion
    }
}
