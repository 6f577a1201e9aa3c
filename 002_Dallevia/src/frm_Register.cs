/*
 * Runs the registration screen: a centered column of email, password and full name fields above
 * Register and Back buttons. InitializeControls creates and adds the controls, and OnResize needs
 * them to exist because it places each one by reading the previous one's Bottom. Register trims
 * and checks the input, calls User.Register, stores the credentials, clears the form and opens the
 * showcase screen. Any failure shows a message and leaves the user on this screen. The Back button
 * and the Left key return to the previous screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.MobileControls;
using Dallevia.Communication;
using Dallevia.IO;
using System.Text.RegularExpressions;
using Label = Dallevia.MobileControls.Label;
using TextBox = Dallevia.MobileControls.TextBox;
using Button = Dallevia.MobileControls.Button;

namespace Dallevia
{
	public class frm_Register : Frame
	{
		#region Private controls

		private Label lblEmail;
		private TextBox tbEmail;
		private Label lblPassword;
		private TextBox tbPassword;
		private Label lblFullname;
		private TextBox tbFullname;
		private Button btnRegister;
		private Button btnBack;

		#endregion

		public override bool HasBackButton
		{
			get { return true; }
		}

		#region Constructors

		/// <summary>
		/// Private, so instances come only from LoadFrame and RestoreFrame.
		/// </summary>
		private frm_Register() : base()
		{
			Text = "Register";
			Name = "frm_Register";
			Background = Resources.frm;
			StartupInfo = new FrameStartupInfo( GetType(), new object[]{} );
		}

		#endregion

		#region Shortcut Methods (frm_X)

		/// <summary>
		/// StartupParams is not read. A restored screen is a new, empty instance, which matches the
		/// empty argument list stored in StartupInfo.
		/// </summary>
		public static void RestoreFrame( params object[] StartupParams )
		{
			MainForm.Restore( new frm_Register() );
		}

		public static void LoadFrame()
		{
			// No startup info - create a new instance
			MainForm.Show( new frm_Register() );
		}

		#endregion

		#region Initialization

		protected override void InitializeControls()
		{
			lblEmail = new Label();
			lblEmail.Name = "lblEmail";
			lblEmail.Text = "Email:";
			lblEmail.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
			tbEmail = new TextBox();
			tbEmail.Name = "tbEmail";
			tbEmail.Background = Resources.tb;
			lblPassword = new Label();
			lblPassword.Name = "lblPassword";
			lblPassword.Text = "Password:";
			lblPassword.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
			tbPassword = new TextBox();
			tbPassword.Name = "tbPassword";
			tbPassword.MaskSymbol = '*';
			tbPassword.Background = Resources.tb;
			lblFullname = new Label();
			lblFullname.Name = "lblFullname";
			lblFullname.Text = "Full name:";
			lblFullname.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
			tbFullname = new TextBox();
			tbFullname.Name = "tbFullname";
			tbFullname.Background = Resources.tb;
			btnRegister = new Button();
			btnRegister.Name = "btnRegister";
			btnRegister.Text = "Register";
			btnRegister.Background = Resources.btn;
			btnRegister.Click += new EventHandler(btnRegister_Click);
			btnBack = new Button();
			btnBack.Name = "btnBack";
			btnBack.Text = "Back";
			btnBack.Background = Resources.btn;
			btnBack.Click += new EventHandler( btnBack_Click );

			Controls.Add( lblEmail );
			Controls.Add( tbEmail );
			Controls.Add( lblPassword );
			Controls.Add( tbPassword );
			Controls.Add( lblFullname );
			Controls.Add( tbFullname );
			Controls.Add( btnRegister );
			Controls.Add( btnBack );

			base.InitializeControls ();
		}

		#endregion

		#region Control events

		protected override void OnResize()
		{
			Rectangle rect;
			rect = new Rectangle();
			// Each field is ScaleX(200) wide and centered; at a scale of 1 on a 240-pixel frame, X
			// = 120 - 100 = 20. Each label sits 10 scaled pixels below the previous box, and each
			// box sits directly under its label.
			rect.Y = Utils.ScaleY( 10 );
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			lblEmail.Bounds = rect;

			rect.Y = lblEmail.Bottom;
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			tbEmail.Bounds = rect;

			rect.Y = tbEmail.Bottom + Utils.ScaleY( 10 );
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			lblPassword.Bounds = rect;

			rect.Y = lblPassword.Bottom;
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			tbPassword.Bounds = rect;

			rect.Y = tbPassword.Bottom + Utils.ScaleY( 10 );
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			lblFullname.Bounds = rect;

			rect.Y = lblFullname.Bottom;
			rect.Width = Utils.ScaleX( 200 );
			rect.X = Width / 2 - rect.Width / 2;
			rect.Height = Utils.ScaleY( 26 );
			tbFullname.Bounds = rect;

			// Both buttons share one row 30 scaled pixels below the last box, with a 10-pixel gap
			// centered on the frame. At scale 1 and width 240, Register spans 55 to 115 and Back
			// spans 125 to 185.
			rect.Y = tbFullname.Bottom + Utils.ScaleY( 30 );
			rect.Width = Utils.ScaleX( 60 );
			rect.X = Width / 2 - rect.Width - Utils.ScaleX( 5 );
			rect.Height = Utils.ScaleY( 26 );
			btnRegister.Bounds = rect;

			rect.Y = tbFullname.Bottom + Utils.ScaleY( 30 );
			rect.Width = Utils.ScaleX( 60 );
			rect.X = Width / 2 + Utils.ScaleX( 5 );
			rect.Height = Utils.ScaleY( 26 );
			btnBack.Bounds = rect;

			base.OnResize ();
		}

		/// <summary>
		/// Left is taken as back navigation and never reaches the base handler. Every other key
		/// goes on to the base handler.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if( e.KeyData == Keys.Left )
				MainForm.ShowPrevious();
			else
				base.OnKeyDown (e);
		}

		protected void btnBack_Click(object sender, EventArgs e)
		{
			MainForm.ShowPrevious();
		}

		protected void btnRegister_Click(object sender, EventArgs e)
		{
			try
			{
				// trim the inputs that require trimming
				tbEmail.Text = tbEmail.Text.Trim();
				// The trimmed values are written back to the boxes, so these are the exact strings
				// that get validated, sent and stored.
				tbPassword.Text = tbPassword.Text.Trim();
				tbFullname.Text = tbFullname.Text.Trim();

				// validate email address
				Regex IsEmail = new Regex( @"[a-z0-9!#\$%&'\*+/=?^_`{|}~-]+(?:\.[a-z0-9!#\$%&'\*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?" );
				// The whole text must be the address, in either case.
				if( Regex.IsMatch( tbEmail.Text, "^" + IsEmail.ToString() + "$", RegexOptions.IgnoreCase ) == false )
				{
					MessageBox.Show( "Your email address is incorrect.", "Register failed" );
					return;
				}

				// validate password length
				if( tbPassword.Text.Length < 4 || tbPassword.Text.Length > 32 )
				{
					// Lengths are counted after trimming. So "  abc " counts as 3 characters and
					// is rejected, and the full name check below works the same way.
					MessageBox.Show( "The length of your Password must be between 4 and 32 symbols.", "Register failed" );
					return;
				}

				// validate fullname length
				if( tbFullname.Text.Length < 4 || tbFullname.Text.Length > 32 )
				{
					MessageBox.Show( "The length of your Full name must be between 4 and 32 symbols.", "Register failed" );
					return;
				}

				// call communication service
				User.Register( tbEmail.Text, tbPassword.Text, tbFullname.Text );

				// store login and password
				Criptography.Store( tbEmail.Text, tbPassword.Text, true );

				// reset screen and show confirmation dialog
				Reset();
				// Reached only when User.Register and Criptography.Store both returned without
				// throwing, so credentials are saved only for a completed registration. The
				// greeting reads the nickname from the current session, not from the form.
				MessageBox.Show( string.Format( "Thank you for registering {0}!\r"
					+ "You are now logged in.", Session.Current.User.Nickname ) );

				// move to the showcase screen
				frm_ShowCase.LoadFrame();
			}
			catch( InvalidRequestException )
			{
				// An InvalidRequestException is treated as bad input. Any other exception goes to
				// the connection message below, including one from storing credentials or opening
				// the next screen.
				MessageBox.Show( "Please check all input fields for errors and try again.", "Register failed" );
				return;
			}
			catch( Exception )
			{
				MessageBox.Show( "Please check your internet connection and try again.", "Connection failed" );
				return;
			}
		}

		#endregion
	}
}
