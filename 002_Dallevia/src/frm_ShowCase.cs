/*
 * Shows the showcase screen: a top tab bar, the application list and a footer. OnLoaded, the
 * list's page links and tab clicks all go through LoadData. LoadData browses the requested page of
 * the active tab's collection in Session.Current.ShowCase and loads that collection into the list.
 * After a successful load it saves the tab and page in StartupInfo, in the order RestoreFrame
 * reads them back. Frames are created only through LoadFrame and RestoreFrame, and activation
 * resumes or pauses the list's icon downloads.
 */
using System;
using Dallevia.MobileControls;
using Dallevia.Communication;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.Communication.Ads;

namespace Dallevia
{
    public class frm_ShowCase : Frame
    {
        #region Controls
        private ShowCaseTopPanel pnlTop;
        private ApplicationList lbApplications;
        private FooterPanel pnlBottom;
        #endregion Controls

        #region Class variables and Props
        /// <summary>
        /// The page shown on load; it changes only after a page loads successfully.
        /// </summary>
        private int _Page;

        public override bool HasBackButton
        {
            get
            {
                return false;
            }
        }

        #endregion Class variables and Props

        #region Constructors

        private frm_ShowCase()
        {
            this.Text = "ShowCase";
            this.Name = "frm_ShowCase";

            _Page = 1;

            // These assignments rely on InitializeControls having created both panels before this
            // body runs.
            pnlTop.ActiveTab = ShowCaseTopPanel.Tabs.WhatsNew;
            pnlBottom.ActiveTab = FooterPanel.Tabs.ShowCase;
        }

        private frm_ShowCase(ShowCaseTopPanel.Tabs ActiveTab, int Page)
            : this()
        {
            _Page = Page;
            pnlTop.ActiveTab = ActiveTab;
        }

        #endregion Constructors

        #region Static members
        /// <summary>
        /// StartupParams holds the tab first and the page second, the order LoadData stores them in
        /// FrameStartupInfo.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_ShowCase(
                (ShowCaseTopPanel.Tabs)(StartupParams[0]), (int)StartupParams[1]));
        }

        public static void LoadFrame()
        {
            LoadFrame(ShowCaseTopPanel.Tabs.WhatsNew, 1);
        }

        public static void LoadFrame(ShowCaseTopPanel.Tabs ActiveTab, int Page)
        {
            MainForm.Show(new frm_ShowCase(ActiveTab, Page));
        }
        #endregion Static members

        #region Initialize controls

        protected override void InitializeControls()
        {
            this.pnlTop = new ShowCaseTopPanel();
            this.pnlTop.TabClicked += new CustomEventHandler(Top_TabClicked);

            this.pnlBottom = new FooterPanel();
            this.lbApplications = new ApplicationList();
            this.lbApplications.StarImage = Resources.pnl_stars;
            this.lbApplications.ItemClicked += new ApplicationListItemEventHandler(lbApplications_ItemClicked);
            this.lbApplications.DataRequested += new DataRequestedEventHandler(LoadData);

            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlBottom);
            this.Controls.Add(lbApplications);

            base.InitializeControls();
        }
        #endregion Initialize controls

        #region Draw controls

        protected override void OnLoaded()
        {
            LoadData(_Page);
            base.OnLoaded();
        }

        /// <summary>
        /// Both bars are ScaleY(30) high. For example, at Height 320 with no scaling, the footer
        /// sits at 290 and the list fills y 30 to 290, 260 high. The footer's Y uses the top bar's
        /// height, which equals its own.
        /// </summary>
        protected override void OnResize()
        {
            pnlTop.Size = new Size(Width, Utils.ScaleY(30));

            Rectangle R = new Rectangle();

            R.Y = Height - pnlTop.Height;
            R.X = 0;
            R.Width = Width;
            R.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = R;

            R.Y = pnlTop.Height;
            R.Width = Width;
            R.X = 0;
            R.Height = Height - pnlBottom.Height - pnlTop.Height;
            lbApplications.Bounds = R;

            base.OnResize();
        }

        protected override void OnActivated()
        {
            if (lbApplications != null)
                lbApplications.Resume();
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            if (lbApplications != null)
                lbApplications.Pause();
            base.OnDeactivated();
        }

        public override void SwitchTo(Frame Destination)
        {
            // The transition rectangle stops above the footer, so the footer is left out of it.
            base.SwitchTo(Destination, true, new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }

        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(Destination, false, new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }

        #endregion Draw controls

        #region Load data
        /// <summary>
        /// Changing tabs always starts again at page 1 of the newly active tab.
        /// </summary>
        protected void Top_TabClicked()
        {
            LoadData(1);
        }

        protected void LoadData(int Page)
        {
            try
            {
                // Browse runs before Load so the collection holds the requested page when the list
                // reads it; a tab with no case here loads nothing.
                switch (pnlTop.ActiveTab)
                {
                    case ShowCaseTopPanel.Tabs.Featured:
                        Session.Current.ShowCase.Featured.Browse(Page);
                        lbApplications.Load(Session.Current.ShowCase.Featured);
                        break;
                    case ShowCaseTopPanel.Tabs.MostPopular:
                        Session.Current.ShowCase.MostPopular.Browse(Page);
                        lbApplications.Load(Session.Current.ShowCase.MostPopular);
                        break;
                    case ShowCaseTopPanel.Tabs.WhatsNew:
                        Session.Current.ShowCase.WhatsNew.Browse(Page);
                        lbApplications.Load(Session.Current.ShowCase.WhatsNew);
                        break;
                }

                this._Page = Page;
                this.StartupInfo = new FrameStartupInfo(
                    this.GetType(), pnlTop.ActiveTab, Page);
            }
            catch (Exception)
            {
                // Any failure shows a message and returns to the previous frame, and _Page and
                // StartupInfo keep their old values.
                MessageBox.Show("Error loading data.\nPlease try again.");
                MainForm.ShowPrevious();
            }

        }
        #endregion Load data

        #region Item clicked
        
        void lbApplications_ItemClicked(ApplicationListItem Item)
        {
            // Opens the details frame for the clicked application by its UniqueName and Title.
            if (Item != null)
                frm_AppDetails.LoadFrame(Item.UniqueName, Item.Title);
        }
        #endregion Item clicked

        #region Key press
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // A key that arrives while the list lacks focus moves focus to the list and is
            // replayed there, so the first keystroke still moves the list; the frame's own handler
            // runs either way.
            if (lbApplications != null && !lbApplications.Focused)
            {
                lbApplications.Focus();
                lbApplications.DoKeyDown(e);
            }
            
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (lbApplications != null && !lbApplications.Focused)
            {
                lbApplications.Focus();
                lbApplications.DoKeyUp(e);
            }
            
            base.OnKeyUp(e);
        }        
        #endregion Key press
    }
}
