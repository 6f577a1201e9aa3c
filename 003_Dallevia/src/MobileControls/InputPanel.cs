/*
 * Controls the Windows CE soft input panel through one lazily created InputPanel component, plus
 * direct calls into coredll and aygshell. Show, Hide and SetPosition act on the panel natively,
 * while Visible toggles the component's Enabled state. When that state changes, the handler either
 * gives ParentForm the empty MainMenu held here or removes its menu, and it shows or hides the
 * input button through SHFullScreen. ParentForm should be set before the panel is toggled, because
 * with no form only the component state changes.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    public class InputPanel
    {
        #region Variables y Propiedades
        static Microsoft.WindowsCE.Forms.InputPanel _SIP;
        /// <summary>
        /// Empty menu handed to ParentForm while the panel is enabled; it is recreated for each
        /// non-null ParentForm and disposed together with the component.
        /// </summary>
        private static MainMenu _ParentFormMenu = null;
        private static System.Windows.Forms.Form _ParentForm = null;

        /// <summary>
        /// Window rectangles that ShowSIP and HideSIP move the panel window to.
        /// </summary>
        static System.Drawing.Rectangle defaultRect;
        static System.Drawing.Rectangle hiddenRect;

        public static System.Windows.Forms.Form ParentForm
        {
            get { return _ParentForm; }
            // A non-null form disposes the previous menu and gets a fresh empty one; assigning
            // null keeps the old menu object.
            set
            {
                _ParentForm = value;
                if (_ParentForm != null) { if (_ParentFormMenu != null) { _ParentFormMenu.Dispose(); }; _ParentFormMenu = new MainMenu(); };
            }
        }

        #region WinApi

        private class WinApi
        {
            /// <summary>
            /// Flag values passed to SHFullScreen to show or hide the input button.
            /// </summary>
            public const UInt32 SHFS_SHOWSIPBUTTON = 0x0004;
            public const UInt32 SHFS_HIDESIPBUTTON = 0x0008;

            [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
            public static extern int SipShowIM(SIPStatus i);
            [DllImport("coredll.dll", EntryPoint = "SipSetInfo")]
            public static extern bool SipSetInfo(ref SIPINFO pSipInfo);
            [DllImport("coredll.dll", EntryPoint = "SipGetInfo")]
            public static extern bool SipGetInfo(ref SIPINFO pSipInfo);
            [DllImport("coredll.dll", EntryPoint = "MoveWindow")]
            public static extern bool MoveWindow(IntPtr hwndRequestor, int x, int y, int nwidth, int nHeight, bool brepoint);
            [DllImport("coredll.dll", EntryPoint = "FindWindow")]
            public static extern IntPtr
            FindWindow(string lpClassName, string lpWindowName);
            [DllImport("Coredll.dll", EntryPoint = "GetForegroundWindow", SetLastError = true)]
            public static extern IntPtr GetForegroundWindow();
            [DllImport("coredll.dll", EntryPoint = "GetCapture")]
            public static extern IntPtr GetCapture();
            [DllImport("aygshell.dll", EntryPoint = "SHFullScreen")]
            public static extern bool SHFullScreen(IntPtr hwndRequester, uint dwState);
        }

        #endregion

        #endregion

        #region Métodos

        #region ShowEx - HideEx

        private static void ShowEx()
        {
            if (ParentForm != null)
                WinApi.SHFullScreen(ParentForm.Handle, WinApi.SHFS_SHOWSIPBUTTON);
        }
        private static void HideEx()
        {
            if (ParentForm != null)
                WinApi.SHFullScreen(ParentForm.Handle, WinApi.SHFS_HIDESIPBUTTON);
        }

        #endregion

        #region HideSIPButton

        /// <summary>
        /// Acts on whatever window is in the foreground, not on ParentForm.
        /// </summary>
        public static void HideSIPButton()
        {
            IntPtr hWndFoco = WinApi.GetForegroundWindow();
            WinApi.SHFullScreen(hWndFoco, WinApi.SHFS_HIDESIPBUTTON);
        }

        #endregion

        #region Show - Hide - SetPosition

        public static void Show()
        {
            WinApi.SipShowIM(SIPStatus.SIPF_ON);
        }
        public static void Hide()
        {
            WinApi.SipShowIM(SIPStatus.SIPF_OFF);
        }
        /// <summary>
        /// Moves the panel vertically to the given top while keeping its height. For example, with
        /// top 200 and bottom 280, SetPosition(150) gives bottom 230 and top 150.
        /// </summary>
        public static void SetPosition(int top)
        {
            SIPINFO pInfo = new SIPINFO();

            // cbSize is set before SipGetInfo so the call knows the structure size; the results of
            // both native calls are ignored.
            pInfo.cbSize = Marshal.SizeOf(typeof(SIPINFO));
            WinApi.SipGetInfo(ref pInfo);

            pInfo.rcSipRect.bottom += top - pInfo.rcSipRect.top;
            pInfo.rcSipRect.top = top;

            WinApi.SipSetInfo(ref pInfo);
        }

        #endregion

        #region Instance

        /// <summary>
        /// Created on first access, with both handlers attached once; all members share this
        /// instance.
        /// </summary>
        public static Microsoft.WindowsCE.Forms.InputPanel Instance
        {
            get
            {
                if (_SIP == null)
                {
                    _SIP = new Microsoft.WindowsCE.Forms.InputPanel();
                    _SIP.EnabledChanged += _SIP_EnabledChanged;
                    _SIP.Disposed += _SIP_Disposed;
                }
                return _SIP;
            }
        }

        private static void _SIP_Disposed(object sender, EventArgs e)
        {
            if (_ParentFormMenu != null)
                _ParentFormMenu.Dispose();
        }

        /// <summary>
        /// Runs after every change to the component's Enabled state, including changes made by the
        /// Visible setter.
        /// </summary>
        private static void _SIP_EnabledChanged(object sender, EventArgs e)
        {
            if (Instance.Enabled)
            {
                if (ParentForm != null)
                    ParentForm.Menu = _ParentFormMenu;
                ShowEx();
            }
            else
            {
                if (ParentForm != null)
                    ParentForm.Menu = null;
                HideEx();
            }
        }

        #endregion

        #region SIPStatus

        enum SIPStatus
        {
            SIPF_OFF = 0,
            SIPF_ON = 0x00000001
        }

        #endregion

        #region RECT - SIPINFO

        struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// Laid out in field order for SipGetInfo and SipSetInfo: size, flags, two RECTs, data
        /// size, and the data pointer held as an int.
        /// </summary>
        struct SIPINFO
        {
            public int cbSize;
            public int fdwFlags;
            public RECT rcVisibleDesktop;
            public RECT rcSipRect;
            public int dwImDataSize;
            public int pvImData;
        }

        #endregion

        #region Visible, Toggle, ShowSIP, HideSIP

        public static bool Visible
        {
            get { return Instance.Enabled; }
            set
            {
                // This branch acts on the state before the assignment at the end; the
                // EnabledChanged handler then applies the new state if it changed.
                if (Instance.Enabled)
                {
                    if (ParentForm != null)
                        ParentForm.Menu = _ParentFormMenu;
                    ShowEx();
                }
                else
                {
                    if (ParentForm != null)
                        ParentForm.Menu = null;
                    HideEx();
                }
                Instance.Enabled = value;
            }
        }

        static bool pvtVisible = false;

        private static void Toggle(Form Requester, bool Visible)
        {
            InputPanel.Visible = Visible;
        }

        private static void HideSIP()
        {
            // Finds the panel window by its class name and moves it to hiddenRect without
            // repainting before disabling it; ShowSIP enables first and then moves the window to
            // defaultRect.
            IntPtr hSip = WinApi.FindWindow("SipWndClass", null);
            WinApi.MoveWindow(hSip, hiddenRect.X, hiddenRect.Y, hiddenRect.Width, hiddenRect.Height, false);
            Visible = false;
        }

        private static void ShowSIP()
        {
            Visible = true;
            IntPtr hSip = WinApi.FindWindow("SipWndClass", null);
            WinApi.MoveWindow(hSip, defaultRect.X, defaultRect.Y, defaultRect.Width, defaultRect.Height, false);
        }

        #endregion

        #endregion
    }
}
