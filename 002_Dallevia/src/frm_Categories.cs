/*
 * Browses the category tree inside one frame. It starts at the root, shows child categories in a
 * list, and drills down in place when a category with children is clicked. A leaf category opens
 * the applications frame instead. Every successful load rewrites StartupInfo with the current
 * category, so RestoreFrame can rebuild the frame at the same place. Load failures show a message
 * and return to the previous frame.
 */
using Dallevia.Communication;
using Dallevia.MobileControls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia
{
    public class frm_Categories : Frame
    {
        #region Code that is related to visual control initialization
        /// <summary>
        /// Starts at the root category. If reading it fails, the user is told and sent back to the
        /// previous frame.
        /// </summary>
        private frm_Categories()
        {
            base.Text = "Categories";
            base.Name = "frm_Categories";
            try
            {
                _CurrentCategory = Session.Current.RootCategory.ToChildCategory();
                pnlBottom.ActiveTab = Dallevia.MobileControls.FooterPanel.Tabs.Categories;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                MessageBox.Show("Error loading data.\nPlease try again.");
                MainForm.ShowPrevious(); 
            }
        }
        /// <summary>
        /// Runs the parameterless constructor first, then replaces its root category with the given
        /// one.
        /// </summary>
        private frm_Categories(ChildCategory Category)
            : this()
        {
            _CurrentCategory = Category;

            // Create startup info packet
            base.StartupInfo = new FrameStartupInfo(
                this.GetType(), _CurrentCategory);
        }
        /// <summary>
        /// StartupParams[0] must be a ChildCategory, as written by StartupInfo; anything else makes
        /// the cast throw.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_Categories((ChildCategory)StartupParams[0]));
        }
        public static void LoadFrame()
        {
            MainForm.Show(new frm_Categories());
        }

        private TopPanel pnlTop;
        private CategoriesList lbCategories;
        private FooterPanel pnlBottom;
        public override bool HasBackButton { get { return true; } }

        protected override void OnLoaded()
        {            
            LoadData(this._CurrentCategory);
            base.OnLoaded();
        }
        protected override void InitializeControls()
        {
            pnlTop = new TopPanel();

            pnlTop.Text = Session.Current.RootCategory.Name;

            pnlTop.ButtonClicked += new CustomEventHandler(Top_ButtonClicked);

            pnlBottom = new FooterPanel();

            lbCategories = new CategoriesList();
            lbCategories.ItemClicked += new SmoothListBoxItemEventHandler(Categories_ItemClicked);
            // Lets the list itself ask the frame to load another category.
            lbCategories.DataRequested += new CategoriesListDataRequestedEventHandler(LoadData);

            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlBottom);
            this.Controls.Add(lbCategories);

            base.InitializeControls();
        }

        /// <summary>
        /// Both panels are ScaleY(30) high, so placing the footer at Height minus the top panel
        /// height puts it flush with the bottom. For example, at Height 320 with scale 1, the
        /// footer sits at Y 290 and the list fills Y 30 to 290.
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

            t.Y = pnlTop.Height;
            t.X = 0;
            t.Width = this.Width;
            t.Height = this.Height - pnlBottom.Height - pnlTop.Height;

            lbCategories.Bounds = t;

            base.OnResize();
        }

        /// <summary>
        /// Keys pressed while the list lacks focus are forwarded to it after focusing it, and the
        /// frame's base handling still runs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(lbCategories != null && !lbCategories.Focused)
            {
                lbCategories.Focus();
                lbCategories.DoKeyDown(e);
            }
            
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (lbCategories != null && !lbCategories.Focused)
            {
                lbCategories.Focus();
                lbCategories.DoKeyUp(e);
            }

            base.OnKeyUp(e);
        }
        #endregion
        #region INTERNAL Methods and Frame callbacks


        /// <summary>
        /// StartupInfo is updated only after the title and list load without error, so a failed
        /// load never records a category that wasn't shown.
        /// </summary>
        protected void LoadData(ChildCategory Category)
        {
            try
            {
                this._CurrentCategory = Category;

                pnlTop.Text = _CurrentCategory.Name;
                lbCategories.Load(_CurrentCategory);

                this.StartupInfo = new FrameStartupInfo(this.GetType(), _CurrentCategory);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                MessageBox.Show("Error loading data.\nPlease try again.");
                MainForm.ShowPrevious(); 
            }
        }


        #region Events
        protected void Top_ButtonClicked()
        {
            // From the root the top button leaves the frame; from any other category it jumps
            // straight back to the root, not one level up.
            if (_CurrentCategory.Name == RootCategory.NAME)
            {
                MainForm.ShowPrevious();
            }
            else
            {
                LoadData(Session.Current.RootCategory.ToChildCategory());
            }
        }

        protected void Categories_ItemClicked(object item)
        {
            if (!(item is CategoryListItem))
                return;

            CategoryListItem categoryItem = item as CategoryListItem;
            ChildCategory category = categoryItem.Category;
            // A category with no child items is a leaf, and its applications are opened by
            // category name in another frame.
            if (category.Items.Length == 0)
            {
                frm_Applications.LoadCategoryAppsFrame(category.Name);
            }
            else
            {
                LoadData(category);
            }
        }
        #endregion
        #endregion

        private ChildCategory _CurrentCategory;

        #region API

        #region Frame system and Lifecircle routines

        /// <summary>
        /// The transition area stops above the footer, which keeps the footer out of the animated
        /// region.
        /// </summary>
        public override void SwitchTo(Frame Destination)
        {
            base.SwitchTo(Destination, true, new Rectangle(0, 0, Width, this.Height - pnlBottom.Height));
        }
        public override void SwitchBackTo(Frame Destination)
        {
            base.SwitchTo(Destination, false, new Rectangle(0, 0, Width, this.Height - pnlBottom.Height));
        }

        #endregion

        #endregion
    }
}
