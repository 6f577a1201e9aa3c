/*
 * A top bar of three tab buttons, What's New, Most Popular and Featured, that tracks the active
 * tab and raises TabChanging, TabChanged and TabClicked. A click sets ActiveTab and then raises
 * TabClicked; no navigation happens if nothing handles that event.
 */
#region Using Directives

using System;
using System.Drawing;

#endregion

namespace Dallevia.MobileControls
{
	public class ShowCaseTopPanel : Panel
	{
		#region

		public enum Tabs { Featured, WhatsNew, MostPopular }

		#endregion

		/// <summary>
		/// Defaults to WhatsNew, so assigning WhatsNew first raises no change events, though it
		/// still sets the buttons' pressed states.
		/// </summary>
		private ShowCaseTopPanel.Tabs _ActiveTab = ShowCaseTopPanel.Tabs.WhatsNew;
		public ShowCaseTopPanel.Tabs ActiveTab
		{
			get { return _ActiveTab; }
			set
			{
				// Button states are refreshed on every assignment, even when the tab is unchanged.
				btnFeatured.Pressed = value == ShowCaseTopPanel.Tabs.Featured;
				btnWhatsNew.Pressed = value == ShowCaseTopPanel.Tabs.WhatsNew;
				btnMostPopular.Pressed = value == ShowCaseTopPanel.Tabs.MostPopular;

				if (_ActiveTab != value)
				{
					this.OnTabChanging();
					_ActiveTab = value;
					this.OnTabChanged();
				}
			}
		}

		#region Controls

		private Button btnFeatured;
		private Button btnWhatsNew;
		private Button btnMostPopular;

		#endregion

		#region Event Handlers

		public event CustomEventHandler TabClicked;
		public event CustomEventHandler TabChanged;
		public event CustomEventHandler TabChanging;

		#endregion

		public ShowCaseTopPanel()
		{
			Name = "pnlShowCaseTopPanel";
			Dock = System.Windows.Forms.DockStyle.Top;

			this.Background = Resources.pnl_top;
		}

		protected override void InitializeControls()
		{
			btnWhatsNew = new Button();
			btnWhatsNew.InGroup = true;
			btnWhatsNew.Name = "btnNew";
			btnWhatsNew.Text = "What's New";
			btnWhatsNew.Background = Resources.btn;
			btnWhatsNew.Click += new System.EventHandler(this.TabClick);

			btnMostPopular = new Button();
			btnMostPopular.InGroup = true;
			btnMostPopular.Name = "btnPopular";
			btnMostPopular.Text = "Most Popular";
			btnMostPopular.Background = Resources.btn;
			btnMostPopular.Click += new System.EventHandler(this.TabClick);

			btnFeatured = new Button();
			btnFeatured.InGroup = true;
			btnFeatured.Name = "btnFeatured";
			btnFeatured.Text = "Featured";
			btnFeatured.Background = Resources.btn;
			btnFeatured.Click += new System.EventHandler(this.TabClick);

			// Added in the same left-to-right order that OnResize lays them out in.
			this.Controls.Add(btnWhatsNew);
			this.Controls.Add(btnMostPopular);
			this.Controls.Add(btnFeatured);

			base.InitializeControls();
		}

		protected override void OnResize()
		{
			// What's New gets 36% of the width and Most Popular 37%. Featured takes the remainder,
			// so the three widths always sum to Width despite rounding; at 240 pixels that gives
			// 86, 89 and 65.
			int NewWidth = (int)Math.Round((double)this.Width * 0.36);
			int PopularWidth = (int)Math.Round((double)this.Width * 0.37);
			int FeaturedWidth = this.Width - NewWidth - PopularWidth;

			btnWhatsNew.Bounds = new Rectangle(0, 0, NewWidth, this.Height);
			btnMostPopular.Bounds = new Rectangle(NewWidth, 0, PopularWidth, this.Height);
			btnFeatured.Bounds = new Rectangle(NewWidth + PopularWidth, 0, FeaturedWidth, this.Height);

			base.OnResize();
		}

		protected override void ReleaseManagedResources()
		{
			// Clearing the events drops the panel's references to its subscribers.
			TabClicked = null;
			TabChanged = null;
			TabChanging = null;

			base.ReleaseManagedResources();
		}

		#region Event Mehthods

		protected virtual void OnTabClicked()
		{
			if (TabClicked != null)
				TabClicked();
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
			if (sender == btnWhatsNew)
				this.ActiveTab = Tabs.WhatsNew;
			if (sender == btnMostPopular)
				this.ActiveTab = Tabs.MostPopular;
			if (sender == btnFeatured)
				this.ActiveTab = Tabs.Featured;

			// Raised after any change events, and also when the clicked tab was already active.
			OnTabClicked();
		}

		#endregion
	}
}
