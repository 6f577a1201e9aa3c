using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// A screen of the application. MainForm stacks frames and shows one at a time; a frame loads
    /// its data in OnLoaded, once it is shown and the navigation that showed it is over.
    /// </summary>
    public abstract class Frame : Panel
    {
        #region Constants

        protected static readonly Color BACKGROUND_COLOR = Color.FromArgb(231, 239, 242);

        #endregion

        #region Fields

        private FrameStartupInfo _StartupInfo;
        private bool _IsActive;
        private bool _Loaded;

        #endregion

        #region Properties

        public abstract bool HasBackButton { get; }

        public FrameStartupInfo StartupInfo
        {
            get { return _StartupInfo; }
            set { _StartupInfo = value; }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive == value)
                    return;

                _IsActive = value;
                if (_IsActive)
                    OnActivated();
                else
                    OnDeactivated();
            }
        }

        #endregion

        #region Constructors

        protected Frame()
        {
            BackColor = BACKGROUND_COLOR;
            Dock = DockStyle.Fill;
        }

        #endregion

        #region Overridable Members

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        public virtual void SwitchTo(Frame Destination)
        {
            SwitchTo(Destination, true, ClientRectangle);
        }

        public virtual void SwitchBackTo(Frame Destination)
        {
            SwitchTo(Destination, false, ClientRectangle);
        }

        /// <summary>
        /// Hands the screen over to Destination; frames switch without animation, so Forward and
        /// Area change nothing.
        /// </summary>
        public virtual void SwitchTo(Frame Destination, bool Forward, Rectangle Area)
        {
            IsActive = false;
            Destination.IsActive = true;
        }

        #endregion

        #region Public Methods

        public void DoKeyDown(KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        public void DoKeyUp(KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        /// <summary>
        /// Empties the frame's text boxes.
        /// </summary>
        public void Reset()
        {
            Reset(Controls);
        }

        private static void Reset(Control.ControlCollection Controls)
        {
            foreach (Control control in Controls)
            {
                if (control is TextBox)
                    control.Text = string.Empty;
                Reset(control.Controls);
            }
        }

        #endregion

        #region Event Overrides

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Posted, so it runs after the navigation that added the frame is over.
            if (!_Loaded)
            {
                _Loaded = true;
                BeginInvoke(new CustomEventHandler(Loaded));
            }
        }

        private void Loaded()
        {
            if (IsDisposed)
                return;

            // Keys reach the main form only while something in it has the focus, which went away
            // with the frame that was left.
            Form form = FindForm();
            if (form != null && !form.ContainsFocus)
                form.Focus();

            OnLoaded();
        }

        #endregion
    }
}
