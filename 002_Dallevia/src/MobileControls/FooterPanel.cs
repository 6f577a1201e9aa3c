/*
 * A footer bar with four tab buttons that tracks which tab is active and raises TabChanging,
 * TabChanged and TabClicked. A click sets ActiveTab and then runs OnTabClicked, which calls a
 * TabClicked handler if one is attached and otherwise loads the frame for the active tab itself.
 * ActiveTab refreshes every button's pressed state on each assignment, but raises the change
 * events only when the tab actually differs.
 */
#region Using Directives

using System;
using System.Drawing;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls
{
	public class FooterPanel : Panel
	{
		#region Sub Types

		public enum Tabs { ShowCase, Categories, Search, MyApps }

		#endregion

		#region Event Handlers

		public event CustomEventHandler TabClicked;
		public event CustomEventHandler TabChanged;
		public event CustomEventHandler TabChanging;

		#endregion

		#region Controls

		private FooterButton btnShowCase;
		private FooterButton btnCategories;
		private FooterButton btnSearch;
		private FooterButton btnMyApps;

		#endregion

		#region Properties

		/// <summary>
		/// Starts as ShowCase, the enum's first value, so assigning ShowCase first raises no change
		/// events.
		/// </summary>
		private FooterPanel.Tabs _ActiveTab;
		public FooterPanel.Tabs ActiveTab
		{
			get { return _ActiveTab; }
			set
			{
				// Pressed states are set before the equality check, so reassigning the same tab
				// still resyncs the buttons.
				btnShowCase.Pressed = value == FooterPanel.Tabs.ShowCase;
				btnCategories.Pressed = value == FooterPanel.Tabs.Categories;
				btnSearch.Pressed = value == FooterPanel.Tabs.Search;
				btnMyApps.Pressed = value == FooterPanel.Tabs.MyApps;

				if (_ActiveTab == value)
					return;

				// TabChanging handlers still see the old tab in ActiveTab; TabChanged handlers see
				// the new one.
				OnTabChanging();
				_ActiveTab = value;
				OnTabChanged();
			}
		}

		#endregion

		public FooterPanel()
		{
			Name = "pnlFooterPanel";
			BackColor = Color.LightGray;
		}

		protected override void InitializeControls()
		{
			btnShowCase = new FooterButton();
			btnShowCase.InGroup = true;
			btnShowCase.Name = "btnShowCase";
			btnShowCase.Text = "Showcase";
			btnShowCase.Type = FooterButton.ButtonType.ShowCase;
			btnShowCase.Background = Resources.btn_footerpanel;
			btnShowCase.Image = Resources.btn_showcase;
			btnShowCase.Click += new System.EventHandler(TabClick);

			btnCategories = new FooterButton();
			btnCategories.InGroup = true;
			btnCategories.Name = "btnCategories";
			btnCategories.Text = "Categories";
			btnCategories.Type = FooterButton.ButtonType.Categories;
			btnCategories.Background = Resources.btn_footerpanel;
			btnCategories.Image = Resources.btn_categories;
			btnCategories.Click += new System.EventHandler(TabClick);

			btnSearch = new FooterButton();
			btnSearch.InGroup = true;
			btnSearch.Name = "btnSearch";
			btnSearch.Text = "Search";
			btnSearch.Type = FooterButton.ButtonType.Search;
			btnSearch.Background = Resources.btn_footerpanel;
			btnSearch.Image = Resources.btn_search;
			btnSearch.Click += new System.EventHandler(TabClick);

			btnMyApps = new FooterButton();
			btnMyApps.InGroup = true;
			btnMyApps.Name = "btnMyApps";
			btnMyApps.Text = "My Apps";
			btnMyApps.Type = FooterButton.ButtonType.MyApps;
			btnMyApps.Background = Resources.btn_footerpanel;
			btnMyApps.Image = Resources.btn_myapps;
			btnMyApps.Click += new System.EventHandler(TabClick);

			// Added in left-to-right order, matching the layout in OnResize.
			Controls.Add(btnShowCase);
			Controls.Add(btnCategories);
			Controls.Add(btnSearch);
			Controls.Add(btnMyApps);

			base.InitializeControls();
		}

		protected override void OnResize()
		{
			// Each button is a quarter of the width less one scaled pixel, which leaves one-pixel
			// gaps. With Width 240 and ScaleX(1) returning 1, the buttons start at X 0, 60, 120
			// and 180, and the last one is one pixel wider (60), so it reaches the right edge.
			int width = Width / 4 - Utils.ScaleX(1);
			int height = this.Height - Utils.ScaleY(1);

			Rectangle newBounds = new Rectangle();
			// The top scaled pixel is left uncovered, and the height is reduced to match.
			newBounds.Y = Utils.ScaleY(1);
			newBounds.Width = width;
			newBounds.X = Utils.ScaleX(0); newBounds.Height = height;
			btnShowCase.Bounds = newBounds;

			newBounds.Y = Utils.ScaleY(1);
			newBounds.Width = width;
			newBounds.X = width + Utils.ScaleX(1);
			newBounds.Height = height;
			btnCategories.Bounds = newBounds;

			newBounds.Y = Utils.ScaleY(1);
			newBounds.Width = width;
			newBounds.X = width * 2 + Utils.ScaleX(2);
			newBounds.Height = height;
			btnSearch.Bounds = newBounds;

			newBounds.Y = Utils.ScaleY(1);
			newBounds.Width = width + Utils.ScaleX(1);
			newBounds.X = width * 3 + Utils.ScaleX(3);
			newBounds.Height = height;
			btnMyApps.Bounds = newBounds;

			base.OnResize();
		}

		protected override void ReleaseManagedResources()
		{
			// Dropping the handlers releases the panel's references to its subscribers.
			TabClicked = null;
			TabChanged = null;
			TabChanging = null;

			base.ReleaseManagedResources();
		}

		#region Sliding

		/// <summary>
		/// Where the last press started; OnMouseUp reads it.
		/// </summary>
		private Point _StartPoint = Point.Empty;

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);

			_StartPoint = new Point(e.X, e.Y);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);

			Point EndPoint = new Point(e.X, e.Y);
			int dif = _StartPoint.X - EndPoint.X;

			if (dif > this.Width / 2)
				System.Windows.Forms.MessageBox.Show("Slide left!");
		}

		#endregion

		#region Event Mehthods

		protected virtual void OnTabClicked()
		{
			// An attached TabClicked handler replaces the default navigation entirely.
			if (TabClicked != null)
			{
				TabClicked();
			}
			else
			{
				if (this.ActiveTab == Tabs.ShowCase)
					frm_ShowCase.LoadFrame();
				else if (this.ActiveTab == Tabs.Categories)
					frm_Categories.LoadFrame();
				else if (this.ActiveTab == Tabs.Search)
					frm_Search.LoadFrame();
				else if (this.ActiveTab == Tabs.MyApps)
					frm_Applications.LoadMyAppsFrame(1);
			}
		}

		protected virtual void OnTabChanging()
		{
			if (TabChanging != null)
				TabChanging();
		}

		protected virtual void OnTabChanged()
		{
			if (TabChanged != null)
				TabChanged();
		}

		#endregion

		#region Supporting Methods

		protected void TabClick(object sender, EventArgs e)
		{
			// These are separate ifs, but only one can match because sender is a single button.
			if (sender == btnShowCase)
				this.ActiveTab = Tabs.ShowCase;
			if (sender == btnCategories)
				this.ActiveTab = Tabs.Categories;
			if (sender == btnSearch)
				this.ActiveTab = Tabs.Search;
			if (sender == btnMyApps)
				this.ActiveTab = Tabs.MyApps;

			// Runs on every click, including a click on the tab that is already active, so the
			// default navigation reloads that tab's frame.
			OnTabClicked();
		}

		#endregion
	}
}
