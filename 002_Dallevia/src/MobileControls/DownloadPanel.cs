/*
 * Wraps an ApplicationDownloader in a panel with a progress bar and a single button whose caption
 * doubles as its state: Download, Cancel, Retry, Install or Uninstall. Downloader events arrive on
 * the worker thread and are re-invoked on the UI thread. There they update the bar and caption and
 * are passed on as the panel's own events. Setting DownloadUrl drives the flow. In AutoUpdate mode
 * the button is hidden and a fixed setup.cab in the cache folder is downloaded at once; otherwise
 * the file name comes from the URL and the user starts the download with the button. A file
 * already present at that path skips straight to Install.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dallevia.MobileControls.Abstracts;

namespace Dallevia.MobileControls
{
    public class DownloadPanel : Panel
    {
        /// <summary>
        /// Fixed target name used in AutoUpdate mode; frm_AutoUpdate launches the same file name
        /// from the cache folder.
        /// </summary>
        private const string OPN_MARKET_FILENAME = "setup.cab";

        #region Events

            #region Private Members

            /// <summary>
            /// Backing delegates for the public events; the On* methods raise them through Invoke.
            /// </summary>
            private event EventHandler InstalledEventHandler;
            private event EventHandler UninstalledEventHandler;
            private event EventHandler FinishedEventHandler;
            private event EventHandler ErrorEventHandler;
            private event EventHandler CanceledEventHandler;

            #endregion

        public event EventHandler Installed
        {
            add{InstalledEventHandler += value;}
            remove{InstalledEventHandler -= value;}
        }

        public event EventHandler Uninstalled
        {
            add{UninstalledEventHandler += value;}
            remove{UninstalledEventHandler -= value;}
        }

        public event EventHandler Finished
        {
            add{FinishedEventHandler += value;}
            remove{FinishedEventHandler -= value;}
        }

        public event EventHandler Error
        {
            add{ErrorEventHandler += value;}
            remove{ErrorEventHandler -= value;}
        }

        public event EventHandler Canceled
        {
            add{CanceledEventHandler += value;}
            remove{CanceledEventHandler -= value;}
        }
        #endregion

        #region Controls

        private ProgressBar prgProgress;
        private Button btnButton;

        #endregion

        #region Private Members

        private string _DownloadUrl;
        private string _CabFile;

        private StringFormat _Format;
        private Color _ShadowColor;
        /// <summary>
        /// Created and wired in InitializeControls. DownloadUrl, AutoUpdate and Button_Click use it
        /// or btnButton, so they depend on InitializeControls having run first.
        /// </summary>
        private ApplicationDownloader _Downloader;

        private bool _IsInstalled;
        private bool _AutoUpdate;

        #endregion

        #region Properties

        public StringFormat Format
        {
            get{ return _Format;}
            // Disposes the previous StringFormat before taking the new one, so assigning null, as
            // ReleaseManagedResources does, releases it.
            private set
            {
                if (_Format != null)
                {
                    _Format.Dispose();
                    _Format = null;
                }
                _Format = value;
            }
        }

        public Color ShadowColor
        {
            get { return _ShadowColor; }
            set
            {
                _ShadowColor = value;
            }
        }

        public string DownloadUrl
        {
            get
            {
                return _DownloadUrl;
            }
            set
            {
                // Only a changed URL on a panel that is not installed has any effect. In
                // AutoUpdate mode, if CacheFolder\setup.cab exists the panel goes straight to
                // Install; otherwise the download starts, the bar is nudged to 0.01 and the
                // caption becomes Cancel. Without AutoUpdate nothing starts; the panel only checks
                // whether the URL's file is already cached.
                if (_DownloadUrl != value)
                {
                    _DownloadUrl = value;
                    if (!IsInstalled)
                    {
                        if (AutoUpdate)
                        {
                            _CabFile = Path.Combine(MainForm.CacheFolder, OPN_MARKET_FILENAME);
                            if (IsDownloaded)
                                Downloader_Finished();
                            else
                            {
                                _Downloader.Start(_DownloadUrl, _CabFile);
                                Downloader_Progress(0.01f);
                            }
                        }
                        else
                        {
                            _CabFile = ApplicationDownloader.FileNameFromUrl(_DownloadUrl);
                            // Check if downloaded
                            if (!String.IsNullOrEmpty(_CabFile) && IsDownloaded)
                                Downloader_Finished();
                        }
                    }
                }
            }
        }

        public Boolean IsInstalled
        {
            get
            {
                return _IsInstalled;
            }
            set
            {
                // Setting true shows Uninstall, unless in AutoUpdate mode. Setting false falls
                // back to Download only when no cached file exists, so a package that is
                // downloaded but not installed keeps its Install caption.
                if (_IsInstalled != value)
                {
                    _IsInstalled = value;

                    if (_IsInstalled)
                        OnInstalled();
                    else
                    {
                        if (!IsDownloaded)
                            OnUninstalled();
                    }
                }
            }
        }

        public Boolean IsDownloaded
        {
            get
            {
                // Tests only the final path. The downloader writes to that path plus "_" and
                // renames on success, so partial data never counts as downloaded.
                return !String.IsNullOrEmpty(_CabFile) && File.Exists(_CabFile);
            }
        }

        public Boolean AutoUpdate
        {
            get
            {
                return _AutoUpdate;
            }
            set
            {
                if (_AutoUpdate != value)
                {
                    _AutoUpdate = value;
                    // AutoUpdate mode has no button: the download starts from DownloadUrl, and
                    // ToggleControlsVisibility keeps the button hidden.
                    btnButton.Visible = !_AutoUpdate;
                }
            }
        }

        /// <summary>
        /// Clears the offscreen bitmap to the transparent colour, redraws the panel and its
        /// children into it, and returns that same bitmap object.
        /// </summary>
        public override Bitmap TransparentLayout
        {
            get
            {
                OffscreenGraphics.Clear(TRANSPARENT_COLOR);
                OnDrawControl(OffscreenGraphics);
                OnDrawChildControls(OffscreenGraphics);
                IsPainted = false;

                return OffscreenBitmap;
            }
        }
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Repaints only when the text actually changes.
                if (Text != value)
                {
                    base.Text = value;
                    Refresh();
                }
            }
        }
        public override Boolean Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }
        public override Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // Outside AutoUpdate mode the size stays at the one set in the constructor, and
                // resize requests are ignored.
                if (AutoUpdate)
                {
                    base.Size = value;
                }
            }
        }
        public override Rectangle Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                // Same rule as Size: only AutoUpdate panels may be resized; other panels are moved
                // but keep their width and height.
                if (AutoUpdate)
                {
                    base.Bounds = value;
                }
                else
                {
                    // Do not change size
                    base.Bounds = new Rectangle(value.X, value.Y, Width, Height);
                }
            }
        }

        #endregion

        #region Constructors

        public DownloadPanel()
        {
            _DownloadUrl = String.Empty;
            _CabFile = String.Empty;

            Name = "pnlDownloadPanel";
            IsTransparent = true;
            // Sets base.Size directly because the overridden Size setter ignores changes while
            // AutoUpdate is still false.
            base.Size = new Size(Utils.ScaleX(100), Utils.ScaleY(40));
            Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            Format = new StringFormat();
            Format.Alignment = StringAlignment.Center;
            Format.LineAlignment = StringAlignment.Center;
            Format.FormatFlags = StringFormatFlags.NoWrap;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Lays out a full-width progress bar, 16 units high, at the top. Below it, 2 units down,
        /// sits a centred button 100 units wide whose height is the remaining space less a 2-unit
        /// margin, capped at 26. At scale 1 with height 40 the button gets 18 (40 − 20 − 2); with
        /// the 52 used by frm_AutoUpdate it gets the full 26.
        /// </summary>
        protected override void OnResize()
        {
            Rectangle bounds;

            //  prgProgress
            bounds = new Rectangle();
            bounds.Y = Utils.ScaleY(2);
            bounds.Width = Width;
            bounds.X = 0;
            bounds.Height = Utils.ScaleY(16);
            prgProgress.Bounds = bounds;

            //  btnButton
            bounds.Y = prgProgress.Bottom + Utils.ScaleY(2);
            bounds.Width = Utils.ScaleX(100);
            bounds.X = Width / 2 - bounds.Width / 2;
            bounds.Height = Math.Min(Height - bounds.Y - Utils.ScaleY(2), Utils.ScaleY(26));
            btnButton.Bounds = bounds;
            
            base.OnResize();
        }

        protected override void InitializeControls()
        {
            // The downloader is created before the child controls, and its five events are routed
            // to the Downloader_* handlers below.
            _Downloader = new ApplicationDownloader();
            _Downloader.Started += Downloader_Started;
            _Downloader.Progress += Downloader_Progress;
            _Downloader.Canceled += Downloader_Canceled;
            _Downloader.Finished += Downloader_Finished;
            _Downloader.Error += Downloader_Error;


            btnButton = new Button();
            btnButton.Name = "btnDownload";
            // The caption doubles as state for Button_Click, so these exact strings must match the
            // case labels there.
            btnButton.Text = "Download";
            btnButton.Background = Resources.btn;
            btnButton.Click += Button_Click;

            prgProgress = new ProgressBar();
            prgProgress.Name = "prgProgress";
            prgProgress.Progress = 0;

            Controls.Add(btnButton);
            Controls.Add(prgProgress);

            base.InitializeControls();
        }

        protected override void ToggleControlsVisibility(Boolean Visible)
        {
            foreach (BaseControl control in Controls)
            {
                if (control == null)
                    continue;

                // In AutoUpdate mode the button stays hidden even when the other children are
                // shown.
                if (AutoUpdate && control is Button)
                    continue;

                control.Visible = Visible;
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Disposing the downloader clears its handlers before stopping it, so the worker stops
            // calling back into this panel.
            Utils.DisposeObject(_Downloader);
            Format = null;

            InstalledEventHandler = null;
            UninstalledEventHandler = null;
            ErrorEventHandler = null;
            CanceledEventHandler = null;

            base.ReleaseManagedResources();
        }

        #endregion

        #region Private Members

        #region Downloader Events

        /// <summary>
        /// Like the other Downloader_* handlers, this is first called on the worker thread. It
        /// returns if the panel is disposed; otherwise it re-invokes itself on the UI thread with
        /// the same arguments through the synchronous Invoke, and only that second call touches
        /// controls.
        /// </summary>
        private void Downloader_Started(Int32 FileSize)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                ApplicationDownloader.StartedEventHandler StartedEventHandler = new ApplicationDownloader.StartedEventHandler(Downloader_Started);
                Invoke(StartedEventHandler, new object[] { FileSize });
                return;
            }

            // Switching the caption to Cancel makes the next click call Stop.
            btnButton.Text = "Cancel";
        }

        private void Downloader_Progress(Single ProgressPercent)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                ApplicationDownloader.ProgressEventHandler ProgressEventHandler = new ApplicationDownloader.ProgressEventHandler(Downloader_Progress);
                Invoke(ProgressEventHandler, new object[] { ProgressPercent });
                return;
            }

            // ProgressPercent runs from 0 to 100 and goes straight to the bar.
            prgProgress.Progress = ProgressPercent;
            btnButton.Text = "Cancel";
        }

        private void Downloader_Finished()
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                ApplicationDownloader.FinishedEventHandler FinishedEventHandler = new ApplicationDownloader.FinishedEventHandler(Downloader_Finished);
                Invoke(FinishedEventHandler);
                return;
            }

            OnFinished();
        }

        private void Downloader_Canceled()
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                CustomEventHandler CanceledEventHandler = new CustomEventHandler(Downloader_Canceled);
                Invoke(CanceledEventHandler);
                return;
            }

            // After OnCanceled the caption becomes Retry, which restarts the same download in
            // Button_Click.
            OnCanceled();
            btnButton.Text = "Retry";
        }

        private void Downloader_Error(Exception Exception)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                ApplicationDownloader.ErrorEventHandler ErrorEventHandler = new ApplicationDownloader.ErrorEventHandler(Downloader_Error);
                Invoke(ErrorEventHandler, new object[] { Exception });
                return;
            }

            // If the panel's Error event has subscribers, they take over reporting; only when
            // there are none does the panel show its own message box. InvalidRequestException
            // comes from Start when no usable .cab file name could be derived, and every other
            // exception is treated as a connection problem.
            if (!OnError())
            {
                String Error = String.Empty;
                if (Exception is InvalidRequestException)
                {
                    Error = "This application is temporary unavailable for download.\nPlease try again later or contact the author.";
                }
                else
                {
                    Error = "Please check your internet connection and try again.";
                }
                MessageBox.Show(Error, "Download failed");
            }
            btnButton.Text = "Retry";
        }

        #endregion

        protected void Button_Click(object sender, System.EventArgs e)
        {
            // Acts on the caption, which the handlers above keep in step with the download state;
            // an unrecognised caption does nothing.
            switch (btnButton.Text)
            {
                case "Cancel" :
                    _Downloader.Stop();
                    break;
                case "Install" :
                    // Runs the cached .cab through the shell, waits at most 60 seconds, then
                    // reports Installed whether or not setup has exited.
                    Process p = Process.Start(_CabFile, null);
                    p.WaitForExit(60000);
                    p.Dispose();
                    OnInstalled();
                    break;
                case "Retry" :
                case "Download" :
                    // AutoUpdate keeps the fixed setup.cab target; otherwise Start derives the
                    // path from the URL again.
                    if (AutoUpdate)
                    {
                        _Downloader.Start(_DownloadUrl, _CabFile);
                    }
                    else
                    {
                        _Downloader.Start(_DownloadUrl);
                    }
                    break;
                case "Uninstall" :
                    // Opens the control panel with the given applet argument, waits up to 60
                    // seconds, then reports Uninstalled.
                    Process p1 = Process.Start("\\windows\\ctlpnl.exe", "cplmain.cpl,10");
                    p1.WaitForExit(60000);
                    p1.Dispose();
                    OnUninstalled();
                    break;
                default:
                    break;
            }
        }


        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises Uninstalled on the UI thread, clears the bar and offers Download again.
        /// </summary>
        protected virtual void OnUninstalled()
        {
            // Must be synced since are called inside threads
            if (UninstalledEventHandler != null)
                Invoke(UninstalledEventHandler);

            prgProgress.Progress = 0;
            btnButton.Text = "Download";
        }

        protected virtual void OnInstalled()
        {
            // Must be synced since are called inside threads
            if (InstalledEventHandler != null)
                Invoke(InstalledEventHandler);

            // In AutoUpdate mode the button is hidden, so its caption is left alone.
            if (!AutoUpdate)
            {
                prgProgress.Progress = 0;
                btnButton.Text = "Uninstall";
            }
        }

        /// <summary>
        /// Returns true when Error has subscribers; Downloader_Error uses that to skip its message
        /// box.
        /// </summary>
        protected virtual Boolean OnError()
        {
            if (ErrorEventHandler != null)
            {
                Invoke(ErrorEventHandler);
                return true;
            }
            return false;
        }

        protected virtual void OnCanceled()
        {
            if (CanceledEventHandler != null)
                Invoke(CanceledEventHandler);
        }

        /// <summary>
        /// Reached either after a completed download or from DownloadUrl when the file is already
        /// cached. In both cases the bar resets and the caption becomes Install.
        /// </summary>
        protected virtual void OnFinished()
        {
            // Must be synced since are called inside threads
            if (FinishedEventHandler != null)
                Invoke(FinishedEventHandler);

            prgProgress.Progress = 0;
            btnButton.Text = "Install";
        }

        #endregion
    }
}
