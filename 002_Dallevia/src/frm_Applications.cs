/*
 * Shows a paged list of applications in one of three modes: a category's apps, the user's own
 * apps, or search results. The static Load methods build the frame from a search string, category
 * name, mode and page, and pass it to MainForm.Show. RestoreFrame rebuilds the frame from those
 * same four values in the same order, and LoadData writes them to StartupInfo after each
 * successful page load. Data is loaded once the frame has loaded and again whenever the list asks
 * for another page; each load browses the matching Session collection and feeds it to the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.MobileControls.Abstracts;
using Dallevia.MobileControls;
using Dallevia.Communication;

namespace Dallevia
{
    public class frm_Applications : Frame
    {
        #region Class uiElements

        TopPanel pnlTop;
        ApplicationList lbApplications;
        FooterPanel pnlBottom;

        #endregion

        /// <summary>
        /// The mode is fixed at construction. It selects the header text, the active footer tab and
        /// the Session collection that LoadData browses.
        /// </summary>
        private ApplicationsFrameType _Type;

        #region Class Properties

        public override bool HasBackButton { get { return true; } }

        public ApplicationsFrameType Type { get { return _Type; } }

        #endregion

        #region Class Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        private frm_Applications()
            : base()
        {
            Name = "frm_Applications";
        }

        /// <summary>
        /// These values are kept so that LoadData can browse again for any page and can write all
        /// of them to StartupInfo.
        /// </summary>
        private string _SearchString;
        private string _CategoryName;
        /// <summary>
        /// Starts as the requested page and is replaced only after a page has loaded without error,
        /// so it always holds the last page loaded successfully.
        /// </summary>
        private int _Page;
        /// <summary>
        /// pnlTop and pnlBottom are used in this body, so InitializeControls must have created them
        /// before it runs. A type that matches none of the cases leaves the header text and the
        /// active tab unset.
        /// </summary>
        private frm_Applications(string SearchString, string CategoryName, ApplicationsFrameType Type, int Page)
            : this()
        {
            _SearchString = SearchString;
            _CategoryName = CategoryName;
            _Type = Type;
            _Page = Page;
            switch (Type)
            {
                case ApplicationsFrameType.CategoryApps:
                    pnlTop.Text = String.Format("{0}", CategoryName);
                    pnlBottom.ActiveTab = FooterPanel.Tabs.Categories;
                    break;
                case ApplicationsFrameType.MyApps:
                    pnlTop.Text = String.Format("My Applications");
                    pnlBottom.ActiveTab = FooterPanel.Tabs.MyApps;
                    break;
                case ApplicationsFrameType.Search:
                    pnlTop.Text = String.Format("\"{0}\"", SearchString);
                    pnlBottom.ActiveTab = FooterPanel.Tabs.Search;
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Expects exactly the array layout that LoadData writes: search string, category name,
        /// type, page. The casts throw if the order or the element types differ.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_Applications((string)StartupParams[0], (string)StartupParams[1], (ApplicationsFrameType)StartupParams[2], (int)StartupParams[3]));
        }

        /// <summary>
        /// Routes to the loader for the given mode. CategoryApps ignores SearchString, Search
        /// ignores CategoryName, and MyApps uses neither.
        /// </summary>
        public static void LoadFrame(string SearchString, string CategoryName, ApplicationsFrameType Type, int Page)
        {
            switch (Type)
            {
                case ApplicationsFrameType.CategoryApps:
                    LoadCategoryAppsFrame(CategoryName, Page);
                    break;
                case ApplicationsFrameType.Search:
                    LoadSearchFrame(SearchString, Page);
                    break;
                case ApplicationsFrameType.MyApps:
                    LoadMyAppsFrame(Page);
                    break;
            }
        }

        /// <summary>
        /// Each overload without a page argument starts at page 1.
        /// </summary>
        public static void LoadSearchFrame(string SearchString)
        {
            LoadSearchFrame(SearchString, 1);
        }

        public static void LoadSearchFrame(string SearchString, int Page)
        {
            MainForm.Show(new frm_Applications(SearchString, String.Empty, ApplicationsFrameType.Search, Page));
        }

        public static void LoadMyAppsFrame()
        {
            LoadMyAppsFrame(1);
        }

        public static void LoadMyAppsFrame(int Page)
        {
            MainForm.Show(new frm_Applications(String.Empty, String.Empty, ApplicationsFrameType.MyApps, Page));
        }

        public static void LoadCategoryAppsFrame(string CategoryName)
        {
            LoadCategoryAppsFrame(CategoryName, 1);
        }

        public static void LoadCategoryAppsFrame(string CategoryName, int Page)
        {
            MainForm.Show(new frm_Applications(String.Empty, CategoryName, ApplicationsFrameType.CategoryApps, Page));
        }

        #endregion

        #region Controls Handling

        protected override void InitializeControls()
        {
            pnlTop = new TopPanel();
            pnlBottom = new FooterPanel();
            lbApplications = new ApplicationList();
            lbApplications.StarImage = Resources.pnl_stars;
            lbApplications.ItemClicked += new ApplicationListItemEventHandler(lbApplications_ItemClicked);
            lbApplications.DataRequested += new DataRequestedEventHandler(Applications_DataRequested);

            Controls.Add(pnlTop);
            Controls.Add(pnlBottom);
            Controls.Add(lbApplications);

            base.InitializeControls();
        }

        /// <summary>
        /// The top panel is sized first because the footer's Y position and the list's height are
        /// both computed from its height. For example, with a frame 320 high and a scaled height of
        /// 30, the footer spans 290 to 320, and the list starts at 30 with a height of 320 - 30 -
        /// 30 = 260.
        /// </summary>
        protected override void OnResize()
        {
            pnlTop.Size = new Size(Width, Utils.ScaleY(30));

            Rectangle Bounds = new Rectangle();
            Bounds.X = 0;
            Bounds.Y = Height - pnlTop.Height;
            Bounds.Width = Width;
            Bounds.Height = Utils.ScaleY(30);
            pnlBottom.Bounds = Bounds;

            Bounds.X = 0;
            Bounds.Y = pnlTop.Height;
            Bounds.Width = Width;
            Bounds.Height = Height - pnlBottom.Height - pnlTop.Height;
            lbApplications.Bounds = Bounds;

            base.OnResize();
        }

        protected override void OnLoaded()
        {
            // Loads the page passed at construction, so a restored frame reopens at its saved
            // page.
            LoadData(_Page);

            base.OnLoaded();
        }

        protected override void OnActivated()
        {
            // The list is resumed while the frame is active; OnDeactivated pauses it again.
            if (lbApplications != null) lbApplications.Resume();

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            if (lbApplications != null) lbApplications.Pause();

            base.OnDeactivated();
        }

        #endregion

        #region Navigation animation

        public override void SwitchTo(Frame Destination)
        {
            // SwitchTo passes true and SwitchBackTo passes false, and both use the same area: the
            // full frame minus the footer's height.
            base.SwitchTo(Destination, true, new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }

        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(Destination, false, new Rectangle(0, 0, Width, Height - pnlBottom.Height));
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Raised by the list when it needs another page. It takes the same LoadData path as the
        /// first load, including the error handling.
        /// </summary>
        protected void Applications_DataRequested(int Page)
        {
            LoadData(Page);
        }

        #region Data loading

        protected void LoadData(int Page)
        {
            try
            {
                // Each case browses the Session collection for the page first and then loads the
                // list from that collection, so the list receives the data that was just fetched.
                switch (_Type)
                {
                    case ApplicationsFrameType.CategoryApps:
                        Session.Current.Applications.Browse(_CategoryName, Page);
                        lbApplications.Load(Session.Current.Applications, _CategoryName);
                        break;
                    case ApplicationsFrameType.MyApps:
                        Session.Current.MyApps.Browse(Page);
                        lbApplications.Load(Session.Current.MyApps);
                        break;
                    case ApplicationsFrameType.Search:
                        Session.Current.Search.Browse(_SearchString, Page);
                        lbApplications.Load(Session.Current.Search, _SearchString);
                        break;
                }
                // The page and StartupInfo are updated only after browsing and loading have both
                // succeeded. A failed request therefore leaves the previous page as the restore
                // point.
                _Page = Page;
                StartupInfo = new FrameStartupInfo(GetType(), new object[] { _SearchString, _CategoryName, _Type, _Page });
            }
            catch (Exception)
            {
                // Any failure while browsing or loading shows a message and returns to the
                // previous frame.
                MessageBox.Show("Error loading data.\nPlease try again.");
                MainForm.ShowPrevious();
            }
        }

        #endregion

        #region Applications Handling

        private void lbApplications_ItemClicked(ApplicationListItem Item)
        {
            // A null item is ignored; otherwise the item's UniqueName and Title open the details
            // frame.
            if (Item != null) frm_AppDetails.LoadFrame(Item.UniqueName, Item.Title);
        }

        #endregion

        #region Special keypad handling

        /// <summary>
        /// While the list does not have focus, a key press gives it focus and forwards the event so
        /// keypad navigation reaches it. The base handler still receives the event afterwards.
        /// OnKeyUp follows the same pattern.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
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

        #endregion

        #endregion
    }
}
