/*
 * Hosts every screen of the app as a Frame child control of one form, and static methods that any
 * code can call swap between them. Show and Restore put the new frame at child index 0, so
 * CurrentFrame reads index 0 and PreviousFrame reads index 1, then hand over from the old frame
 * and dispose it. Show pushes the outgoing frame's startup info onto a breadcrumb list,
 * ShowPrevious reads the top entry and calls that frame type's RestoreFrame, and Restore drops
 * that entry. On startup the form scales by screen DPI, prepares the cache folder and opens the
 * login frame. On close it deletes that folder unless an update is pending.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Dallevia.Communication;
using Dallevia.MobileControls;

#endregion

namespace Dallevia
{
	public class MainForm : System.Windows.Forms.Form
	{
		#region Constants

		private const bool USE_CACHE = true;
		private const string CACHE_FOLDER_NAME = "Cache";

		#endregion

		/// <summary>
		/// Resolved on the first read of CacheFolder and reused after that.
		/// </summary>
		private static string _CacheFolder;
		/// <summary>
		/// Set only by Close; when true, OnClosed keeps the cache folder.
		/// </summary>
		private static bool _AutoUpdate = false;
		/// <summary>
		/// Startup info for frames that can be returned to, newest last.
		/// </summary>
		private static List<FrameStartupInfo> _Breadcrumbs = new List<FrameStartupInfo>();
		/// <summary>
		/// The single instance, set first thing in the constructor; the static navigation members
		/// read it and so need the constructor to have run, and only Title checks it for null.
		/// </summary>
		private static System.Windows.Forms.Form mainForm;

		#region Properties

		/// <summary>
		/// Index 1 holds the outgoing frame only while it still sits behind a newly added one.
		/// </summary>
		private static Frame PreviousFrame
		{
			get
			{
				if (mainForm.Controls.Count >= 2)
					return mainForm.Controls[1] as Frame;
				return null;
			}
		}

		private static Frame CurrentFrame
		{
			get
			{
				if (mainForm.Controls.Count >= 1)
					return mainForm.Controls[0] as Frame;
				return null;
			}
		}

		public static string Title
		{
			get
			{
				if (mainForm != null)
					return mainForm.Text;
				return string.Empty;
			}
			set
			{
				if (mainForm != null)
					mainForm.Text = value;
			}
		}

		public static string CacheFolder
		{
			get
			{
				if (string.IsNullOrEmpty(_CacheFolder))
					_CacheFolder = Path.Combine(Dallevia.IO.Path.CurrentDirectory, CACHE_FOLDER_NAME);

				return _CacheFolder;
			}
		}

		public static string AppLauncherFilename
		{
			get
			{
				return Dallevia.IO.Path.Combine(Dallevia.IO.Directory.CurrentDirectory, "AppLauncher.exe");
			}
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Does the same swap as Show, but calls SwitchBackTo and removes the newest breadcrumb
		/// instead of pushing one.
		/// </summary>
		public static void Restore(Frame ShowingFrame)
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			mainForm.Controls.Add(ShowingFrame);
			// Moving the new frame to index 0 shifts the old current frame to index 1, which is
			// where PreviousFrame reads it.
			mainForm.Controls.SetChildIndex(ShowingFrame, 0);

			if (PreviousFrame != null)
				PreviousFrame.SwitchBackTo(ShowingFrame);

			ShowingFrame.Show();

			// The old frame is disposed only after the new one is shown, so it stays valid through
			// the handover.
			Dallevia.MobileControls.Utils.DisposeObject(PreviousFrame);

			if (_Breadcrumbs.Count > 0)
				_Breadcrumbs.RemoveAt(_Breadcrumbs.Count - 1);

			GC.Collect();
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		public static void Show(Frame ShowingFrame)
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			mainForm.Controls.Add(ShowingFrame);
			mainForm.Controls.SetChildIndex(ShowingFrame, 0);

			// With no earlier frame, as on the first screen, no breadcrumb is recorded.
			if (PreviousFrame != null)
			{
				PreviousFrame.SwitchTo(ShowingFrame);

				// A frame without a back button starts a fresh trail, so ShowPrevious cannot go
				// back past it; otherwise the outgoing frame's startup info is pushed.
				if (!CurrentFrame.HasBackButton)
					_Breadcrumbs.Clear();
				else
					_Breadcrumbs.Add(PreviousFrame.StartupInfo);
			}

			ShowingFrame.Show();

			Dallevia.MobileControls.Utils.DisposeObject(PreviousFrame);

			GC.Collect();
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		public static void ShowPrevious()
		{
			try
			{
				// An empty trail throws ApplicationException, which the first catch swallows, so
				// going back with nowhere to go does nothing.
				if (_Breadcrumbs.Count == 0)
					throw new ApplicationException("Breadcrumbs is 0");

				FrameStartupInfo info = _Breadcrumbs[_Breadcrumbs.Count - 1];

				// Dispatches on the type's simple name. An unlisted type throws
				// NotImplementedException, which is not an ApplicationException, so it reaches the
				// second catch and shows the error message.
				switch (info.Type.Name)
				{
					case "frm_AppDetails":
						frm_AppDetails.RestoreFrame(info.Params);
						break;
					case "frm_Applications":
						frm_Applications.RestoreFrame(info.Params);
						break;
					case "frm_AppReviews":
						frm_AppReviews.RestoreFrame(info.Params);
						break;
					case "frm_Categories":
						frm_Categories.RestoreFrame(info.Params);
						break;
					case "frm_Login":
						frm_Login.RestoreFrame(info.Params);
						break;
					case "frm_Register":
						frm_Register.RestoreFrame(info.Params);
						break;
					case "frm_Search":
						frm_Search.RestoreFrame(info.Params);
						break;
					case "frm_ShowCase":
						frm_ShowCase.RestoreFrame(info.Params);
						break;
					case "frm_WriteReview":
						frm_WriteReview.RestoreFrame(info.Params);
						break;
					default:
						throw new NotImplementedException(info.Type.Name);
				}
			}
			catch (ApplicationException)
			{
			}
			catch (Exception)
			{
				System.Windows.Forms.MessageBox.Show("Error loading data.\nPlease try again.");

				// Falls back to the showcase frame only while the session is in sync.
				if (Session.Current.InSync)
					frm_ShowCase.LoadFrame();
			}
		}

		#endregion

		#region Constructor + OnClose

		/// <summary>
		/// Pass true to keep the cache folder for a pending update.
		/// </summary>
		public static void Close(bool AutoUpdate)
		{
			_AutoUpdate = AutoUpdate;
			mainForm.Close();
		}

		public MainForm()
		{
			MainForm.mainForm = this;
			Dallevia.MobileControls.InputPanel.ParentForm = this;

			InitializeComponent();

			// The scale factor is screen DPI over 96; for example, 192 DPI gives 2.0 on that axis.
			using (System.Drawing.Graphics g = this.CreateGraphics())
			{
				Utils.ScaleFactor = new System.Drawing.SizeF(g.DpiX / 96, g.DpiY / 96);
			}

			// Clean the dallevia folder
			try
			{
				// Failures here are ignored, so startup always goes on to the login frame.
				if (System.IO.File.Exists(AppLauncherFilename))
					System.IO.File.Delete(AppLauncherFilename);

				if (!System.IO.Directory.Exists(CacheFolder))
					System.IO.Directory.CreateDirectory(CacheFolder);
			}
			catch
			{
			}

			frm_Login.LoadFrame();
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// KeyPreview is set in InitializeComponent, so the form sees keys before its child
		/// controls; Up and Down reach only the active frame.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// Send Key event only to the active window
			foreach (Frame frame in this.Controls)
				if (frame != null && frame.IsActive)
					frame.DoKeyDown(e);

			// Don't allow the scroll button to trigger form fields
			if (e.KeyCode != System.Windows.Forms.Keys.Up && e.KeyCode != System.Windows.Forms.Keys.Down)
				base.OnKeyDown(e);
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
		{
			// Exit on F4
			if (e.KeyCode == System.Windows.Forms.Keys.F4)
			{
				// Returns at once, so no frame sees F4.
				this.Close();
				return;
			}

			// Send Key event only to the active window
			foreach (Frame frame in this.Controls)
				if (frame != null && frame.IsActive)
					frame.DoKeyUp(e);

			// Don't allow the scroll button to trigger form fields
			if (e.KeyCode != System.Windows.Forms.Keys.Up && e.KeyCode != System.Windows.Forms.Keys.Down)
				base.OnKeyUp(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			try
			{
				// delete the Cache folder unless we are going to update
				if (System.IO.Directory.Exists(MainForm.CacheFolder) && !_AutoUpdate)
					System.IO.Directory.Delete(MainForm.CacheFolder, true);

				InputPanel.Instance.Dispose();
			}
			catch
			{
			}

			// Runs even if deleting the cache or disposing the input panel failed, because that
			// block swallows errors.
			Session.Current.Desync();
		}

		protected override void OnResize(EventArgs e)
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			// Every frame, including one that is being replaced, is stretched to fill the form.
			foreach (Frame frame in this.Controls)
			{
				// This is to avoid ObjectDisposedException since we're
				// receiving the resize event before going to the destructor
				if (frame != null && !frame.IsDisposed)
					frame.Size = this.Size;
			}

			base.OnResize(e);
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		#endregion

		#region OnActivate + OnDeactivate

		protected override void OnActivated(EventArgs e)
		{
			// IsActive decides which frame receives key events in OnKeyDown and OnKeyUp.
			if (CurrentFrame != null)
				CurrentFrame.IsActive = true;

			base.OnActivated(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			if (CurrentFrame != null)
				CurrentFrame.IsActive = false;

			base.OnDeactivate(e);
		}

		#endregion

		#region Form's code (auto-generated)

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose(); 
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// MainForm
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.KeyPreview = true;
			this.AutoScroll = false;

			 System.Version aVersion = this.GetType().Assembly.GetName().Version;

			this.Text = "Dallevia " + aVersion.ToString(2);

			this.MinimizeBox = false;
		}

		#endregion
	}
}
