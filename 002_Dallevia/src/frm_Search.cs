/*
 * A search screen with a title bar, a footer and a central panel holding a label, a text box and a
 * Go button. InitializeControls creates and adds these, and OnResize lays them out from the
 * frame's size. Go trims the text and, for at least three characters, opens the search results
 * through frm_Applications; any failure shows one message box. The Left key returns to the
 * previous frame. The switch animations cover everything above the footer.
 */
using System;
using System.Drawing;
using Dallevia.Communication;
using Dallevia.MobileControls;

namespace Dallevia
{
    public class frm_Search : Frame
    {
        private TopPanel pnlTop;
        private Panel pnlMain;
        private FooterPanel pnlBottom;
        private Label lblSearchString;
        private TextBox tbSearchString;
        private Button btnSearch;

        public frm_Search()
        {
            Name = "frm_Search";

            Background = Resources.frm;
            // The 30-unit top and bottom padding matches the 30-unit heights OnResize gives the
            // title bar and footer.
            BackgroundPadding = new Padding(0, Utils.ScaleY(30), 0, Utils.ScaleY(30));

            // pnlBottom is created in InitializeControls, so it must already exist when this line
            // runs.
            pnlBottom.ActiveTab = FooterPanel.Tabs.Search;
            // No startup parameters are recorded; RestoreFrame ignores any it is given and builds
            // a fresh frame.
            base.StartupInfo = new FrameStartupInfo(this.GetType(), new Object[] { });
        }

        #region Frame pattern

        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_Search());
        }

        public static new void LoadFrame()
        {
            MainForm.Show(new frm_Search());
        }
        #endregion

        #region Frame members
        public override bool HasBackButton
        {
            get
            {
                return true;
            }
        }

        protected override void InitializeControls()
        {
            pnlTop = new TopPanel();
            pnlTop.Text = "Search Dallevia";

            pnlBottom = new FooterPanel();

            lblSearchString = new Label();
            lblSearchString.Name = "lblSearchString";
            lblSearchString.Text = "Search";
            lblSearchString.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

            tbSearchString = new TextBox();
            tbSearchString.Name = "tbSearchString";
            tbSearchString.Background = Resources.tb;

            btnSearch = new Button();
            btnSearch.Name = "btnSearch";
            btnSearch.Text = "Go";
            btnSearch.Background = Resources.btn;
            btnSearch.Click += new EventHandler(Search_Click);

            pnlMain = new Panel();
            pnlMain.Name = "pnlMain";
            pnlMain.IsTransparent = true;
            pnlMain.Controls.Add(lblSearchString);
            pnlMain.Controls.Add(tbSearchString);
            pnlMain.Controls.Add(btnSearch);

            Controls.Add(pnlTop);
            Controls.Add(pnlMain);
            Controls.Add(pnlBottom);

            // The base call runs after all controls exist and are added.
            base.InitializeControls();
        }

        #endregion

        #region Frame events

        protected override void OnResize()
        {
            pnlTop.Size = new Size(Width, Utils.ScaleY(30));

            Rectangle r = new Rectangle();
            r.X = 0;
            // The footer's Y uses the title bar's height; both are 30 units, so the footer fills
            // the bottom 30. With Height 320 it sits at 290.
            r.Y = Height - pnlTop.Height;
            r.Width = Width;
            r.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = r;

            r.Width = Utils.ScaleX(200);
            r.Height = Utils.ScaleY(26);
            r.Y = Utils.ScaleY(4);
            // Centred: with Width 240 the 200-unit label starts at 20.
            r.X = Width / 2 - r.Width / 2;
            lblSearchString.Bounds = r;

            r.Width = Utils.ScaleX(160);
            r.Height = Utils.ScaleY(26);
            r.Y = Utils.ScaleY(30);
            // Shifted 20 units left so the text box and the 40-unit button are centred together.
            // With Width 240 the box spans 20 to 180 and the button 180 to 220.
            r.X = Width / 2 - r.Width / 2 - Utils.ScaleX(20);
            tbSearchString.Bounds = r;

            r.Width = Utils.ScaleX(40);
            r.Height = Utils.ScaleY(26);
            // The text box's bounds must be set first, because the button takes its top and right
            // edge from them.
            r.Y = tbSearchString.Top;
            r.X = tbSearchString.Right;
            btnSearch.Bounds = r;

            r.Y = pnlTop.Height;
            r.X = Utils.ScaleX(0);
            r.Width = Width;
            // The main panel fills the space between the bars: 320 − 30 − 30 = 260.
            r.Height = Height - pnlBottom.Height - pnlTop.Height;

            pnlMain.Bounds = r;

            base.OnResize();
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Left)
                MainForm.ShowPrevious();
            else
                base.OnKeyDown(e);
        }
        #endregion

        #region Animation
        public override void SwitchTo(Frame Destination)
        {
            // Both directions animate the same rectangle, the frame less the footer; only the
            // boolean differs.
            base.SwitchTo(Destination, true, 
                new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }

        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(Destination, false,
                new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }
        #endregion

        #region Events
        protected void Search_Click(object sender, EventArgs e)
        {
            try
            {
                // The trimmed text is written back, so the box shows what was searched.
                tbSearchString.Text = tbSearchString.Text.Trim();
                // The check counts any characters after trimming: "  ab " becomes "ab", length 2,
                // and shows the message.
                if (tbSearchString.Text.Length >= 3)
                    frm_Applications.LoadSearchFrame(tbSearchString.Text);
                else
                    throw new ArgumentException();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Search string can not be less than 3 alphanumeric characters!");
            }
        }
        #endregion
    }
}
