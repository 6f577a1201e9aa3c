/*
 * Presents the login screen: email and password boxes, a remember-password checkbox, Login and
 * Register buttons, a note and the assembly version. When the frame loads, it fills the fields
 * from Criptography.Load if that call returns true. Login trims and length-checks the input, calls
 * Session.Current.User.Relogin, and stores the credentials together with the remember flag. It
 * then either offers an update, when the session reports a newer version, or goes to the showcase
 * frame. StartupInfo carries an empty array because restoring this frame needs no parameters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.MobileControls.Abstracts;
using Dallevia.MobileControls;
using Dallevia.Communication;
using Dallevia.IO;
using Label = Dallevia.MobileControls.Label;
using TextBox = Dallevia.MobileControls.TextBox;
using Button = Dallevia.MobileControls.Button;

namespace Dallevia
{
    public class frm_Login : Frame
	{
        #region Class uiElements

        Label lblEmail;
        TextBox tbEmail;
        Label lblPassword;
        TextBox tbPassword;
        Button btnLogin;
        Button btnRegister;
        Label lblYouCanLogin;
        Label lblVersion;
        Checkbox chRememberPassword;

        #endregion

        #region Class Properties

        public override bool HasBackButton { get { return false; } }

        #endregion

        #region Class Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        private frm_Login() : base()
        {
            this.Text = "Login";
            this.Name = "frm_Login";

            this.Background = Resources.frm;

            StartupInfo = new FrameStartupInfo(GetType(), new object[0]);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// StartupParams is ignored, so any array, including an empty one, rebuilds a fresh login
        /// frame.
        /// </summary>
        public static void RestoreFrame(params object[] StartupParams)
        {
            MainForm.Restore(new frm_Login());
        }

        public static void LoadFrame()
        {
            MainForm.Show(new frm_Login());
        }

        #endregion

        #region Controls Handling

        protected override void InitializeControls()
        {
            lblEmail = new Label();
            lblEmail.Name = "lblEmail";
            lblEmail.Text = "Email:";
            lblEmail.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
            tbEmail = new TextBox();
            tbEmail.Name = "tbEmail";
            tbEmail.Background = Resources.tb;

            lblPassword = new Label();
            lblPassword.Name = "lblPassword";
            lblPassword.Text = "Password:";
            lblPassword.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
            tbPassword = new TextBox();
            tbPassword.Name = "tbPassword";
            // The typed characters are displayed as '*'.
            tbPassword.MaskSymbol = '*';
            tbPassword.Background = Resources.tb;

            chRememberPassword = new Checkbox();
            chRememberPassword.Name = "chRememberPassword";
            chRememberPassword.Text = "Remember my password";
            chRememberPassword.Image = Resources.ch;

            btnLogin = new Button();
            btnLogin.Name = "btnLogin";
            btnLogin.Text = "Login";
            btnLogin.Background = Resources.btn;
            btnLogin.Click += new EventHandler(btnLogin_Click);

            btnRegister = new Button();
            btnRegister.Name = "btnRegister";
            btnRegister.Text = "Register";
            btnRegister.Background = Resources.btn;
            btnRegister.Click += new EventHandler(btnRegister_Click);

            lblYouCanLogin = new Label();
            lblYouCanLogin.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            // NoClip with Near line alignment lets the note start at the top of its box and draw
            // beyond its 26 scaled pixels of height if it wraps.
            lblYouCanLogin.Format.FormatFlags = StringFormatFlags.NoClip;
            lblYouCanLogin.Format.LineAlignment = StringAlignment.Near;
            lblYouCanLogin.Text = "* You can login with your MiteVik.net account";

            lblVersion = new Label();
            lblVersion.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            lblVersion.ForeColor = Color.Gray;
            // Version.ToString(2) keeps only the major and minor parts, so the label reads
            // v<major>.<minor>.
            lblVersion.Text = "v" + GetType().Assembly.GetName().Version.ToString(2);

            Controls.Add(lblEmail);
            Controls.Add(tbEmail);
            Controls.Add(lblPassword);
            Controls.Add(tbPassword);
            Controls.Add(chRememberPassword);
            Controls.Add(btnLogin);
            Controls.Add(btnRegister);
            Controls.Add(lblYouCanLogin);
            Controls.Add(lblVersion);

            Invalidate(true);

            base.InitializeControls();
        }

        /// <summary>
        /// Stacks the controls in a centred column 200 scaled pixels wide. Each row's Y is taken
        /// from the Bottom of the control above it, so the assignments must stay in this order. For
        /// example, on a frame 240 wide at scale 1, X is 120 - 100 = 20.
        /// </summary>
        protected override void OnResize()
        {
            Rectangle Bounds = new Rectangle();
            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = Utils.ScaleY(10);
            Bounds.X = Width / 2 - Bounds.Width / 2;
            lblEmail.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = lblEmail.Bottom;
            Bounds.X = Width / 2 - Bounds.Width / 2;
            tbEmail.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = tbEmail.Bottom + Utils.ScaleY(10);
            Bounds.X = Width / 2 - Bounds.Width / 2;
            lblPassword.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = lblPassword.Bottom;
            Bounds.X = Width / 2 - Bounds.Width / 2;
            tbPassword.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = tbPassword.Bottom;
            Bounds.X = Width / 2 - Bounds.Width / 2;
            chRememberPassword.Bounds = Bounds;

            // Login sits to the left of centre with a gap of 5. On a frame 240 wide, Login's X is
            // 120 - 60 - 5 = 55 and Register's X is 120 + 5 = 125.
            Bounds.Width = Utils.ScaleX(60);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = chRememberPassword.Bottom + Utils.ScaleY(10);
            Bounds.X = Width / 2 - Bounds.Width - Utils.ScaleX(5);
            btnLogin.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(60);
            Bounds.Height = Utils.ScaleY(26);
            // Register shares Login's row by copying its Top.
            Bounds.Y = btnLogin.Top;
            Bounds.X = Width / 2 + Utils.ScaleX(5);
            btnRegister.Bounds = Bounds;

            Bounds.Width = Utils.ScaleX(200);
            Bounds.Height = Utils.ScaleY(26);
            Bounds.Y = btnRegister.Bottom + Utils.ScaleY(10);
            Bounds.X = Width / 2 - Bounds.Width / 2;
            lblYouCanLogin.Bounds = Bounds;

            // The version label is right-aligned to the frame's edge, below the note.
            Bounds.Width = Utils.ScaleX(40);
            Bounds.Height = Utils.ScaleY(16);
            Bounds.Y = lblYouCanLogin.Bottom;
            Bounds.X = Width - Bounds.Width;
            lblVersion.Bounds = Bounds;

            base.OnResize();
        }

        protected override void OnLoaded()
        {
            string Email, Password;
            bool Remember;
            // The fields are filled only when Load returns true; otherwise they stay empty and
            // unchecked. The stored Remember value restores the checkbox.
            if (Criptography.Load(out Email, out Password, out Remember))
            {
                tbEmail.Text = Email;
                tbPassword.Text = Password;
                chRememberPassword.Checked = Remember;
            }

            base.OnLoaded();
        }

        #endregion

        private void btnRegister_Click(object sender, EventArgs e)
        {
            frm_Register.LoadFrame();
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // The trimmed values are written back to the boxes, so the length check, Relogin
                // and Store all read the same text.
                tbEmail.Text = tbEmail.Text.Trim();
                tbPassword.Text = tbPassword.Text.Trim();
                // An email shorter than 6 characters or a password shorter than 4 is rejected
                // before Relogin is called, and ends in the same "Login failed" message as a
                // rejected login. An empty field always fails here.
                if (tbEmail.Text.Length < 6 || tbPassword.Text.Length < 4) throw new InvalidRequestException(ErrorCode.DataValidationError, "");
                Session.Current.User.Relogin(tbEmail.Text, tbPassword.Text);
                // Runs only if Relogin returned without throwing. Store is called whether or not
                // the box is checked; the checkbox state is passed as the flag.
                Criptography.Store(tbEmail.Text, tbPassword.Text, chRememberPassword.Checked);
                // Yes opens the updater and No continues to the showcase. Cancel returns and stays
                // on this frame, even though Relogin and Store have already completed.
                if (Session.Current.CurrentVersion < Session.Current.LatestVersion)
                {
                    switch (MessageBox.Show(string.Format("Dallevia {0} is available for download. Do you wish to update your version now?", Session.Current.LatestVersion), "New update",
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                    {
                        case DialogResult.Yes:
                            frm_AutoUpdate.LoadFrame();
                            break;
                        case DialogResult.No:
                            frm_ShowCase.LoadFrame();
                            break;
                        case DialogResult.Cancel:
                            return;
                    }
                }
                else
                {
                    frm_ShowCase.LoadFrame();
                }
            }
            catch (InvalidRequestException)
            {
                // Any InvalidRequestException, including the one thrown by the length check, is
                // reported as bad credentials.
                MessageBox.Show("Login failed! Please check your user name or password and try again.");
            }
            catch (Exception)
            {
                // Any other exception, whether from Relogin, Store or opening the next frame, is
                // reported as a connection problem.
                MessageBox.Show("Connection failed! Please check your internet connection and try again.");
            }
        }
	}
}
